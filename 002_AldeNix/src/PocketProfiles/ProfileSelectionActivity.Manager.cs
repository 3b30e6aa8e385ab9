/*
 * The part of ProfileSelectionActivity that runs the edit and delete icons of each row through a
 * ManageProfilesViewModel: the PIN prompt, the editor, the removal and its messages, as
 * ManageProfilesActivity does with its own view model.
 */
using Android.Widget;

namespace AldeNix.PocketProfiles
{
    public partial class ProfileSelectionActivity
    {
        void SetupManagerViewModel()
        {
            managerViewModel = TinyIoCContainer.Current.Resolve<ManageProfilesViewModel>();
            managerViewModel.ShowValidationPopup += ShowValidationPopup;
            managerViewModel.ShowProfileEditor += ShowProfileEditor;
            managerViewModel.ShowNoProfileSelectedMessage += ShowNoProfileSelectedAlert;
            managerViewModel.ShowNoProfilePresentMessage += ShowNoProfileMessage;
            managerViewModel.ShowMoreThanOneSelectedMessage += ShowMultipleProfileFoundAlert;
            managerViewModel.ShowCouldNotDeleteProfileMessage += ShowCouldNotDeleteProfileAlert;
            managerViewModel.UpdateUI += RefreshProfileList;
        }

        /// <summary>
        /// A row's icon acts on that row's profile alone, so an earlier choice left by a cancelled
        /// PIN prompt is cleared first.
        /// </summary>
        void SelectOnlyProfileAt(int index)
        {
            managerViewModel.ProfileViewModels.ForEach(p => p.Selected = false);
            managerViewModel.ProfileWasSelected(index, true);
        }

        void RefreshProfileList()
        {
            var listView = FindViewById<ListView>(Resource.Id.listview);
            if (listView != null)
            {
                listView.Adapter = new ProfileListAdapter(this, _viewModel.GetProfiles());
            }
        }
    }
}
