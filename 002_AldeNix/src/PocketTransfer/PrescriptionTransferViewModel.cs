/*
 * Holds the transfer form's pharmacy choice and server access. The chosen pharmacy is filled
 * lazily from preferences, or from the first company pharmacy, and can be replaced by id. Submit
 * posts the transfer data as JSON to the URL from the URL helper. The logger is a public field, so
 * the activity logs through it.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RalsaNexBusiness;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Preferences;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.WebService;
using AldeNix.Core;

namespace AldeNix.PocketTransfer
{
	public class PrescriptionTransferViewModel : BaseViewModel
	{
		public readonly ILogger _logger;
		private readonly IUrlHelper _urlHelper;
		private readonly ICompanyRepository _companyRepo;
		private readonly IPreferences _preferences;
		private Pharmacy _selectedLocation = null;

		public PrescriptionTransferViewModel(ILogger logger,IUrlHelper urlHelper, ICompanyRepository companyRepository, IPreferences preferences)
		{
			_logger = logger;
			_urlHelper = urlHelper;
			_companyRepo = companyRepository;
			_preferences = preferences;
		}

		public Uri PrescriptionTransferUrl
		{
			get { return _urlHelper.GetPrescriptionTransfersUrl(); }
		}

		/// <summary>
		/// Returns the same URL as PrescriptionTransferUrl.
		/// </summary>
		public Uri PrescriptionTransfersUrl
		{
			get { return PrescriptionTransferUrl; }
		}

		public Pharmacy SelectedLocation
		{
			get
			{
				// Null counts as not chosen, so after SetPharmacyWithLocationId stores null, the
				// next read initializes the selection again.
				if (_selectedLocation == null)
					InitializeSelectedLocation ();
				return _selectedLocation;
			}
			set { _selectedLocation = value; }
		}

		public void InitializeSelectedLocation ()
		{
			var pharmLocId = _preferences.PreferredLocation;
			var pharm = _companyRepo.Company.pharmacies.FirstOrDefault(p => p.location_id.Equals(pharmLocId));
			// If the preferred id matches no pharmacy, the first one is used; First throws when
			// the list is empty.
			SelectedLocation = pharm ?? _companyRepo.Company.pharmacies.First();
		}

		public string SelectedLocationName
		{
			get { return SelectedLocation.display_name; }
		}

		public string SelectedLocationId
		{
			get { return SelectedLocation.location_id; }
		}

		public void SetPharmacyWithLocationId(string pharmLocId)
		{
			// No fallback happens here: an id that matches no pharmacy stores null.
			SelectedLocation = _companyRepo.Company.pharmacies.FirstOrDefault(p => p.location_id.Equals(pharmLocId));
		}

		public async Task<HttpResponseMessage> Submit(PrescriptionTransferData data)
		{
			// The client is disposed once the method completes, after the response arrives.
			using var client = new HttpClient();
			var serializedData = JsonConvert.SerializeObject(data);
			HttpContent content = new StringContent(serializedData, Encoding.UTF8, "application/json");		
			var url = PrescriptionTransferUrl.ToString();
			_logger.Debug("PRESCRIPTION_TRANSFER_URL", url);
			// Returned whatever its status; the activity reads the status code, and exceptions
			// pass up to its catch.
			return await client.PostAsync(url, content);
		}
	}
}
