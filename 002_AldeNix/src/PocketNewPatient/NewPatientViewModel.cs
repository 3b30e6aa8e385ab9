/*
 * Holds the new-patient form's state and server access: the date of birth, the chosen pharmacy
 * from the company repository, and Submit, which posts the form as JSON to the URL from the URL
 * helper. The chosen pharmacy is filled lazily from preferences the first time it is read.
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

namespace AldeNix.PocketNewPatient
{
	public class NewPatientViewModel : BaseViewModel
	{
		private readonly IPreferences _preferences;
		private readonly IUrlHelper _urlHelper;
		private readonly ICompanyRepository _companyRepo;
		private Pharmacy _selectedLocation = null;

		public NewPatientViewModel(IPreferences preferences, ILogger logger, IUrlHelper urlHelper,
				ICompanyRepository companyRepository)
		{
			Logger = logger;
			_preferences = preferences;
			_urlHelper = urlHelper;
			_companyRepo = companyRepository;
		}
		public ILogger Logger { get; private set; }

		public Uri NewPatientUrl
		{
			get { return _urlHelper.GetNewPatientsUrl(); }
		}

		public DateTime? DateOfBirth { get; set; }
		public bool DateOfBirthSelected { get; set; }

		public Pharmacy SelectedLocation
		{
			get
			{
				// Null means nothing has been chosen yet, so storing null makes the next read
				// initialize the selection again.
				if (_selectedLocation == null)
					InitializeSelectedLocation ();
				return _selectedLocation;
			}
			set { _selectedLocation = value; }
		}

		public string SelectedLocationName
		{
			get { return SelectedLocation.display_name; }
		}

		public string SelectedLocationId
		{
			get { return SelectedLocation.location_id; }
		}

		public async Task<HttpResponseMessage> Submit(NewPatientData data)
		{
			// The client is disposed when the method completes, after the awaited response
			// arrives.
			using var client = new HttpClient();

			var serializedData = JsonConvert.SerializeObject(data);
			HttpContent content = new StringContent(serializedData, Encoding.UTF8, "application/json");
			var url = NewPatientUrl.ToString();
			Logger.Debug("PATIENT_URL", url);
			// The response is returned whatever its status. The caller judges success from the
			// status code, and network exceptions pass up to it.
			return await client.PostAsync(url, content);
		}

		public Pharmacy GetPharmacyFromLocationId (string pharmLocId)
		{
			// Returns null when no pharmacy has that id.
			return _companyRepo.Company.pharmacies.FirstOrDefault(p => p.location_id.Equals(pharmLocId));
		}

		public void InitializeSelectedLocation ()
		{
			var pharm = GetPharmacyFromLocationId(_preferences.PreferredLocation);
			// Falls back to the first company pharmacy when the preferred id matches none; First
			// throws if the company has no pharmacies.
			SelectedLocation = pharm ?? _companyRepo.Company.pharmacies.First();
		}
	}
}
