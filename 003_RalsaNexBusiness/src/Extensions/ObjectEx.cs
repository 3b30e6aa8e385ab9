/*
 * Uses a direct cast, so a mismatched type throws InvalidCastException.
 */
namespace RalsaNexBusiness.Extensions
{

    public static class ObjectEx
    {
        public static T As<T>(this object o)
        {
            return (T)o;
        }
    }
}
