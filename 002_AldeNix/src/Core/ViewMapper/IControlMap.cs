/*
 * Contract tying one Android View to a value, with separate steps for enabled state, value and
 * visibility.
 */
using Android.Views;

namespace AldeNix.Core.ViewMapper
{
    public interface IControlMap
    {
        void MapFromEnabled();

        void MapFromValue();

        void MapFromVisible();

        void MapToValue();

        View View { get; }
    }
}
