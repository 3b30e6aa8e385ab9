using Android.Text;

namespace AldeNix.Core.Filters
{
	/// <summary>
	/// Input filter that lets through letters, digits and spaces.
	/// </summary>
	public interface ICharactersAndNumbersOnlyInputFilter : IInputFilter
	{
	}
}
