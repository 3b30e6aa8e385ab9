using System.Collections.Generic;

namespace RalsaNexBusiness.WebService
{
	/// <summary>
	/// A new patient's registration, posted as JSON to new_patients; the fields are nested under new_patient,
	/// as PharmacistQuestionData nests its own under pharmacist_question.
	/// </summary>
	public class NewPatientData
	{
		public Dictionary<string, string> new_patient;

		public NewPatientData(string locationId, string firstName, string lastName, string dateOfBirthString,
			string phone, string insurance, string physician)
		{
			new_patient = new Dictionary<string, string>
			{
				{"pharmacy", locationId},
				{"first_name", firstName},
				{"last_name", lastName},
				{"date_of_birth", dateOfBirthString},
				{"phone_number", phone},
				{"insurance", insurance},
				{"physician", physician}
			};
		}
	}
}
