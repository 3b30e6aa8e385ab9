/*
 * Wraps a PharmacistQuestion under a pharmacist_question member. It outputs the question either as
 * JSON through fastJson or as a flat dictionary of bracketed form keys, so both forms nest the
 * fields under the same name.
 */
using System.Collections.Generic;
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
			// current_patient becomes "Yes" or "No" here, so both output forms carry text rather
			// than a bool.
			pharmacist_question = new PharmacistQuestion(pharmacy, first_name, last_name, patient_email,
			                                             current_patient, category, question);
		}

		public string ToJSON()
		{
			return JSON.Instance.ToJSON(this, false);
		}

		/// <summary>
		/// The question as form fields, nested under pharmacist_question like the JSON form.
		/// </summary>
		public Dictionary<string, string> ToDictionary()
		{
			// Keys use bracket nesting; for example, "pharmacist_question[first_name]" maps to the
			// first name.
			return new Dictionary<string, string>
			{
				{"pharmacist_question[pharmacy]", pharmacist_question.pharmacy},
				{"pharmacist_question[first_name]", pharmacist_question.first_name},
				{"pharmacist_question[last_name]", pharmacist_question.last_name},
				{"pharmacist_question[patient_email]", pharmacist_question.patient_email},
				{"pharmacist_question[current_patient]", pharmacist_question.current_patient},
				{"pharmacist_question[category]", pharmacist_question.category},
				{"pharmacist_question[question]", pharmacist_question.question}
			};
		}
	}
}
