/*
 * Holds the fields of a question for a pharmacist, using snake_case property names that
 * PharmacistQuestionData repeats inside its form keys.
 */
namespace RalsaNexBusiness.Domain
{
	public class PharmacistQuestion
	{
		public PharmacistQuestion(string pharmacy, string first_name, string last_name, string patient_email, bool current_patient, string category, string question)
		{
			this.pharmacy = pharmacy;
			this.first_name = first_name;
			this.last_name = last_name;
			this.patient_email = patient_email;
			// Stored as the text "Yes" or "No" rather than as a bool.
			this.current_patient = current_patient ? "Yes" : "No";
			this.category = category;

			this.question = question;
		}

        public string pharmacy { get; set; }

        public string first_name { get; set; }

        public string last_name { get; set; }

        public string patient_email { get; set; }

        public string current_patient { get; set; }

        public string category { get; set; }

        public string question { get; set; }

	}
}
