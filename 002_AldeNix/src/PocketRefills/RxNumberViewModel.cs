/*
 * Holds one selectable prescription row: its rx number, its position, whether it is selected, and
 * an optional name and origin store.
 */
using AldeNix.Core.ViewModels;

namespace AldeNix.PocketRefills
{
    public class RxNumberViewModel : ISelectableViewModel
    {
        public RxNumberViewModel(string rxNumber, int index, bool selected, string name = null, string originStore = null)
        {
            RxNumber = rxNumber;
            Index = index;
            Selected = selected;
            Name = name;
            OriginStore = originStore;
        }

        public string RxNumber { get; set; }
        /// <summary>
        /// With a name the text reads like "123 - Name". A null or blank name shows only the rx
        /// number.
        /// </summary>
        public string GetText() { return string.IsNullOrWhiteSpace(Name) ? RxNumber : string.Format("{0} - {1}", RxNumber, Name); }
        public int Index { get; set; }
        public bool Selected { get; set; }
        public string Name { get; set; }
        public string OriginStore { get; set; }
    }
}
