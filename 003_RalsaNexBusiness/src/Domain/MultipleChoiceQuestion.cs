/*
 * A Question answered by picking from Choices, which starts null until it is set.
 */
using System.Collections.Generic;

namespace RalsaNexBusiness.Domain
{
    public class MultipleChoiceQuestion : Question
    {
        public MultipleChoiceQuestion()
        {
        }

        public IList<string> Choices { get; set; }
    }
}
