/*
 * Works on store hours held in each pharmacy's store_hours list, through a PharmacyRepository
 * built over the given company repository. Adding hours only changes those lists in memory, and
 * Save hands persistence to PharmacyRepository.Save.
 */
using System.Collections.Generic;
using RalsaNexBusiness.Persistence;

namespace RalsaNexBusiness.Repositories {
	public class StoreHoursRepository
	{
		readonly PharmacyRepository pharmacyRepo;
		private readonly ILogger _logger;
		public StoreHoursRepository(ICompanyRepository companyRepo, ILogger logger)
		{
			this.pharmacyRepo = new PharmacyRepository(companyRepo, logger);
			this._logger = logger;
		}
		
		public ILogger Logger
		{
			get {
				return _logger;
			}
		}
		
		public int Count()
		{
			var pharmacies = pharmacyRepo.GetAllPharmacies();
			var count = 0;
			foreach(var p in pharmacies)
			{
				// Sums the list sizes across all pharmacies; two pharmacies with 7 and 5 entries
				// give 12.
				count += p.store_hours.Count;
			}
			return count;
		}
		
		public void AddStoreHoursTo(List<StoreHours> hoursOfOperation, string locationId)
		{
			var pharmacy = pharmacyRepo.GetPharmacyFor(locationId);
			pharmacy.store_hours.AddRange(hoursOfOperation);
		}
		
		public List<StoreHours> GetStoreHoursFor(string locationId)
		{
			// Returns the pharmacy's own list, so edits to it change the stored data.
			return pharmacyRepo.GetPharmacyFor(locationId).store_hours;
		}
		
		public void Save()
		{
			pharmacyRepo.Save();
		}
	}
}
