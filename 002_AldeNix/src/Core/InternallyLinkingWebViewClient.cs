/*
 * Makes each link a page follows load in the same WebView and reports the navigation as handled.
 */
using Android.Webkit;

namespace AldeNix.Core
{
    public class InternallyLinkingWebViewClient : WebViewClient
    {
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            view.LoadUrl(url);
            return true;
        }
    }
}
