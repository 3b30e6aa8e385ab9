/*
 * Two option enums: one for handling unregistered types, one for failed named resolutions.
 */
namespace AldeNix
{
    public enum UnregisteredResolutionActions
    {
        AttemptResolve,
        Fail,
        GenericsOnly
    }

    public enum NamedResolutionFailureActions
    {
        AttemptUnnamedResolution,
        Fail
    }
}
