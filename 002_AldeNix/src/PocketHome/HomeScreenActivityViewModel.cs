/*
 * Exposes home-screen data to the UI: the company's custom colors from the company repository and
 * the repeat-rewards map from app config. Both are read on every property access, so nothing is
 * cached here and changes in either source show up on the next read.
 */
using System.Collections.Generic;
using RalsaNexBusiness;
using RalsaNexBusiness.Domain;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Repositories;
using AldeNix.Core;

namespace AldeNix.PocketHome
{
	public class HomeScreenActivityViewModel : BaseViewModel
    {
        private readonly ICompanyRepository _companyRepository;
        private readonly IAppConfig _config;

		public HomeScreenActivityViewModel(ICompanyRepository companyRepository, IAppConfig config)
		{
		    _companyRepository = companyRepository;
		    _config = config;
		}

        public CustomColors CustomColors
        {
            get { return _companyRepository.Company.custom_colors; }
        }

		public IDictionary<string, string> RepeatRewards
		{
			get { return _config.RepeatRewards; }
		}
	}
}
