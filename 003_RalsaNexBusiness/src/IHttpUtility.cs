/*
 * Puts URL-encoding of a string behind an interface.
 */
namespace RalsaNexBusiness
{
	public interface IHttpUtility
	{
		string UrlEncode(string input);
	}
}
