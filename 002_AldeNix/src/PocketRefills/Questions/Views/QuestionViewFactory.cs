using Android.Content;
using RalsaNexBusiness.Domain;

namespace AldeNix.PocketRefills.Questions.Views
{
    /// <summary>
    /// Builds the view for a refill question: a spinner of choices for a multiple-choice question,
    /// a text box for any other, showing the response the patient gave last time.
    /// </summary>
    public static class QuestionViewFactory
    {
        public static QuestionView GetView(Context context, Question question, string savedResponse)
        {
            var multipleChoiceQuestion = question as MultipleChoiceQuestion;
            QuestionView view = multipleChoiceQuestion != null
                ? (QuestionView)new MultipleChoiceQuestionView(context, multipleChoiceQuestion)
                : new TextQuestionView(context, question);

            if (!string.IsNullOrEmpty(savedResponse))
            {
                view.Answer = new Answer(question.Text, savedResponse);
            }
            return view;
        }
    }
}
