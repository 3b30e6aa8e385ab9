/*
 * The part of ProfileSelectionActivity that runs the edit and delete icons of each row through a
 * ManageProfilesViewModel: the PIN prompt, the editor, the removal and its messages, as
 * ManageProfilesActivity does with its own view model; and the re-reading of both lists when the screen is back
 * in front (the manage screen, opened from the screen's manageProfiles button, may have changed them).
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

        /// <summary>
        /// Back from the manage screen (or any other), the rows and the manager's profiles are read again, so
        /// profiles added, changed or removed there are the ones listed and acted on here.
        /// </summary>
        protected override void OnRestart()
        {
            base.OnRestart();
            managerViewModel.NewProfileWasAdded();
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
