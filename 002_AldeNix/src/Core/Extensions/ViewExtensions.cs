/*
 * Adds a View extension that sets the background from a DoubleColor's integer red, green and blue
 * channels.
 */
namespace AldeNix.Core.Extensions
{
    using Android.Graphics;
    using Android.Views;

	public static class ViewExtensions
	{
        public static void SetBackgroundColor(this View layout, RalsaNexBusiness.Utils.DoubleColor color)
        {
            layout.SetBackgroundColor(new Color(color.RedInt, color.GreenInt, color.BlueInt));
        }
	}
}
