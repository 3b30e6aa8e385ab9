/*
 * Runs the app's background sync steps and reports each outcome as one of the SyncResult strings.
 * Message sync succeeds only when the downloader returns true. Company sync asks the version
 * service about the stored company's name. It downloads and applies new details only when the
 * returned id is not -1 and the version is newer than the stored one. An id of -1 counts as a
 * failure, while an older or equal version means no sync is needed. Services and repositories are
 * resolved from the TinyIoC container on each call.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Widget;
using RalsaNexBusiness;
using RalsaNexBusiness.Preferences;
using RalsaNexBusiness.Repositories;
using Android.Content.PM;
using RalsaNexBusiness.WebService;
using RalsaNexBusiness.WebService.Services;
using Android.Telephony;
using AldeNix.PocketMessaging.BasicMessages;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.WebService.DTOs;

namespace AldeNix.PocketSync
{
	public class SyncAction
	{
		public const string SYNC_ALL = "com.elvetec.sync.SYNC_ALL";
		public const string SYNC_COMPANY = "com.elvetec.sync.SYNC_COMPANY";
		public const string SYNC_MESSAGES = "com.elvetec.sync.SYNC_MESSAGES";
		public const string SYNC_ALARM = "com.elvetec.sync.SYNC_ALARM";
	}

	public class SyncResult
	{
		public const string SYNC_SUCCESS = "com.elvetec.sync.SYNC_SUCCESS";
		public const string SYNC_FAILED = "com.elvetec.sync.SYNC_FAILED";
		public const string NO_SYNC_NEEDED = "com.elvetec.sync.NO_SYNC_NEEDED";
	}

	public class SyncExtras
	{
		public const string SHOW_TOAST = "com.elvetec.sync.SHOW_TOAST";
		public const string HIDE_PROGRESS = "com.elvetec.sync.HIDE_PROGRESS";
	}

	public class SyncTasks
	{
		public static string SyncMessages()
		{
			var downloader = TinyIoCContainer.Current.Resolve<MessageDownloader> ();
			// Any download result other than true reports SYNC_FAILED.
			return downloader.DownloadMessages () == true ? SyncResult.SYNC_SUCCESS : SyncResult.SYNC_FAILED;
		}

		public static string SyncCompany()
		{
			var version = GetVersionInfo ();

			// For example, id 5 with version 4 against a stored version 3 downloads the details.
			// The same id with version 3 returns NO_SYNC_NEEDED.
			if (CheckVersionAndProceedToPullDetail (version))
				return DownloadAndUpdateLocationDetails (version);
			else
				return version.id == -1 ? SyncResult.SYNC_FAILED : SyncResult.NO_SYNC_NEEDED;
		}

		private static CompanyVersionDTO GetVersionInfo()
		{
			var companyRepo = TinyIoCContainer.Current.Resolve<ICompanyRepository> ();
			var versionChecker = TinyIoCContainer.Current.Resolve<VersionCheckerService> ();
			var localCompany = companyRepo.Company;
			// The version check is keyed by the name of the company stored on the device.
			return versionChecker.GetVersionFor(localCompany.name);
		}

		private static bool CheckVersionAndProceedToPullDetail(CompanyVersionDTO versionInfo)
		{
			var companyRepo = TinyIoCContainer.Current.Resolve<ICompanyRepository> ();
			var localCompany = companyRepo.Company;
			return versionInfo.id != -1 &&
				versionInfo.version > localCompany.version;
		}

		private static string DownloadAndUpdateLocationDetails(CompanyVersionDTO versionInfo)
		{
			var repo = TinyIoCContainer.Current.Resolve<UpdateCompanyDetailsRepository> ();
			var service = TinyIoCContainer.Current.Resolve<UpdateCompanyDetailsService> ();
			var downloadedCompany = service.DownloadDetailsFor (versionInfo.id);
			// The && short-circuits, so a null download skips PerformUpdate and reports a failure.
			var updated = downloadedCompany != null && repo.PerformUpdate (downloadedCompany);
			return updated ? SyncResult.SYNC_SUCCESS : SyncResult.SYNC_FAILED;
		}
	}
}
