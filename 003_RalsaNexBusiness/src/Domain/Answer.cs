namespace RalsaNexBusiness.Domain
{
    /// <summary>
    /// The response to one extra question; DataCreatorUtils.GetAnswersString posts it.
    /// </summary>
    public class Answer
    {
        public Answer(string question, string response)
        {
            Question = question;
            Response = response;
        }

        public string Question { get; private set; }

        public string Response { get; private set; }
    }
}
