using Android.Content;
using Android.Widget;
using Android.Util;
using System.Collections.Generic;

namespace AldeNix.Core.Wizard
{
    /// <summary>
    /// This is just a FrameLayout, but this class exists so that
    /// we can make custom templates.
    /// </summary>
    public abstract class ContentPage : FrameLayout
    {
        protected ContentPage(Context context) : base(context) { }
        protected ContentPage(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ContentPage(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public string Title { get; set; }
        public IWizardViewModel ViewModel { get; set; }

        public virtual bool Validate() { return true; }

        public virtual void SendDataToViewModel() { }
    }

    public class PageList : List<ContentPage>
    {
        public PageList(params ContentPage[] pages) : base(pages) { }
    }
}
