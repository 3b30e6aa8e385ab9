/*
 * Stores a profile's user name in an intent under "userName" and rebuilds a Profile holding only
 * that name; a null profile is stored as an empty string.
 */
using System;
using Android.Content;
using RalsaNexBusiness.Domain;
using AldeNix.Core.Bundlers;

namespace AldeNix.PocketProfiles
{
	public class ProfileBundler : IBundler<Profile>
	{
		private readonly Intent _intent;

		public ProfileBundler(Intent intent)
		{
			_intent = intent;
		}

		public void Bundle(Profile options)
		{
			_intent.PutExtra("userName", options == null ? String.Empty : options.userName);
		}

		public Profile UnBundle()
		{
			return new Profile
			{
				userName = _intent.GetStringExtra("userName")
			};
		}
	}
}
