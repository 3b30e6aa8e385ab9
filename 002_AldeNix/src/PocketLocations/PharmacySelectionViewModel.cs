/*
 * Lists pharmacies for picking one, filters them by search text and a location-id prefix, and
 * turns a tapped row into an event carrying its location_id. PharmacyClicked indexes the list that
 * GetFilteredPharmacies last built, so row positions must come from that list. ReturnOnSelection
 * decides both which prefix is hidden and which event a click raises.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using RalsaNexBusiness;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Persistence;
using Android.Text;
using AldeNix.Core;
using AldeNix.Core.Bundlers;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.WebService.Services;

namespace AldeNix.PocketLocations
{
	public class PharmacySelectionViewModel : BaseViewModel
	{
		readonly ILogger _logger;
		private List<Pharmacy> _pharmacies;
		private List<Pharmacy>  _filteredPharmacies;
		private PharmacyRepository _pharmacyRepository;
		private StoreHoursRepository _storeHoursRepo;
		private ICompanyRepository _companyRepository;
		public bool ReturnOnSelection { get; private set; }

		public PharmacySelectionViewModel(ILogger logger, PharmacyRepository pharmacyRepository, ReturnSelectionBundler bundler, VersionCheckerService versionCheckerService, ICompanyRepository companyRepository, UpdateCompanyDetailsService updateCompanyDetailsService,
			UpdateCompanyDetailsRepository updateCompanyRepo, StoreHoursRepository storeHoursRepo)
		{
			_logger = logger;
			// Only the exact bundled string "1" turns on return mode; any other value opens
			// details instead.
			ReturnOnSelection = bundler.UnBundle() == "1";
			_pharmacyRepository = pharmacyRepository;
			loadPharmacies();
			_companyRepository = companyRepository;
			_storeHoursRepo = storeHoursRepo;
		}
		public event Action<string> ShowPharmacyDetails;
		public event Action<string> ReturnWithLocationId;

		public bool NeedFilter
		{
			get{
				// Counts the unfiltered list, so filtering never changes this answer.
				return _pharmacies.Count > 1;
			}
		}

		private void loadPharmacies()
		{
			// Both fields start as the same list, so a click before any filtering indexes the full
			// list, including prefixed ids.
			_pharmacies = _filteredPharmacies = _pharmacyRepository.GetAllPharmacies();
		}

		public string GetTodaysHoursFor(string locationId)
		{
			var hoursList = _storeHoursRepo.GetStoreHoursFor (locationId);
			// Takes the first entry whose day_of_week equals today's DayOfWeek number (Sunday is
			// 0) and returns its open_between, or null when none matches.
			return hoursList.Where (x => x.day_of_week.Equals((int)DateTime.Now.DayOfWeek % 7)).Select (x => x.open_between).FirstOrDefault ();
		}

		public List<Pharmacy > GetFilteredPharmacies(string text)
		{
			_filteredPharmacies = FilterPharmaciesForText (_pharmacies, text);
			_filteredPharmacies = FilterPharmaciesForNoDisplay (_filteredPharmacies);
			return _filteredPharmacies.ToList(); ;
		}

		List<Pharmacy> FilterPharmaciesForText(List<Pharmacy> pharmacies, string text)
		{
			// Whitespace-only text keeps every pharmacy; otherwise the lowered text is looked up
			// in each pharmacy's SearchTags.
			if (text.Trim () .Length > 0) {
				return pharmacies.Where (p => p.SearchTags.Contains (text.ToLower ())).ToList ();
			}
			return pharmacies;
		}

		List<Pharmacy> FilterPharmaciesForNoDisplay(List<Pharmacy> pharmacies)
		{
			// In return mode ids starting with display_only are hidden, otherwise ids starting
			// with no_display; for example no_display_5 is listed only in return mode.
			string excludedPrefix = ReturnOnSelection ? "display_only" : "no_display";
			return (pharmacies.Where (p => !p.location_id.StartsWith(excludedPrefix)).ToList ());
		}

		public void PharmacyClicked(int position) 
		{
			// -1 means no row was hit, so nothing is raised.
			if (position == -1)
				return;
			if (ReturnOnSelection)
				ReturnWithLocationId.RaiseIfNotNull(_filteredPharmacies[position].location_id);
			else
				ShowPharmacyDetails.RaiseIfNotNull(_filteredPharmacies[position].location_id);
		}
	}
}
