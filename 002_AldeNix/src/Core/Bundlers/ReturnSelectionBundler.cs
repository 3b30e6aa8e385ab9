/*
 * Records only whether a return selection was given: "1" for any non-blank string, "0" otherwise,
 * and UnBundle returns that flag rather than the original text.
 */
using Android.Content;

namespace AldeNix.Core.Bundlers
{
	public class ReturnSelectionBundler : IBundler<string>
	{
		private readonly Intent _intent;

		public ReturnSelectionBundler(Intent intent)
		{
			_intent = intent;
		}

		public void Bundle(string returnSelection)
		{
			_intent.PutExtra("returnSelection", string.IsNullOrWhiteSpace(returnSelection) ? "0" : "1");
		}

		public string UnBundle()
		{
			return _intent.GetStringExtra("returnSelection");
		}
	}
}
