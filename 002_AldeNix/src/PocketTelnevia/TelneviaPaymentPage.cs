/*
 * Draws one labelled spinner per payment question and records answers as they change.
 * RefreshQuestions clears the container and draws either a "no questions" view or the spinners. It
 * runs on attach and whenever the view model raises OnQuestionsToShowUpdated; that subscription is
 * dropped on detach. Each spinner writes into ViewModel.Answers under its question id. Validate
 * hands off to AllQuestionsAnswered.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Domain;
using AldeNix.Core;
using AldeNix.Core.CustomControls;
using AldeNix.Core.Wizard;

namespace AldeNix.PocketTelnevia
{
    public class TelneviaPaymentPage : ContentPage
    {
        public const string TITLE = "Payment Info";

        private LinearLayout _questionContainer;

        public TelneviaPaymentPage(Context context) : base(context) { }
        public TelneviaPaymentPage(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TelneviaPaymentPage(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        public Activity Activity { get { return Context as Activity; } }

        public TelneviaPaymentViewModel ViewModel
        {
            get { return base.ViewModel as TelneviaPaymentViewModel; }
            set { base.ViewModel = value; }
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            Title = TITLE;
            LayoutInflater.FromContext(Context).Inflate(Resource.Layout.dolly_payment_page, this);
            // Looked up once after inflation. Every question view and the empty view are placed in
            // this container.
            _questionContainer = FindViewById<LinearLayout>(Resource.Id.container);
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            ViewModel.OnQuestionsToShowUpdated += RefreshQuestions;
            RefreshQuestions();
        }

        protected override void OnDetachedFromWindow()
        {
            ViewModel.OnQuestionsToShowUpdated -= RefreshQuestions;
            base.OnDetachedFromWindow();
        }

        private void RefreshQuestions()
        {
            // Removing all views first keeps a redraw from stacking a second set of spinners under
            // the old ones.
            _questionContainer.RemoveAllViews();

            if (ViewModel.QuestionsToShow.Count == 0)
            {
                DrawEmptyView();
            }
            else
            {
                DrawQuestions();
            }
        }

        private void DrawEmptyView()
        {
            var emptyView = LayoutInflater.FromContext(Context).Inflate(Resource.Layout.dolly_form_no_questions, _questionContainer, false);
            _questionContainer.AddView(emptyView);
        }

        private void DrawQuestions()
        {
            foreach (var question in ViewModel.QuestionsToShow)
            {
                // Every question is treated as a MultipleChoiceQuestion, and the builder reads its
                // Choices.
                var questionView = BuildQuestionView(question as MultipleChoiceQuestion);
                _questionContainer.AddView(questionView);  
            }
        }

        private LabelledSpinner BuildQuestionView(MultipleChoiceQuestion question)
        {
            // An exact "Other" entry among the choices picks the spinner with a free-text box. Any
            // other list gets a plain spinner.
            if (question.Choices.Contains("Other"))
            {
                return BuildQuestionSpinnerWithOther(question);
            }
            else
            {
                return BuildSimpleQuestionSpinner(question);

            }
        }

        private LabelledSpinner BuildSimpleQuestionSpinner(MultipleChoiceQuestion question)
        {
            var view = new LabelledSpinner(
                            Context, question.Text, question.Choices, Resource.Layout.dolly_custom_spinner
                        );

            view.OnChoiceSelected += (s, e) => UpdateAnswer(question, view.SelectedItem);
            return view;
        }

        private LabelledSpinnerWithOther BuildQuestionSpinnerWithOther(MultipleChoiceQuestion question)
        {
            var view = new LabelledSpinnerWithOther(
                            Context, question.Text, question.Choices, Resource.Layout.dolly_custom_spinner_other
                        );

            // Both a picked choice and typed text write to the same answer slot, so the latest
            // event wins. Picking "Other" stores "Other", and then typing "Cash" replaces it with
            // "Cash".
            view.OnChoiceSelected += (s, e) => UpdateAnswer(question, view.SelectedItem);
            view.OnOtherTextChanged += (s, e) => UpdateAnswer(question, e.Text.ToString());
            return view;
        }

        public override bool Validate()
        {
            // The check is done by the view model against its own Answers. No spinner on the page
            // is inspected here.
            if (ViewModel.AllQuestionsAnswered())
            {
                return true;
            }
            else
            {
                Toast.MakeText(Context, "Please answer all questions.", ToastLength.Short).Show();
                return false;
            }
        }

        public override void SendDataToViewModel()
        {
            ViewModel.Comment = FindViewById<EditText>(Resource.Id.edit_text_comment).Text;
        }

        private void UpdateAnswer(Question question, string answer)
        {
            // The indexer adds or replaces, so each question id always holds exactly one Answer,
            // the most recent one.
            ViewModel.Answers[question.Id] = new Answer(question.Id, answer);
        }
    }
}
