/*
 * Describes a pass/fail outcome with a message and an optional exception, convertible to a
 * SubmissionResult.
 */
using RalsaNexBusiness.WebService;

namespace RalsaNexBusiness
{
	public interface IBinaryResult
	{
		bool Result { get; }
        string Message { get; }
	    System.Exception SpecificException { get; set; }
		SubmissionResult GetSubmissionResult();
	}
}
