/*
 * Sends this device's description to the server with an HTTP PUT, blocks until the response
 * arrives, and logs the outcome. The body comes from the injected DeviceId, and the URL is built
 * from the company name and the stored UUID. Failures are caught and logged rather than rethrown,
 * so callers get no sign of success or failure.
 */
using System;
using RalsaNexBusiness;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.WebService;
using System.Net.Http;
using System.Text;
using System.Net;
using RalsaNexBusiness.Preferences;

namespace AldeNix.PocketDeviceIds
{
	public class DeviceIdUpdate
	{
		private readonly ILogger _logger;
		private readonly IPreferences _sharedPrefs;
		private readonly ICompanyRepository _companyRepo;
		private readonly IUrlHelper _urlHelper;
		private readonly DeviceId _deviceId;

		public DeviceIdUpdate (ILogger logger, IPreferences preferences, ICompanyRepository companyRepo, IUrlHelper urlHelper, DeviceId deviceId)
		{
			_logger = logger;
			_sharedPrefs = preferences;
			_companyRepo = companyRepo;
			_urlHelper = urlHelper;
			_deviceId = deviceId;
		}

		public void Send()
		{
			DeviceIdRequest ();
		}

		private void DeviceIdRequest()
		{
			var body = _deviceId.ToJson ();
			try
			{
				// Any status code is accepted here; a non-success response is only logged.
				HttpResponseMessage response = SendRequest(body);

				HttpStatusCode statusCode = response.StatusCode;
				_logger.Debug ("DeviceId", "Response:"+ statusCode.ToString() + " - " + response.Content.ReadAsStringAsync().Result);
			}
			catch(Exception e)
			{
				_logger.Debug ("DeviceId", "Could not submit: " + e.GetType() + " - " + e.Message);
			}
		}

		private HttpResponseMessage SendRequest(string body)
		{
			// Result blocks the calling thread until the PUT completes, which is bearable because
			// the caller runs on the IntentService worker thread.
			using (HttpClient client = new HttpClient ())
			{
				_logger.Debug ("DeviceIdCreate", body);
				var url = _urlHelper.GetDeviceIdUrl(_companyRepo.Company.name, _sharedPrefs.UUID);
				_logger.Debug ("DeviceId", url.ToString ());

				var content = new StringContent(body, Encoding.UTF8, "application/json");
				return client.PutAsync (url, content).Result;
			}
		}
	}
}
