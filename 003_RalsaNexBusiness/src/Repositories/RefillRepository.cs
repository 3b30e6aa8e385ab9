/*
 * Stores Refill rows in a SQLite table named refills through the injected connection. Save picks
 * UPDATE or INSERT by whether refill_id is -1. Delete and the two lookups filter on refill_id,
 * profile_id or rx_number. The other methods expect the table that CreateTable makes to exist
 * already. Save and Delete report through a ValidationResult that succeeds only when exactly one
 * row changed.
 */
using RalsaNexBusiness.Database;
using RalsaNexBusiness.Domain;
using System.Collections.Generic;
using System.Linq;
using System;
namespace RalsaNexBusiness.Repositories 
{
	public class RefillRepository
	{
		private readonly SQLiteConnection connection;
		private readonly ILogger logger;
		public RefillRepository(SQLiteConnection connection, ILogger logger)
		{
			this.connection = connection;
			this.logger = logger;
		}
		
		public IValidationResult Save(Refill refill)
		{
			if(refill == null)
			{
				return new ValidationResult(false, "Profile passed in was null");
			}
			// A refill_id of -1 marks a refill not yet stored, and any other value is taken as an
			// existing row id; for example refill_id 7 leads to an UPDATE with where refill_id=7.
			bool isUpdate = refill.refill_id != -1;
			var query = String.Empty; 
			object[] refillArgs;
			if(isUpdate)
			{
				query = @"UPDATE OR FAIL Refills set profile_id =?, rx_number =?, 
                                        description=?, last_submit_date=?
										where refill_id=?";
				// The argument order must match the ? placeholders, so refill_id comes last for
				// the where clause. last_submit_date is stored as its ToString text, or null when
				// it has no value, to fit the VARCHAR column.
				refillArgs = new object[] { refill.profile_id, refill.rx_number, refill.description,
				refill.last_submit_date.HasValue ? refill.last_submit_date.ToString() : null, refill.refill_id };
			}
			else
			{
				// refill_id is left out so that the AUTOINCREMENT key assigns it.
				query = @"INSERT into Refills 
						(profile_id, rx_number, description, last_submit_date)
						VALUES
                        (?, ?, ?, ?)";
				refillArgs = new object[] { refill.profile_id, refill.rx_number, refill.description,
				refill.last_submit_date.HasValue ? refill.last_submit_date.ToString() : null };
			}
			var rowsAffected = connection.Execute(query, refillArgs);
			// An update whose refill_id matches no row changes 0 rows and so reports failure.
			return new ValidationResult(rowsAffected == 1, rowsAffected == 1 ? "refill saved" : "could not save refill");
		}
		public List<Refill> GetRefillsFor(Profile profile)
		{
			string sqlStatement = string.Format(@"SELECT * FROM refills WHERE profile_id = {0}", profile.profileId);
			logger.Error("Profile ID: " + profile.profileId);
			return connection.Query<Refill>(sqlStatement).ToList();
		}
		
		public IValidationResult Delete(Refill refill)
		{
			if(refill == null)
			{
				return new ValidationResult(false, "refill passed in was null");
			}
			
			string deleteStatement = string.Format(@"delete from refills where refill_id = {0}", refill.refill_id);
			
			var rowsAffected = connection.Execute(deleteStatement);
			// Deleting an id that is not in the table affects 0 rows and returns failure.
			return new ValidationResult(rowsAffected == 1, rowsAffected == 1 ? "refill deleted" : "could not delete refill");
		}
		
		public Refill GetRefillWith(string rxNumber, Profile profile)
		{
			if(profile == null)
				return null;
			string sqlStatement = @"SELECT * FROM refills WHERE rx_number = ? AND profile_id = ?";
			// The values bind in order, rx_number first and then profile_id.
			var refillList = connection.Query<Refill>(sqlStatement, rxNumber, profile.profileId);
			if(refillList.Count == 0) {
				return null;
			}
			// The table has no unique constraint on rx_number and profile_id, so several rows can
			// match; only the first is returned.
			return refillList.First();
		}
		
		public int CreateTable()
		{
			// Returns what Execute reports. The statement has no IF NOT EXISTS, so SQLite rejects
			// it when the table is already there.
			return connection.Execute(@"CREATE TABLE refills (refill_id INTEGER PRIMARY KEY AUTOINCREMENT, 
						profile_id INTEGER, 
						rx_number VARCHAR(50), 
						description VARCHAR(50),
						last_submit_date VARCHAR(30))");
		}
	}
}
