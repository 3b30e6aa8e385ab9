/*
 * Marks IBinaryResult results that come from validation and adds no members.
 */
namespace RalsaNexBusiness
{
    public interface IValidationResult : IBinaryResult
    {
    }
}
