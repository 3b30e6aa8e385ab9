using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace AldeNix.Core.CustomControls
{
	/// <summary>
	/// A list made of titled sections, in the order they were added: each section is one header row, inflated from
	/// the header layout (a TextView) with the section's title, followed by the rows of the section's own adapter.
	/// Header rows are not clickable; positions count the header rows.
	/// </summary>
	public class SeparatedListAdapter : BaseAdapter
	{
		const int HeaderViewType = 0;

		readonly Context _context;
		readonly int _headerLayoutId;
		readonly List<Section> _sections = new List<Section>();

		public SeparatedListAdapter(Context context, int headerLayoutId)
		{
			_context = context;
			_headerLayoutId = headerLayoutId;
		}

		public void AddSection(string title, BaseAdapter adapter)
		{
			_sections.Add(new Section { Title = title, Adapter = adapter });
		}

		public override int Count
		{
			get
			{
				var count = 0;
				foreach (var section in _sections)
					count += section.Adapter.Count + 1;
				return count;
			}
		}

		public override int ViewTypeCount
		{
			get
			{
				var count = 1;
				foreach (var section in _sections)
					count += section.Adapter.ViewTypeCount;
				return count;
			}
		}

		public override Java.Lang.Object GetItem(int position)
		{
			Section section;
			var offset = Locate(position, out section);
			if (section == null)
				return null;
			return offset < 0 ? new Java.Lang.String(section.Title) : section.Adapter.GetItem(offset);
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override int GetItemViewType(int position)
		{
			var typeOffset = 1;
			var sectionStart = 0;
			foreach (var section in _sections)
			{
				if (position == sectionStart)
					return HeaderViewType;
				var next = sectionStart + section.Adapter.Count + 1;
				if (position < next)
					return typeOffset + section.Adapter.GetItemViewType(position - sectionStart - 1);
				typeOffset += section.Adapter.ViewTypeCount;
				sectionStart = next;
			}
			return HeaderViewType;
		}

		public override bool IsEnabled(int position)
		{
			Section section;
			var offset = Locate(position, out section);
			return section != null && offset >= 0 && section.Adapter.IsEnabled(offset);
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			Section section;
			var offset = Locate(position, out section);
			if (section == null)
				return null;
			if (offset >= 0)
				return section.Adapter.GetView(offset, convertView, parent);

			var header = convertView as TextView ?? (TextView)LayoutInflater.From(_context).Inflate(_headerLayoutId, parent, false);
			header.Text = section.Title;
			return header;
		}

		/// <summary>
		/// Finds the section of a list position; gives the position within that section's adapter, or -1 for its
		/// header row.
		/// </summary>
		int Locate(int position, out Section found)
		{
			var sectionStart = 0;
			foreach (var section in _sections)
			{
				var next = sectionStart + section.Adapter.Count + 1;
				if (position < next)
				{
					found = section;
					return position - sectionStart - 1;
				}
				sectionStart = next;
			}
			found = null;
			return -1;
		}

		class Section
		{
			public string Title;
			public BaseAdapter Adapter;
		}
	}
}
