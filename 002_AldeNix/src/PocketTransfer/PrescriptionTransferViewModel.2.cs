using System;
using RalsaNexBusiness;
using System.Threading.Tasks;
using System.Net.Http;
using RalsaNexBusiness.WebService;
using RalsaNexBusiness.Preferences;
using System.Linq;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Repositories;
using AldeNix.Core;

namespace AldeNix.PocketTransfer
{
	public class PrescriptionTransferViewModel : BaseViewModel
	{
		private IPreferences _preferences;
		public readonly ILogger _logger;
		private readonly IUrlHelper _urlHelper;
		private ICompanyRepository _companyRepo;
		private Pharmacy _selectedLocation;

		public PrescriptionTransferViewModel (IPreferences preferences, ILogger logger, IUrlHelper urlHelper, ICompanyRepository companyRepository)
		{
			_logger = logger;
			_preferences = preferences;
			_urlHelper = urlHelper;
			_companyRepo = companyRepository;
		}

		public Uri PrescriptionTransfersUrl {
			get {
				return _urlHelper.GetPrescriptionTransfersUrl ();
			}
		}

		public Pharmacy SelectedLocation {
			get {
				if (_selectedLocation == null) {
					InitializeSelectedLocation ();
				}
				return _selectedLocation;
			}
			set {
				_selectedLocation = value;
			}
		}

		public string SelectedLocationName { 
			get {
				return SelectedLocation.display_name;
			}
		}

		public string SelectedLocationId {
			get {
				return SelectedLocation.location_id;
			}
		}

		public async Task<HttpResponseMessage> Submit(PrescriptionTransferData data)
		{
			HttpClient client = new HttpClient ();
			var serializedData = data.Serialize ();

			return await client.PostAsync (_urlHelper.GetPrescriptionTransfersUrl (), new StringContent (serializedData));
		}

		public void SetPharmacyWithLocationId(string pharmLocId)
		{
			var pharmacy = _companyRepo.Company.pharmacies.Find(p => p.location_id.Equals (pharmLocId));
			SelectedLocation = pharmacy;
		}

		public void InitializeSelectedLocation()
		{
			var pharmacy = _companyRepo.Company.pharmacies.FirstOrDefault (p => p.location_id.Equals (_preferences.PreferredLocation));
			SelectedLocation = pharmacy ?? _companyRepo.Company.pharmacies.First ();
		}
	}
}
