/*
 * Backs a basic-info profile form by reading and writing fields on a shared ProfileViewModel's
 * Profile. The pharmacy setters search the company repository's pharmacies, while the selection
 * list and the selector visibility come from a separately injected list. The date-of-birth setter
 * and ResetBasicInfo raise UpdateUI so the view can redraw. An unset birth date is read as today's
 * date, and DateOfBirthString turns that into a placeholder label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Widget;
using Mixpanel.Android.Mpmetrics;
using RalsaNexBusiness;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Exceptions;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.WebService;
using AldeNix.Core.Filters;

namespace AldeNix.PocketProfiles
{
    public class BasicInfoViewModel : IBasicInfoViewModel
    {
        private readonly ProfileViewModel _profileVm;
        private readonly ICompanyRepository companyRepo;
        private readonly List<Pharmacy> _pharmacies;

        public BasicInfoViewModel(ProfileViewModel profileVm, ICompanyRepository companyRepo, List<Pharmacy> pharmacies,
                                  INumbersOnly numbersOnlyFilter, ICharactersAndNumbersOnlyInputFilter charactersAndNumbersOnlyInputFilter, IPersonNameInputFilter personNameInputFilter)
        {
            this.companyRepo = companyRepo;
            NumbersOnlyFilter = numbersOnlyFilter;
            CharactersAndNumbersOnlyInputFilter = charactersAndNumbersOnlyInputFilter;
            PersonNameInputFilter = personNameInputFilter;
            _profileVm = profileVm;
            _pharmacies = pharmacies;
        }

        public INumbersOnly NumbersOnlyFilter { get; private set; }

        public ICharactersAndNumbersOnlyInputFilter CharactersAndNumbersOnlyInputFilter { get; private set; }

        public IPersonNameInputFilter PersonNameInputFilter { get; private set; }

        public event System.Action UpdateUI;

        public void SetPharmacyWithName(string pharmName)
        {
            // The match on display_name is exact and case-sensitive. When no pharmacy matches,
            // null is assigned to the profile's Pharmacy.
            var pharmacy = companyRepo.Company.pharmacies.FirstOrDefault(p => p.display_name.Equals(pharmName));
            _profileVm.Pharmacy = pharmacy;
        }  

        public void SetPharmacyWithLocationId(string pharmLocId)
        {
            var pharmacy = companyRepo.Company.pharmacies.FirstOrDefault(p => p.location_id.Equals(pharmLocId));
            // An unknown location id falls back to the company's first pharmacy. LINQ First throws
            // InvalidOperationException if the company has no pharmacies.
            _profileVm.Pharmacy = pharmacy ?? companyRepo.Company.pharmacies.First(); // set to first pharm if notfound
        }

        public DateTime DateOfBirth
        {
            // When no birth date is stored, this returns the current date and time, which
            // DateOfBirthString treats as unset.
            get { return _profileVm.Profile.dateOfBirth.HasValue ? _profileVm.Profile.dateOfBirth.Value : DateTime.Now; }
            set
            {   {
                    _profileVm.Profile.dateOfBirth = value;
                    UpdateUI.RaiseIfNotNull();
                }
            }
        }

        public string DateOfBirthString
        {
            // Example: with dateOfBirth null, DateOfBirth is today, so the dates match and "Date
            // of Birth" is returned. A stored date equal to today also shows this label.
            get { return DateOfBirth.Date.Equals(DateTime.Now.Date) ? "Date of Birth" : DateOfBirth.ToShortDateString(); }
        }

        public ProfileViewModel ProfileVM
        {
            get { return _profileVm; }
        }

        public List<Pharmacy> Pharmacies
        {
            get { return _pharmacies; }
        }

        public Company CompanyDetails
        {
            get { return companyRepo.Company; }
        }

        public bool ShowPharmacySelectionOption
        {
            // The selector is shown only for three or more entries in the injected list. For
            // example, two pharmacies give false.
            get { return Pharmacies.Count > 2; }
        }

        public void ResetBasicInfo()
        {
            // The chained assignment sets all six text fields to string.Empty.
            _profileVm.Profile.phoneNumber =
            _profileVm.Profile.email =
            _profileVm.Profile.patient_auth_code =
            _profileVm.Profile.firstName =
            _profileVm.Profile.lastName =
            _profileVm.Profile.rxNumber = string.Empty;

            _profileVm.Pharmacy = Pharmacy.NotSetPharmacy;
            // Clearing the date makes DateOfBirth fall back to today, so DateOfBirthString shows
            // the placeholder again.
            _profileVm.Profile.dateOfBirth = null;
            UpdateUI.RaiseIfNotNull();
        }

    }
}
