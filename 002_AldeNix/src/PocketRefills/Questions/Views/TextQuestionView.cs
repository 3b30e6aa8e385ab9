/*
 * Shows a free-text question: each edit in the box becomes the response, and a stored response is
 * written into the box.
 */
using Android.Content;
using Android.Widget;
using RalsaNexBusiness.Domain;

namespace AldeNix.PocketRefills.Questions.Views
{
    /// <summary>
    /// A question answered in free text.
    /// </summary>
    public class TextQuestionView : QuestionView
    {
        private readonly EditText responseInput;

        public TextQuestionView(Context context, Question question)
            : base(context, question, Resource.Layout.question_text)
        {
            responseInput = FindViewById<EditText>(Resource.Id.question_response);
            responseInput.TextChanged += (s, e) => OnResponseChanged(responseInput.Text);
        }

        protected override void ShowResponse(string response)
        {
            // Skipping text that is already there keeps ShowResponse from raising TextChanged and
            // reporting the same answer again.
            if (responseInput.Text != response)
                responseInput.Text = response;
        }
    }
}
