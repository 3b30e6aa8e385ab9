/*
 * Holds the personal details entered in a wizard step and converts them to and from a Profile. The
 * user name and profile id can't be edited here: they are copied in from a stored profile and
 * carried back out when a partial profile is built. The id is -1 when no profile was loaded.
 */
using System;
using RalsaNexBusiness.Domain;
using AldeNix.Core.Wizard;

namespace AldeNix.PocketTelnevia
{
    public class TelneviaDemographicsViewModel : IWizardViewModel
    {
        private string _userName;
        private int _profileId = -1;

        public TelneviaDemographicsViewModel()
        {
        }

        public String FirstName { get; set; }
        public String LastName { get; set; }
        public String PhoneNumber { get; set; }
        public String Email { get; set; }
        public DateTime DateOfBirth { get; set; }

        public Profile BuildPartialProfile()
        {
            return new Profile
            {
                firstName = FirstName,
                lastName = LastName,
                phoneNumber = PhoneNumber,
                dateOfBirth = DateOfBirth,
                email = Email,
                userName = _userName,
                profileId = _profileId
            };
        }

        public void SetFromProfile(Profile profile)
        {
            FirstName = profile.firstName;
            LastName = profile.lastName;
            PhoneNumber = profile.phoneNumber;
            Email = profile.email;
            // A missing date of birth leaves the current value, which is the DateTime default if
            // nothing has set it.
            if (profile.dateOfBirth != null)
                DateOfBirth = profile.dateOfBirth.Value;
            _userName = profile.userName;
            _profileId = profile.profileId;
        }
    }
}
