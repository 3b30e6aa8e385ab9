/*
 * Passes an exception and its tags to every subscriber of a static event; with no subscribers
 * nothing happens.
 */
using System.Collections.Generic;

namespace RalsaNexBusiness
{
	public class ErrorBroadcaster
	{
		public static event System.Action<System.Exception, IList<string>> ErrorOccured;

		public static void NotifyError(System.Exception e, IList<string> tags)
		{
			if (ErrorOccured != null)
				ErrorOccured(e, tags);
		}
	}
}
