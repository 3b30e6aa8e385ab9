/*
 * Groups website, Twitter, Facebook and blog links as public string fields.
 */
namespace RalsaNexBusiness.Persistence
{
    public class SocialMediaLink
    {
        public string website;
        public string twitter;
        public string facebook;
        public string blog;

        public SocialMediaLink()
        {
        }
    }
}
