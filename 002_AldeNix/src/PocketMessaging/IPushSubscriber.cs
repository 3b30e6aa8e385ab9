/*
 * Contract for subscribing to and unsubscribing from push messages by company name, plus callbacks
 * that receive the resulting token.
 */
namespace AldeNix.PocketMessaging
{
    public interface IPushSubscriber
    {
        void Subscribe(string companyName);
        void Unsubscribe(string companyName);
        void OnSubscribed(string subscriptionToken);
        void OnUnsubscribed(string subscriptionToken);
    }
}
