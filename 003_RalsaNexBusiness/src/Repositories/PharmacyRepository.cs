/*
 * Gives lookups over the pharmacies of the Company held by an ICompanyRepository. Every call goes
 * through companyRepo.Company, so the first call triggers that repository's load. Failed lookups
 * return the shared Pharmacy.NotSetPharmacy rather than null. Save delegates to the company
 * repository, which writes the whole company at once.
 */
using System.Linq;
using System.Collections.Generic;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Persistence;

namespace RalsaNexBusiness.Repositories
{
    public class PharmacyRepository
    {
        private readonly ICompanyRepository companyRepo;
        private readonly ILogger _logger;

        public PharmacyRepository(ICompanyRepository companyRepo, ILogger logger)
        {
            this.companyRepo = companyRepo;
            _logger = logger;
        }

        public int CompanyVersion
        {
            get
            {
                return companyRepo.Company.version;
            }
        }

        /// <summary>
        /// This returns the company's own list, so changes to it are kept and written on the next
        /// Save.
        /// </summary>
        public List<Pharmacy> GetAllPharmacies()
        {
            return companyRepo.Company.pharmacies;
        }

        /// <summary>
        /// If several pharmacies share an id, the first one in list order wins.
        /// </summary>
        public Pharmacy GetPharmacyFor(string locationId)
        {
            var result = companyRepo.Company.pharmacies
                        .Where(x => x.location_id == locationId)
                        .FirstOrDefault();
            return result ?? Pharmacy.NotSetPharmacy;
        }

        public Pharmacy GetPharmacyWithName(string name)
        {
            // The match is exact and uses the unescaped display name, so "O'Brien" finds a name
            // stored as "O''Brien".
            var result = companyRepo.Company.pharmacies
                        .Where(x => x.display_name == name)
                        .FirstOrDefault();
            return result ?? Pharmacy.NotSetPharmacy;
        }

        public int Count()
        {
            return companyRepo.Company.pharmacies.Count;
        }

        public void Save()
        {
            companyRepo.Save();
        }
    }
}
