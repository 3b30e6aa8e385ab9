/*
 * Reads and writes Profile rows in the SQLite Profiles table. Most queries bind values with ?
 * placeholders, and null strings become empty strings before they are stored. Every profile
 * returned gets ConfirmPin copied from pin, so a loaded profile looks as if its PIN was already
 * confirmed. SaveProfile decides between insert and update from existing rows, and it writes the
 * new row id back into the profile after an insert.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaNexBusiness.Database;


namespace RalsaNexBusiness.Repositories
{
    public class ProfileRepository 
    {
        private readonly SQLiteConnection _connection;
        private readonly ILogger _logger;

        public ProfileRepository(SQLiteConnection connection, ILogger logger)
        {
            _connection = connection;
            _logger = logger;
        }

        /// <summary>
        /// Returns null when no row matches; otherwise it returns only the first row, after filling
        /// its ConfirmPin.
        /// </summary>
        private RalsaNexBusiness.Domain.Profile GetProfileForQuery(string query, params object[] args)
        {
            var profiles = _connection.Query<RalsaNexBusiness.Domain.Profile>(query, args);
            if (profiles.Count == 0)
                return null;
            var profileList = profiles.ToList();
            profileList[0].ConfirmPin = profileList[0].pin;
            return profileList[0];
        }

        public List<RalsaNexBusiness.Domain.Profile> GetAllProfiles()
        {
            var getAllProfiles = string.Format("select * from Profiles");
            var query = _connection.Query<RalsaNexBusiness.Domain.Profile>(getAllProfiles);
            var profiles = query.ToList();
            // Copies each profile's pin into ConfirmPin, the same as the single-profile lookups
            // do.
            profiles.ForEach(p => { p.ConfirmPin = p.pin; return; });
            return profiles;
        }

        public RalsaNexBusiness.Domain.Profile GetProfileFor(int profileId)
        {
            // The id is an int, so it is formatted into the SQL text rather than bound.
            var query = string.Format("select * from Profiles where profileId = {0}", profileId);
            return GetProfileForQuery(query);
        }

        public RalsaNexBusiness.Domain.Profile GetProfileFor(string userName)
        {
            var query = "select * from Profiles where userName = ?";
            // A null userName is searched as an empty string.
            return GetProfileForQuery(query, userName ?? string.Empty);
        }

        public IValidationResult DeleteProfile(RalsaNexBusiness.Domain.Profile profile)
        {
            if (profile == null)
                return new ValidationResult(false, "profile passed in was null");
            var query = "delete from profiles where userName = ?";
            var rowsAffected = _connection.Execute(query, profile.userName ?? string.Empty);
            // Success means exactly one row was removed. Zero rows, or more than one with the same
            // name, both report failure.
            return new ValidationResult(rowsAffected == 1, (rowsAffected == 1) ? "profile deleted" :
            "could not delete profile");
        }

        public void SaveRxNumberForProfile(RalsaNexBusiness.Domain.Profile profile)
        {
           // The profile is assumed non-null here, and a null rxNumber is saved as an empty
           // string.
           var query = "update profiles set rxNumber = ? where profileId = ?";
            _connection.Execute(query, profile.rxNumber ?? string.Empty, profile.profileId);
        }

        public IValidationResult SaveProfile(RalsaNexBusiness.Domain.Profile profile)
        {
            if (profile == null)
                return new ValidationResult(false, "profile passed in was null");
            // A row with the same profileId, or failing that with the same userName, makes this an
            // update.
            var profilesWithId = _connection.Query<RalsaNexBusiness.Domain.Profile>("select * from Profiles where profileId = ?", profile.profileId);
            var isUpdate = false;
            if (profilesWithId.Count > 0)
                isUpdate = true;
            else if (_connection.Query<RalsaNexBusiness.Domain.Profile>("select * from Profiles where userName = ?", profile.userName ?? string.Empty).Count > 0)
                isUpdate = true;
            // A profileId of -1 marks a new profile, so finding an existing row here means its
            // userName is already used.
            if (isUpdate && profile.profileId == -1)
                return new ValidationResult(false, "userName has been taken. Choose another.");
            var insertQuery = string.Empty;
            // A set date is stored as sortable ISO text, for example 1980-04-02T00:00:00; an unset
            // date binds as null.
            object dateOfBirth = (!profile.dateOfBirth.HasValue) ? null : profile.dateOfBirth.Value.ToString("s");
            object[] args;
            if (isUpdate)
            {
                // OR FAIL makes a constraint violation stop this statement with an error.
                insertQuery = @"UPDATE OR FAIL Profiles set pin = ?, rxNumber = ?, 
                                        firstName = ?, lastName = ?, phoneNumber = ?, 
                                        dateOfBirth = ?, email = ?, patient_auth_code = ?, optional_json = ?, location_id = ?, userName = ?
 where profileId = ?";
                args = new object[] { profile.pin ?? string.Empty, profile.rxNumber ?? string.Empty, profile.firstName ?? string.Empty,
                                        profile.lastName ?? string.Empty,
                                        profile.phoneNumber ?? string.Empty, dateOfBirth,
                                        profile.email ?? string.Empty, profile.patient_auth_code ?? string.Empty, profile.optional_json ?? string.Empty,
                                        profile.location_id ?? string.Empty, profile.userName ?? string.Empty, profile.profileId };
            }
            else
            {
                // profileId is left out, so the database chooses the new row's id.
                insertQuery = @"INSERT into Profiles (lastName, firstName, dateOfBirth, userName, pin, rxNumber, 
                                         phoneNumber, optional_json, email, location_id, patient_auth_code) VALUES
                                      (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
                args = new object[] { profile.lastName ?? string.Empty,
                                        profile.firstName ?? string.Empty,
                                        dateOfBirth,
                                        profile.userName ?? string.Empty,
                                        profile.pin ?? string.Empty,
                                        profile.rxNumber ?? string.Empty, profile.phoneNumber ?? string.Empty, profile.optional_json ?? string.Empty,
                                        profile.email ?? string.Empty, profile.location_id ?? string.Empty, profile.patient_auth_code ?? string.Empty };
            }
            // Both branches count as saved only when exactly one row changed.
            var rowsAffected = _connection.Execute(insertQuery, args);
            if (!isUpdate && rowsAffected == 1)
                profile.profileId = _connection.ExecuteScalar<int>("select last_insert_rowid()");
            return new ValidationResult((rowsAffected == 1), (rowsAffected == 1) ? "Profile saved" : "Could not save profile");
        }

        /// <summary>
        /// Returns true whenever Execute returns. SQLite rejects the statement if patient_auth_code
        /// already exists; ColumnExistsIn can check for it first.
        /// </summary>
        public bool AddPatientAuthColumn()
        {
            string query = "ALTER TABLE Profiles ADD COLUMN patient_auth_code varchar(20)";
            _connection.Execute(query);
            return true;
        }

    }
}
