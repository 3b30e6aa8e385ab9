/*
 * Implements IHttpUtility by URL-encoding strings with Java's URLEncoder.
 */
namespace AldeNix {
	using RalsaNexBusiness;

	public class AndroidHttpUtility : IHttpUtility
	{
		public AndroidHttpUtility () { }

		public string UrlEncode(string input)
		{
			return Java.Net.URLEncoder.Encode(input);
		}
	}
}
