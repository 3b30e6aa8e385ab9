/*
 * Writes a submission method into an intent as its string form under "method" and reads it back
 * through SubmissionMethod.GetSubmissionMethodFor.
 */
using Android.Content;
using RalsaNexBusiness.Domain;

namespace AldeNix.Core.Bundlers
{
	public class MethodBundler : IBundler<SubmissionMethod>
	{
		private readonly Intent _intent;

		public MethodBundler(Intent intent)
		{
			_intent = intent;
		}

		public void Bundle(SubmissionMethod options)
		{
			// A null method is stored as QuickRefill's text.
			_intent.PutExtra("method", options == null ? SubmissionMethod.QuickRefill.ToString() : options.ToString());
		}

		public SubmissionMethod UnBundle()
		{
			var method = _intent.GetStringExtra("method");
			return SubmissionMethod.GetSubmissionMethodFor(method);
		}
	}
}
