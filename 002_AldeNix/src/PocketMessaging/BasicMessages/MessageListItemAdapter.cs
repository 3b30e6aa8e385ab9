/*
 * Each message is wrapped in a Selectable with IsSelected false, and each row is bound to its
 * wrapper. RemoveSelectedItems drops the wrappers whose IsSelected is set, and GetItems reads back
 * the messages that remain.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AldeNix.Core.Adapters;

namespace AldeNix.PocketMessaging.BasicMessages
{
	/// <summary>
	/// The rows of the messages screen: each message with a check box, so ticked ones can be
	/// removed.
	/// </summary>
	public class MessageListItemAdapter : BaseAdapter<Selectable<Message>>
	{
		private readonly Context context;
		private List<Selectable<Message>> items;

		public MessageListItemAdapter(Context context, List<Message> messages)
		{
			this.context = context;
			this.items = Wrap(messages);
		}

		private static List<Selectable<Message>> Wrap(IEnumerable<Message> messages)
		{
			// A null message list gives an empty adapter.
			return (messages ?? Enumerable.Empty<Message>()).Select(m => new Selectable<Message>(m)).ToList();
		}

		public void SwapList(List<Message> messages)
		{
			// The messages get new wrappers, so a swap clears every tick.
			items = Wrap(messages);
			NotifyDataSetChanged();
		}

		public void RemoveSelectedItems()
		{
			items.RemoveAll(item => item.IsSelected);
			NotifyDataSetChanged();
		}

		public IList<Message> GetItems()
		{
			// Returns a new list in the current order, so a caller that changes it does not change
			// the rows.
			return items.Select(item => item.Item).ToList();
		}

		public override Selectable<Message> this[int position]
		{
			get { return items[position]; }
		}

		public override int Count
		{
			get { return items.Count; }
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// Recycled rows are bound again rather than inflated again.
			var row = convertView as MessageListItem
				?? (MessageListItem)LayoutInflater.From(context).Inflate(Resource.Layout.message_list_item, parent, false);
			row.Bind(items[position]);
			return row;
		}
	}
}
