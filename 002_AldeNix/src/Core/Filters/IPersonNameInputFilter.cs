using Android.Text;

namespace AldeNix.Core.Filters
{
	/// <summary>
	/// Input filter that lets through letters and apostrophes, as in a person's name.
	/// </summary>
	public interface IPersonNameInputFilter : IInputFilter
	{
	}
}
