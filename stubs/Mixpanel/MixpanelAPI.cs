// Stand-in for the namespace of Mixpanel's Android SDK binding (Mixpanel.Android.Mpmetrics), which
// two app files import without using anything from it. The empty class only makes the namespace exist.
namespace Mixpanel.Android.Mpmetrics
{
    public static class MixpanelAPI
    {
    }
}
