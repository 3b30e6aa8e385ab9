/*
 * Holds one attribute and value pair, which Pharmacy searches to answer its boolean feature flags.
 */
namespace RalsaNexBusiness.Persistence
{
    public class Configuration
    {
        public Configuration()
        {
        }

        public string value
        {
            get;
            set;
        }

        public string attribute
        {
            get;
            set;
        }
    }
}
