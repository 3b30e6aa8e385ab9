/*
 * Lets any type expose a read-only string label.
 */
namespace RalsaNexBusiness
{
    public interface IHasLabel
    {
        string Label { get; }
    }
}
