/*
 * Replaces the company held by the company repository and saves it at once. PerformUpdate returns
 * true whenever Save returns without throwing.
 */
using RalsaNexBusiness.Persistence;

namespace RalsaNexBusiness.Repositories {
	public class UpdateCompanyDetailsRepository
	{private readonly ICompanyRepository companyRepo;
	private readonly ILogger _logger;
		public UpdateCompanyDetailsRepository(ICompanyRepository companyRepo, ILogger logger)
		{
			this.companyRepo = companyRepo;
			this._logger = logger;
		}
		
		public bool PerformUpdate(Company companyDetails)
		{
			companyRepo.Company = companyDetails;
			companyRepo.Save();
			return true;
		}
	}
}
