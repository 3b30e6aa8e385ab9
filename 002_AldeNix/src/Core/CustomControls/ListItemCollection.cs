/*
 * Holds labelled items and groups them into a dictionary keyed by each item's Label, with each
 * group sorted by the items' own comparison. ListItemValue is one such item: its label is its
 * group, and it compares and prints by name.
 */
using System;
using System.Collections.Generic;
using RalsaNexBusiness;

namespace AldeNix.Core.CustomControls
{
	class ListItemCollection<T> : IEnumerable<T> where T : IHasLabel, IComparable<T>
	{
		List<T> values = new List<T> ();

		public ListItemCollection ()
		{}

		public void Add (T value) {
			values.Add (value);
		}
		
		public IEnumerator<T> GetEnumerator () {
			return values.GetEnumerator ();
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator () {
			return this.GetEnumerator ();
		}
		
		/// <summary>
		/// Walks items in insertion order, keeping the current group while consecutive items share
		/// a label and looking the group up again when the label changes. Items with the same label
		/// that are not adjacent still land in one list: labels A, B, A give two groups, with A
		/// holding two items.
		/// </summary>
		public Dictionary<string, List<T>> GetSortedData () {
			Dictionary<string, List<T>> result = new Dictionary<string, List<T>> ();
			
			List<T> values = null;
			string sectionName = null;
			
			foreach (T value in this.values) {
				if (value.Label != sectionName) {
					sectionName = value.Label;
					if (!result.TryGetValue (sectionName, out values)) {
						values = new List<T> ();
						result.Add (sectionName, values);
					}
				}
				values.Add (value);
			}
			
			// Each group is sorted only after all items are placed; the dictionary keys themselves
			// carry no order.
			foreach (List<T> data in result.Values) {
				data.Sort ();
			}
			
			return result;
		}
	}

	class ListItemValue : Java.Lang.Object, IHasLabel, IComparable<ListItemValue>
	{
		readonly String _group;

		public ListItemValue (string section, string name)
		{
			this._group = section;
			this.Name = name;
		}

		public string Group
		{
			get { return _group; }
		}

		public string Name { get; private set; }

		int IComparable<ListItemValue>.CompareTo (ListItemValue value)
		{
			// Uses string.CompareTo, which compares under the current culture.
			return this.Name.CompareTo (value.Name);
		}
		
		public override String ToString ()
		{
			return this.Name;
		}

		public string Label
		{
			get { return _group; }
		}
	}
}
