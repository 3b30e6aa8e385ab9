/*
 * Contract for a question that holds an Answer and notifies when it changes.
 */
using System;
using RalsaNexBusiness.Domain;

namespace AldeNix.PocketRefills.Questions
{
    public interface IAnswerable
    {
        Answer Answer { get; set; }

        event Action AnswerChanged;
    }
}
