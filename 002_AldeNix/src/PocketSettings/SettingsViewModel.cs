/*
 * Backs the settings menu. Six option labels are added in a fixed order, each paired with an
 * action that raises the matching event, and OptionClicked runs the action at the clicked
 * position. It also exposes the company name, feedback mail details, the terms URL and the full
 * pharmacy list. Callers can use that list to skip a choice when there is only one pharmacy.
 */
using System;
using System.Collections.Generic;
using RalsaNexBusiness;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Repositories;
using AldeNix.Core;

namespace AldeNix.PocketSettings
{
    public class SettingsViewModel : BaseViewModel
    {
        private readonly IAppConfig _config;
        private readonly ILogger _logger;

        public event Action ToggleNotifications;
        public event Action ShowAboutScreen;
        public event Action ShowTermsScreen;
        public event Action ShowPrivacyScreen;
        public event Action ShowPharmacyInfoScreen;
        public event Action ShowFeedbackScreen;
        /// <summary>
        /// Keys are positions in Options, assigned by AddOption.
        /// </summary>
        private readonly Dictionary<int, Action> _actionMap;
        private List<Pharmacy> _pharmacies;
        private ICompanyRepository _companyRepository;

        public SettingsViewModel(IAppConfig config, ILogger logger, PharmacyRepository pharmacyRepository, ICompanyRepository companyRepository)
        {
            _config = config;
            _logger = logger;
            _companyRepository = companyRepository;
            Options = new List<string>(4);
            _actionMap = new Dictionary<int, Action>();
            AddOption("ToggleNotifications", () => ToggleNotifications.RaiseIfNotNull());
            AddOption("About", () => ShowAboutScreen.RaiseIfNotNull());
            AddOption("Terms of Use", () => ShowTermsScreen.RaiseIfNotNull());
            AddOption("Privacy", () => ShowPrivacyScreen.RaiseIfNotNull());
            AddOption("Pharmacy Information", () => ShowPharmacyInfoScreen.RaiseIfNotNull());
            AddOption("Feedback", () => ShowFeedbackScreen.RaiseIfNotNull());
            // Unlike the list in QuickRefillViewModel, this holds every pharmacy from the
            // repository, with no placeholder and no filtering.
            _pharmacies = pharmacyRepository.GetAllPharmacies();
        }

        public List<string> Options { get; private set; }

        public string CompanyName
        {
            // Uses the company's name, while the feedback subject uses display_name.
            get { return _companyRepository.Company.name; }
        }
 
        public string[] FeedbackEmailTo
        {
            get { return _config.FeedbackEmailRecipients; }
        }

        public string FeedbackEmailSubject
        { 
            get { return String.Format("{0} Pocket Rx Feedback", _companyRepository.Company.display_name); }
        }

        public bool HasOnlyOnePharmacy
        {
            get { return _pharmacies.Count == 1; }
        }

        public Pharmacy DefaultPharmacy
        {
            // Throws when the list is empty. When HasOnlyOnePharmacy is true, this is the sole
            // pharmacy.
            get { return _pharmacies[0]; }
        }

        public void OptionClicked(int optionIndex)
        {
            // Unknown indexes such as 6 or -1 are ignored. Index 3 raises ShowPrivacyScreen.
            if (!_actionMap.ContainsKey(optionIndex))
                return;

            _actionMap[optionIndex]();
        }

        private void AddOption(string optionName, Action action)
        {
            Options.Add(optionName);
            // The key is the index the label has just taken, so labels and actions stay aligned as
            // long as options are added only through this method.
            _actionMap.Add(Options.Count - 1, action);
        }

        public string TermsUrl
        {
            get { return _config.TermsUrl;}
        }
    }
}
