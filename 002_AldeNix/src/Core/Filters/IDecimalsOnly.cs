using Android.Text;

namespace AldeNix.Core.Filters
{
	/// <summary>
	/// Input filter that lets through a positive decimal number.
	/// </summary>
	public interface IDecimalsOnly : IInputFilter
	{
	}
}
