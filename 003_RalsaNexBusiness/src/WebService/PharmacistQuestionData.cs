using RalsaNexBusiness.Domain;
using RalsaNexBusiness.fastJson;

namespace RalsaNexBusiness.WebService
{
	public class PharmacistQuestionData
	{
		public PharmacistQuestion pharmacist_question;

		public PharmacistQuestionData(string pharmacy, string first_name, string last_name, string patient_email, 
            bool current_patient, string category, string question)
		{
			pharmacist_question = new PharmacistQuestion(pharmacy, first_name, last_name, patient_email,
			                                             current_patient, category, question);
		}

		public string ToJSON()
		{
			return JSON.Instance.ToJSON(this, false);
		}
	}
}
