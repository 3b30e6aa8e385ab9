/*
 * Callbacks for the success or failure of a refill request, taking an untyped context and a
 * through-profile flag.
 */
using RalsaNexBusiness.Repositories;

namespace RalsaNexBusiness
{
	public interface IRefillResponseHandler
	{
	    void OnSuccess(object context, bool isThroughProfile);

	    void OnFailure(object context, string message, bool isThroughProfile);

    }
}
