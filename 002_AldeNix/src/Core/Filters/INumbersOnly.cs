using Android.Text;

namespace AldeNix.Core.Filters
{
	/// <summary>
	/// Input filter that lets through digits only.
	/// </summary>
	public interface INumbersOnly : IInputFilter
	{
	}
}
