/*
 * Shows a multiple-choice question as a spinner whose row 0 is a placeholder meaning "no answer
 * yet", followed by the question's own choices. Picking a row reports a response through
 * OnResponseChanged: an empty one for the placeholder, the choice's text for an ordinary row, or
 * the text of the extra input box for the "Other" row. While "Other" stays selected, each edit in
 * the box reports the box's text again. ShowResponse works the other way, turning a stored
 * response into a spinner selection. A response that matches no choice falls back to the "Other"
 * row, with the text put in the box.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Domain;

namespace AldeNix.PocketRefills.Questions.Views
{
    /// <summary>
    /// A question answered by picking one of its choices. The first row of the spinner stands for
    /// no answer yet; an "Other" choice, as on the multi-step refill's payment page, opens a box for
    /// the patient's own text, which becomes the response.
    /// </summary>
    public class MultipleChoiceQuestionView : QuestionView
    {
        /// <summary>
        /// The match against choice text is exact and case-sensitive, so only a choice spelled
        /// exactly "Other" opens the input box.
        /// </summary>
        private const string OTHER_STRING = "Other";
        private const string NO_CHOICE = "Choose one";

        private readonly List<string> choices;
        private readonly Spinner choicesSpinner;
        private readonly EditText otherInput;

        public MultipleChoiceQuestionView(Context context, MultipleChoiceQuestion question)
            : base(context, question, Resource.Layout.question_multiple_choice)
        {
            // Because the placeholder sits first, choice k of the question is at spinner position
            // k + 1. A null Choices list leaves a spinner holding only the placeholder.
            choices = new List<string> { NO_CHOICE };
            choices.AddRange(question.Choices ?? new List<string>());

            choicesSpinner = FindViewById<Spinner>(Resource.Id.question_choices);
            var adapter = new ArrayAdapter<string>(context, Android.Resource.Layout.SimpleSpinnerItem, choices);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            choicesSpinner.Adapter = adapter;
            // Every change of selection is routed through OnChoiceSelected, including one made in
            // code by ShowResponse.
            choicesSpinner.ItemSelected += (s, e) => OnChoiceSelected(e.Position);

            otherInput = FindViewById<EditText>(Resource.Id.question_other);
            otherInput.Visibility = ViewStates.Gone;
            otherInput.TextChanged += (s, e) =>
            {
                // The box's text counts only while "Other" is the selected row, so typing at any
                // other time reports nothing.
                if (IsOtherChosen)
                    OnResponseChanged(otherInput.Text);
            };
        }

        private bool IsOtherChosen
        {
            get
            {
                var position = choicesSpinner.SelectedItemPosition;
                // The "> 0" test skips the placeholder and also skips -1, the position of a
                // spinner with nothing selected, so the list is never indexed out of range.
                return position > 0 && choices[position] == OTHER_STRING;
            }
        }

        private void OnChoiceSelected(int position)
        {
            if (position <= 0)
            {
                otherInput.Visibility = ViewStates.Gone;
                OnResponseChanged(string.Empty);
            }
            else if (choices[position] == OTHER_STRING)
            {
                otherInput.Visibility = ViewStates.Visible;
                // Switching to "Other" reports whatever text the box already holds, which may be
                // empty.
                OnResponseChanged(otherInput.Text);
            }
            else
            {
                otherInput.Visibility = ViewStates.Gone;
                OnResponseChanged(choices[position]);
            }
        }

        protected override void ShowResponse(string response)
        {
            if (string.IsNullOrEmpty(response))
            {
                choicesSpinner.SetSelection(0);
                return;
            }
            // IndexOf returns -1 when there is no match, so only a result above zero is a real
            // choice. For example, with choices ["Choose one", "Cash", "Other"], the response
            // "Cash" gives 1 and selects that row. The response "Cheque" gives -1 and lands on
            // "Other" at position 2. Without an "Other" choice, an unmatched response leaves the
            // selection unchanged.
            var position = choices.IndexOf(response);
            if (position > 0)
            {
                choicesSpinner.SetSelection(position);
            }
            else if (choices.Contains(OTHER_STRING))
            {
                // The text is set before the row is selected, so the selection handler reads the
                // new text when it reports the response.
                otherInput.Text = response;
                choicesSpinner.SetSelection(choices.IndexOf(OTHER_STRING));
                otherInput.Visibility = ViewStates.Visible;
            }
        }
    }
}
