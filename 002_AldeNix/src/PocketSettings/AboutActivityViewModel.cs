/*
 * Supplies the about screen with the company's display name and a version line.
 */
using System;
using RalsaNexBusiness;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Repositories;
using AldeNix.Core;

namespace AldeNix.PocketSettings
{
    public class AboutActivityViewModel : BaseViewModel
    {
        private readonly IAppConfig _config;
        private readonly Company company;

        public AboutActivityViewModel(IAppConfig config, ICompanyRepository companyRepo)
        {
            _config = config;
            // The company is read once here, and ClientName then reads this saved reference.
            company = companyRepo.Company;
        }

        public string ClientName
        {
             get { return company.display_name; }
        }

        public string VersionInfo
        {
            get { return String.Format("Version ");}
        }
    }
}
