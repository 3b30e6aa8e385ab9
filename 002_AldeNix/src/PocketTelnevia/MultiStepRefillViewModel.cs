/*
 * Defines an empty refill view model that has only a parameterless constructor.
 */
using RalsaNexBusiness;
using AldeNix.Core;
using AldeNix.Core.Wizard;
using AldeNix.PocketHome;

namespace AldeNix.PocketTelnevia
{
    public class MultiStepRefillViewModel
    {
        public MultiStepRefillViewModel ()
        {
        }
    }
}
