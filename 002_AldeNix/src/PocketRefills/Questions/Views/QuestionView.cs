using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Extensions;

namespace AldeNix.PocketRefills.Questions.Views
{
    /// <summary>
    /// One refill question on the review screen: its text (marked "(*)" when an answer is
    /// required) over the control that takes the answer. The answer carries the question's text,
    /// as the review screen builds its default answers.
    /// </summary>
    public abstract class QuestionView : FrameLayout, IAnswerable
    {
        private Action answerChanged;
        private Answer answer;

        protected QuestionView(Context context, Question question, int viewResource) : base(context)
        {
            Question = question;
            LayoutInflater.From(context).Inflate(viewResource, this, true);
            FindViewById<TextView>(Resource.Id.question_label).Text =
                question.Required ? question.Text + " (*)" : question.Text;
        }

        public Question Question { get; private set; }

        /// <summary>
        /// Setting an answer shows its response in the control.
        /// </summary>
        public Answer Answer
        {
            get { return answer; }
            set
            {
                answer = value;
                ShowResponse(value == null ? string.Empty : value.Response);
            }
        }

        /// <summary>
        /// A response already there (a saved one, put in before anyone listened) is reported to a
        /// new listener at once, so the screen counts it as answered without waiting for a change.
        /// </summary>
        public event Action AnswerChanged
        {
            add
            {
                answerChanged += value;
                if (answer != null && !string.IsNullOrEmpty(answer.Response))
                    value();
            }
            remove { answerChanged -= value; }
        }

        protected abstract void ShowResponse(string response);

        protected void OnResponseChanged(string response)
        {
            answer = new Answer(Question.Text, response ?? string.Empty);
            answerChanged.RaiseIfNotNull();
        }
    }
}
