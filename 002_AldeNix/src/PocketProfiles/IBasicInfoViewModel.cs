/*
 * Contract for the basic profile info screen, giving it the profile, pharmacy list, company
 * details, date of birth and input filters, plus a reset.
 */
using RalsaNexBusiness.Persistence;
using AldeNix.Core.Filters;
using System;
using System.Collections.Generic;

namespace AldeNix.PocketProfiles
{
    public interface IBasicInfoViewModel
    {
        /// <summary>
        /// Raised so the view can refresh after the view model changes its state.
        /// </summary>
        event Action UpdateUI;

        /// <summary>
        /// The pharmacy is chosen by its name, as a string, rather than by an id.
        /// </summary>
        void SetPharmacyWithName(string pharmName);

        DateTime DateOfBirth { get; set; }

        string DateOfBirthString { get; }

        ProfileViewModel ProfileVM { get; }

        List<Pharmacy> Pharmacies { get; }

        Company CompanyDetails { get; }
        
		bool ShowPharmacySelectionOption { get; }

        void ResetBasicInfo();

        INumbersOnly NumbersOnlyFilter { get; }

        ICharactersAndNumbersOnlyInputFilter CharactersAndNumbersOnlyInputFilter { get; }

        IPersonNameInputFilter PersonNameInputFilter { get; }
    }
}
