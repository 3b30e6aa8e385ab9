/*
 * A list row that finds its child views once after inflation; Bind then fills them from a
 * selectable message and keeps it, so ticking the checkbox writes back to that message's selected
 * state.
 */
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Util;
using AldeNix.Core.Adapters;

namespace AldeNix.PocketMessaging.BasicMessages
{
	public class MessageListItem : LinearLayout
	{
		private Selectable<Message> item;
		private CheckBox checkbox;
		private TextView subject;
		private TextView sender;
		private TextView send_date;
		private TextView content;
		public MessageListItem(Context context, IAttributeSet attrs) : base(context, attrs)
		{

		}

		protected override void OnFinishInflate()
		{
			base.OnFinishInflate();
			this.checkbox = base.FindViewById<CheckBox>(Resource.Id.selected);
			this.subject = base.FindViewById<TextView>(Resource.Id.subject);
			this.sender = base.FindViewById<TextView>(Resource.Id.sender);
			this.send_date = base.FindViewById<TextView>(Resource.Id.send_date);
			this.content = base.FindViewById<TextView> (Resource.Id.content);
			// The handler is attached once and writes to whichever item is bound when the change
			// fires.
			this.checkbox.CheckedChange += (s, e) =>
			{
				this.item.IsSelected = e.IsChecked;
			};
		}
		public void Bind(Selectable<Message> selectable)
		{
			// This is stored before setting Checked, so the change event that assignment can raise
			// writes to the new item, not the previous one.
			this.item = selectable;
			var msg = selectable.Item;
			this.checkbox.Checked = selectable.IsSelected;
			this.subject.Text = msg.subject;
			this.sender.Text = msg.sender;
			// Under an en-US culture this gives text like "Mar 5 3:07 PM".
			this.send_date.Text = msg.send_date.ToString("MMM d h:mm tt");
			this.content.Text = msg.content;
		}
	}
}
