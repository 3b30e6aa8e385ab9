/*
 * Supplies a list with exactly one row, which shows the title string in a TextView inside an
 * inflated layout, whatever position is asked for.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace AldeNix.Core.Adapters {
	public class SingleStringAdapter : BaseAdapter<String> {
		private Context context;
		private String title;
		private int layout;
		private int textView;

		public SingleStringAdapter(Context context, string title, int layout, int textView) : base() {
			this.context = context;
			this.title = title;
			this.layout = layout;
			this.textView = textView;
		}

		public override int Count {
			get {
				return 1;
			}
		}

        public override Java.Lang.Object GetItem(int position) {
            return title;
        }
        
        public override long GetItemId(int position) {
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent) {
			TextView textView = null;
			// A recycled view is reused only if it contains the configured TextView id. Any other
			// view, such as one from a different adapter sharing the list, is replaced by a fresh
			// inflation.
			if(convertView == null || (textView = convertView.FindViewById<TextView>(this.textView)) == null) {
				LayoutInflater inflater = LayoutInflater.From(context);
				convertView = inflater.Inflate(layout, null);
				textView = convertView.FindViewById<TextView>(this.textView);
			}
			textView.Text = title;
			return convertView;
		}

		public override String this[int position] {
			get { return title; }
		}
	}
}
