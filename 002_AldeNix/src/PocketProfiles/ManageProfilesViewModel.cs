/*
 * Keeps one ProfileViewModel per stored profile, paired with its pharmacy, and gates editing and
 * deletion behind exactly one checked profile and a validation popup. SetupForEditing or
 * SetUpForRemoval first runs CanProceed, then raises ShowValidationPopup with the profile's
 * userName, pin and an InvokedAction code. The view answers through ProceedPostValidation, which
 * opens the editor or deletes the profile and renumbers the rows. Selection lives on the view
 * models and is set by row index through ProfileWasSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RalsaNexBusiness;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.Extensions;
using AldeNix.Core;
using AldeNix.Core.Filters;

namespace AldeNix.PocketProfiles
{
	public class ManageProfilesViewModel : BaseViewModel
	{
		readonly IAppConfig _appConfig;
		readonly ILogger _logger;
		readonly ProfileRepository _profileRepository;
		readonly List<Pharmacy> _pharmacies;

		public ManageProfilesViewModel(IAppConfig appConfig, ILogger logger, INumbersOnly numbersOnlyFilter, ProfileRepository profileRepository, PharmacyRepository pharmacyRepository)
		{
			NumbersOnlyFilter = numbersOnlyFilter;
			_appConfig = appConfig;
			_logger = logger;
			_profileRepository = profileRepository;
			_pharmacies = pharmacyRepository.GetAllPharmacies();

			SetupProfileVMs();
		}

		private List<ProfileViewModel> _profileViewModels;
		public INumbersOnly NumbersOnlyFilter { get; private set; }

		public List<ProfileViewModel> ProfileViewModels {
			get {
				return this._profileViewModels;
			}
		}

		int SetupProfileVMs()
		{
			int i = 0;

			var profiles = _profileRepository.GetAllProfiles();

			// Clearing the old list also empties it for any caller still holding it from
			// ProfileViewModels.
			if (_profileViewModels != null) {
				_profileViewModels.Clear();
			}

			_profileViewModels = new List<ProfileViewModel> (profiles.Count);

			foreach(var profile in profiles)
			{
				// A profile whose location_id matches no pharmacy falls back to the first
				// pharmacy, or null when there are none.
				var pharmacy = _pharmacies.FirstOrDefault(ph => ph.location_id.Equals(profile.location_id)) ?? _pharmacies.FirstOrDefault();
				// Index is the row position, which ProfileWasSelected relies on; every rebuilt row
				// starts unselected.
				var profileViewModel = new ProfileViewModel(profile, pharmacy) { Index = i++,
					Selected = false
				};

				_profileViewModels.Add(profileViewModel);
			}

			return i;
		}

		public enum InvokedAction
		{
			EditProfile = 0,
			DeleteProfile = 1
		}

		public int MaxPinLength
		{
			get {
				return _appConfig.PIN_MAX_LENGTH;
			}
		}

		public event Action ShowNoProfileSelectedMessage;
		public event Action ShowNoProfilePresentMessage;
		public event Action ShowMoreThanOneSelectedMessage;
		public event Action ShowCouldNotDeleteProfileMessage;
		public event Action<string, string, int> ShowValidationPopup; //string userName to be modified / resetting pin for, int code to indicate whether userName is being modified /removed
		public event Action<string> ShowProfileEditor;
		public event Action UpdateUI;

		public void ProceedPostValidation(string userName, int actionCode)
		{
			// Only code 0 edits; any other code takes the delete path.
			if (actionCode == (int)InvokedAction.EditProfile)
			{
				var profileViewModel = _profileViewModels.FirstOrDefault(p => p.Profile.userName.Equals(userName));
				if (profileViewModel != null)
				{
					ShowProfileEditor.RaiseIfNotNull(profileViewModel.Profile.userName);
				}
			}
			else
			{
				var profileViewModel = _profileViewModels.FirstOrDefault(p => p.Profile.userName.Equals(userName));
					if(profileViewModel == null){
						return;
					}
				var result = _profileRepository.DeleteProfile (profileViewModel.Profile);
				// After a successful delete the remaining rows are renumbered from 0 so Index
				// again matches list position; deleting row 1 of three turns row 2 into row 1.
				if (result.Result) {
					_profileViewModels.Remove (profileViewModel);
					var i = 0;
					_profileViewModels.ForEach (r => r.Index = i++);
					UpdateUI.RaiseIfNotNull ();
				} else
					ShowCouldNotDeleteProfileMessage.RaiseIfNotNull ();
			}
		}

		public void SetupForEditing()
		{
			if (!CanProceed())
			{
				return;
			}
			var selectedProfileVM = _profileViewModels.FirstOrDefault(p => p.Selected == true);
			if(selectedProfileVM != null){
				ShowValidationPopup.RaiseIfNotNull(selectedProfileVM.Profile.userName, selectedProfileVM.Profile.pin, (int)InvokedAction.EditProfile);
			}
		}

		public void SetUpForRemoval()
		{
			if (!CanProceed())
			{
				return;
			}
			var selectedProfileVM = _profileViewModels.FirstOrDefault(p => p.Selected == true);
			if(selectedProfileVM != null){
				ShowValidationPopup.RaiseIfNotNull(selectedProfileVM.Profile.userName, selectedProfileVM.Profile.pin, (int)InvokedAction.DeleteProfile);
			}
		}

		bool CanProceed()
		{
			// Checks run in order: no profiles, none selected, then more than one selected; only
			// the first failing check shows its message.
			if (_profileViewModels.Count == 0)
			{
				ShowNoProfilePresentMessage.RaiseIfNotNull();
				return false;
			}

			var anySelected = _profileViewModels.Any(t => t.Selected == true);
			if (!anySelected)
			{
				ShowNoProfileSelectedMessage.RaiseIfNotNull();
				return false;
			}

			var selectedProfileCount = _profileViewModels.Count(p => p.Selected == true);
			if (selectedProfileCount > 1)
			{
				ShowMoreThanOneSelectedMessage.RaiseIfNotNull();
				return false;
			}
			return true;
		}

		public void ProfileWasSelected(int index, bool selected)
		{
			// index is a list position, so it must come from the rows as last shown after
			// UpdateUI.
			_profileViewModels[index].Selected = selected;
		}

		public void NewProfileWasAdded()
		{
			// Reloads every profile from the repository, so selections made so far are reset.
			SetupProfileVMs();
			UpdateUI.RaiseIfNotNull();
		}
	}
}
