/*
 * Supplies the Raygun API key, held as a constant, to callers.
 */
namespace AldeNix.Properties
{
	public class RaygunConfig
	{
		const string RaygunReleaseAPIKey = "YOUR_RAYGUN_API_KEY";

		public static string RaygunApiKey()
		{
			return RaygunReleaseAPIKey;
		}
	}
}
