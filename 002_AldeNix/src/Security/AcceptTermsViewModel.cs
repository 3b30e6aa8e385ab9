/*
 * Exposes the terms URL from the app config and keeps the acceptance flag in IPreferences.
 * AcceptTerms and RejectTerms store the flag before raising their event, so handlers see the
 * updated value.
 */
using System;
using RalsaNexBusiness;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Preferences;
using AldeNix.Core;

namespace AldeNix.Security
{
	public class AcceptTermsViewModel : BaseViewModel
	{
		private IAppConfig config;
		private readonly IPreferences preferences;

		public AcceptTermsViewModel(IAppConfig config, IPreferences preferences)
		{
			this.config = config;
			this.preferences = preferences;
		}

		public event Action TermsAccepted, TermsRejected;

		/// <summary>
		/// Has no backing field; reads and writes go straight to preferences. Only this class can
		/// set it.
		/// </summary>
		public Boolean IsPolicyAccepted
		{
			get { return preferences.TermsAccepted; }
			private set { preferences.TermsAccepted = value; }
		}

		public String TermsUrl
		{
			get { return config.TermsUrl; }
		}

		public void AcceptTerms()
		{
			IsPolicyAccepted = true;
			TermsAccepted.RaiseIfNotNull();
		}

		public void RejectTerms()
		{	
			IsPolicyAccepted = false;
			TermsRejected.RaiseIfNotNull();
		}
	}
}
