namespace RalsaNexBusiness.Domain
{
    /// <summary>
    /// An extra question asked with a refill request.
    /// </summary>
    public class Question
    {
        public Question()
        {
        }

        public string Id { get; set; }

        public string Text { get; set; }

        public bool Required { get; set; }

        public string DefaultResponseIfOptional { get; set; }
    }
}
