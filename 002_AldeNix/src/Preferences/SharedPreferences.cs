/*
 * Stores app settings in a private Android shared-preferences file named by
 * SHARED_PREFERENCES_FILE_NAME, through one editor created in the constructor and reused by every
 * setter. Most setters write with Commit, which saves synchronously, while UUID uses Apply.
 * Location settings also consult the company repository: the number of selectable pharmacies
 * decides whether the preferred location comes from storage or from the company data.
 */
using System;
using System.Linq;
using Android.Content;
using Java.IO;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Preferences;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.Extensions;

namespace AldeNix.Preferences {
    public class SharedPreferences : IPreferences {
        private const string SHARED_PREFERENCES_FILE_NAME = "preferences";

        ISharedPreferences sharedPrefs;
        ISharedPreferencesEditor sharedPrefsEditor;
        CompanyRepository repo;

        public SharedPreferences(Context context, CompanyRepository repo) {
            sharedPrefs = context.GetSharedPreferences(SHARED_PREFERENCES_FILE_NAME, FileCreationMode.Private);
            // All setters share this one editor; each write is committed or applied at once, so no
            // edit waits on another setter.
            sharedPrefsEditor = sharedPrefs.Edit();
            this.repo = repo;
        }

        public string getServiceUrl() {
            // Falls back to a fixed default URL when none has been saved.
            return sharedPrefs.GetString("serviceurl", "http://192.168.101.111");
        }

        public void setServiceUrl(string url) {
            sharedPrefsEditor.PutString("serviceurl", url);
            sharedPrefsEditor.Commit();
        }

        public string getDefaultDeliveryOption() {
            return sharedPrefs.GetString("deliveryOption", string.Empty);
        }

        public void setDefaultDeliveryOption(string deliveryOption) {
            sharedPrefsEditor.PutString("deliveryOption", deliveryOption);
            sharedPrefsEditor.Commit();
        }

        public bool IsMultiLocation {
            // Counts pharmacies whose location_id does not start with "display_only"; any count
            // other than exactly one, zero included, means multi-location. For example, three
            // pharmacies with one marked display_only leave two, so this returns true.
            get { return repo.Company.pharmacies.Where(x => !x.location_id.StartsWith("display_only")).Count() != 1; }
        }

        public string PreferredLocation {
            get {
                // A single-location company ignores the stored value and uses the first pharmacy
                // in the list; the setter still stores whatever it is given.
                return IsMultiLocation ? sharedPrefs.GetString("preferred_locations", string.Empty) : repo.Company.pharmacies[0].location_id;
            }
            set { sharedPrefsEditor.PutString("preferred_locations", value).Commit(); }
        }

        public bool TermsAccepted {
            get { return sharedPrefs.GetBoolean("terms_accepted", false); }
            set { sharedPrefsEditor.PutBoolean("terms_accepted", value).Commit(); }
        }

        public string LastMessageSync {
            get {
                var lastSync = sharedPrefs.GetString("last_message_sync", null);
                if (lastSync == null) {
                    // On the first read, the current UTC time is stored in round-trip "o" format,
                    // so later reads return that same moment.
                    lastSync = DateTime.UtcNow.ToString("o");
                    LastMessageSync = lastSync;
                }
                return lastSync;
            }
            set { sharedPrefsEditor.PutString("last_message_sync", value).Commit(); }
        }

        public string MessageJson {
            get { return sharedPrefs.GetString("message_json", "{}"); }
            set { sharedPrefsEditor.PutString("message_json", value).Commit();}
        }

        public string UUID { 
            get {
                if(sharedPrefs.GetString("uuid", string.Empty).IsNullOrEmpty())
                {
                    // On the first read, generates a 32-digit hex id without hyphens ("N" format).
                    UUID = Guid.NewGuid().ToString("N");
                }

                // Apply updates the in-memory preferences at once and writes to disk in the
                // background, so this second read already sees the new id.
                return sharedPrefs.GetString("uuid", string.Empty);
            }
            set { sharedPrefsEditor.PutString("uuid", value).Apply(); }
        }
        
        public bool getAcceptsHealthLogSharingTermsAndConditions() {
            return sharedPrefs.GetBoolean("healthLogSharingTermsAndConditions", false);
        }
        
        public void setAcceptsHealthLogSharingTermsAndConditions(bool accepts) {
            sharedPrefsEditor.PutBoolean("healthLogSharingTermsAndConditions", accepts);
            sharedPrefsEditor.Commit();
        }
    }
}
