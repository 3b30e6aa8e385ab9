/*
 * TabHost helpers that colour every tab's title and add a tab whose tag and label are the same
 * text.
 */
using Android.Content.Res;
using Android.Widget;

namespace AldeNix.Core.Extensions
{
	public static class TabHostExtension
	{
		public static void SetTabTextColor(this TabHost tabHost, ColorStateList colorStateList)
		{
			for (var i = 0; i < tabHost.TabWidget.ChildCount; i++)
			{
				// Finds the standard platform title view inside each tab indicator.
				var textView = (TextView)tabHost.TabWidget.GetChildAt(i).FindViewById(Android.Resource.Id.Title);
				textView.SetTextColor(colorStateList);
			}
		}

		public static void AddTab(this TabHost tabHost, string tabTitle, int tabContentId)
		{
			var tabSpec = tabHost.NewTabSpec(tabTitle);
			tabSpec.SetIndicator(tabTitle);
			tabSpec.SetContent(tabContentId);
			tabHost.AddTab(tabSpec);
		}
	}
}
