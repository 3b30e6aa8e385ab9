/*
 * Delegate types that turn an object into a string and a string back into an object.
 */
namespace RalsaNexBusiness.fastJson
{
    public delegate string Serialize(object data);
    public delegate object Deserialize(string data);
}
