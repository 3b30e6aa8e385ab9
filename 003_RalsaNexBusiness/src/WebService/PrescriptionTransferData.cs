using System.Collections.Generic;

namespace RalsaNexBusiness.WebService
{
	/// <summary>
	/// A request to move a prescription from another pharmacy, posted as JSON to prescription_transfers; the
	/// fields are nested under prescription_transfer, and rx_number is sent only when it is known.
	/// </summary>
	public class PrescriptionTransferData
	{
		public Dictionary<string, string> prescription_transfer;

		public PrescriptionTransferData(string firstName, string lastName, string previousPharmacyName,
			string previousPharmacyPhone, string locationId, string medicationName)
		{
			prescription_transfer = new Dictionary<string, string>
			{
				{"pharmacy", locationId},
				{"first_name", firstName},
				{"last_name", lastName},
				{"previous_pharmacy_name", previousPharmacyName},
				{"previous_pharmacy_phone", previousPharmacyPhone},
				{"medication_name", medicationName}
			};
		}

		public PrescriptionTransferData(string firstName, string lastName, string previousPharmacyName,
			string previousPharmacyPhone, string locationId, string medicationName, string rxNumber)
			: this(firstName, lastName, previousPharmacyName, previousPharmacyPhone, locationId, medicationName)
		{
			prescription_transfer.Add("rx_number", rxNumber);
		}
	}
}
