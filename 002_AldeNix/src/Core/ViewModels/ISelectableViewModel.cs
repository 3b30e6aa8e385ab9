/*
 * Contracts for list rows: one selectable by index with display text, one checkable with two lines
 * of text.
 */
namespace AldeNix.Core.ViewModels
{
    public interface ISelectableViewModel
    {
        string GetText();

        int Index { get; set; }

        bool Selected { get; set; }
    }

    /// <summary>
    /// Unlike ISelectableViewModel, the text here is read-only and only the checked flag can be
    /// changed.
    /// </summary>
    public interface TwoLineCheckedViewModel
    {
        bool IsChecked { get; set; }
        string PrimaryText { get; }
        string SecondaryText { get; }
    }
}
