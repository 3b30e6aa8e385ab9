namespace AldeNix.Core.Adapters
{
	/// <summary>
	/// An item of a list whose rows can be ticked, with whether its row is ticked.
	/// </summary>
	public class Selectable<T>
	{
		public Selectable(T item, bool isSelected = false)
		{
			Item = item;
			IsSelected = isSelected;
		}

		public T Item { get; private set; }

		public bool IsSelected { get; set; }
	}
}
