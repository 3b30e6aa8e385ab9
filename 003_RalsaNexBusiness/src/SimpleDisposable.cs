/*
 * Wraps an action so that a using block runs it on Dispose; each call to Dispose runs it again.
 */
using System;

namespace RalsaNexBusiness {
	public class SimpleDisposable : IDisposable
	{
		private readonly Action _disposeAction;
		public SimpleDisposable(Action disposeAction)
		{
			this._disposeAction = disposeAction;
		}
		
		public void Dispose()
		{
			_disposeAction.Invoke();
		}
	}
}
