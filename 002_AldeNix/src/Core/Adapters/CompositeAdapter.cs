/*
 * Presents several BaseAdapters as one list by laying their items end to end in list order. Each
 * composite position is mapped to a child adapter and a local position by subtracting the counts
 * of the adapters before it. Get does this for items and views, and GetItemViewType does the same
 * while shifting each child's view types past those of earlier children. Positions out of range
 * yield null or view type 0.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AldeNix.Core.ViewModels;

namespace AldeNix.Core.Adapters
{
    /// <summary>
    /// Adapter that aggregates multiple adapters into one,
    /// all items are displayed in the order of the adapters they belong to.
    /// </summary>
    /// <remarks>Order of adapters cannot be changed.</remarks>
    public class CompositeAdapter : BaseAdapter
    {
		private readonly List<BaseAdapter> _adapters;

        public CompositeAdapter()
        {
            _adapters = new List<BaseAdapter>();
        }

        public CompositeAdapter(params BaseAdapter[] adapters)
        {
            _adapters = adapters.ToList();
        }

        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so changes made through Add or Remove
        /// and changes made by the caller are shared.
        /// </summary>
        public CompositeAdapter(List<BaseAdapter> adapters)
        {
			_adapters = adapters;
        }

        public void Add(BaseAdapter adapterToAdd)
        {
			_adapters.Add(adapterToAdd);
        }

        public void Remove(BaseAdapter adapterToRemove)
        {
			_adapters.Remove(adapterToRemove);
        }

        public override int Count
        {
            get
            {
                var count = 0;
				_adapters.ForEach(i => count += i.Count);
                return count;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
			return Get<Java.Lang.Object>(position, null, null, (p, c, v, i) => i.GetItem(p));
        }

        /// <summary>
        /// Returns the composite position, not the child adapter's own id.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override int ViewTypeCount
        {
            // Never below 1, even with no adapters, because a list view needs at least one view
            // type.
            get { return System.Math.Max(1, _adapters.Sum(a => a.ViewTypeCount)); }
        }

        public override int GetItemViewType(int position)
        {
			var offset = 0;
			foreach (var adapter in _adapters)
			{
				if (position < adapter.Count)
					return offset + adapter.GetItemViewType(position);
				position -= adapter.Count;
				// Example: if the first adapter has 2 view types, the second adapter's type 0
				// becomes 2, so types from different children never collide.
				offset += adapter.ViewTypeCount;
			}
			return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
			return Get<View>(position, convertView, parent, (p, c, v, i) => i.GetView(p, c, v));
        }

        private T Get<T>(int position, View convertView, ViewGroup parent,
            System.Func<int, View, ViewGroup, BaseAdapter, IJavaObject> getter)
        {
			var sum = 0;

			foreach (var adapter in _adapters)
			{
				var next = sum + adapter.Count;
				// Example: with counts 3 and 2 and position 4, the first adapter covers 0 to 2, so
				// sum becomes 3 and the second adapter gets local position 1.
				if (sum <= position && position < next)
				{
					return (T)getter(position - sum, convertView, parent, adapter);
				}
				sum = next;
			}

			return default(T);
		}
    }
}
