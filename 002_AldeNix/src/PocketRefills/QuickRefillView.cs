/*
 * Inflates the quick refill layout and fills the PersonalInfoView field maps for the refill form.
 * fieldIds covers the inputs, the delivery checkbox and the action buttons. fieldGroupIds maps
 * fields to their grouping views, using grpDOB for date of birth and the control's own id for the
 * rest. The two maps hold different key sets, so code that reads them should not assume a field in
 * one is also in the other.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using RalsaNexBusiness;
using RalsaNexBusiness.Models;
using RalsaNexBusiness.Utilities;
using AldeNix.PocketProfiles;

namespace AldeNix.PocketRefills
{
	public class QuickRefillView : PersonalInfoView
	{
		public QuickRefillView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		void Initialize()
		{
			// The view's own Context is used for inflation, so this works with any Context passed
			// to the constructor.
			LayoutInflater.From(this.Context).Inflate(Resource.Layout.QuickRefillLayout, this, true);
		}

		protected override void SetupFieldMappings()
		{
			SetupFieldIds();
			SetupFieldGroupIds();
		}

		private void SetupFieldIds()
		{
			// The keys here include Comment, Delivery, ManagePrescription, Refill and Reset. None
			// of these has an entry in fieldGroupIds.
			fieldIds.Add(FormField.Comment, Resource.Id.txtComment);
			fieldIds.Add(FormField.DateOfBirth, Resource.Id.btnDateOfBirth);
			fieldIds.Add(FormField.Email, Resource.Id.txtEmailAddress);
			fieldIds.Add(FormField.FirstName, Resource.Id.txtFirstName);
			fieldIds.Add(FormField.PrescriptionNumber, Resource.Id.txtPrescriptionNumber);
			fieldIds.Add(FormField.Pharmacy, Resource.Id.btnPharmacy);
			fieldIds.Add(FormField.PhoneNumber, Resource.Id.txtPhoneNumber);
			fieldIds.Add(FormField.Delivery, Resource.Id.chkDeliveryEnabled);
			fieldIds.Add(FormField.ManagePrescription, Resource.Id.btnManagePrescription);
			fieldIds.Add(FormField.LastName, Resource.Id.txtLastName);
			fieldIds.Add(FormField.Refill, Resource.Id.btnRefill);
			fieldIds.Add(FormField.Reset, Resource.Id.btnReset);
		}

		private void SetupFieldGroupIds()
		{
			// Username, Pin and ConfirmPin have group entries here but no entry in fieldIds for
			// this view.
			fieldGroupIds.Add(FormField.Username, Resource.Id.txtUsername);
			fieldGroupIds.Add(FormField.Pin, Resource.Id.txtPin);
			fieldGroupIds.Add(FormField.ConfirmPin, Resource.Id.txtConfirmPin);
			fieldGroupIds.Add(FormField.PrescriptionNumber, Resource.Id.txtPrescriptionNumber);
			fieldGroupIds.Add(FormField.FirstName, Resource.Id.txtFirstName);
			fieldGroupIds.Add(FormField.LastName, Resource.Id.txtLastName);
			fieldGroupIds.Add(FormField.PhoneNumber, Resource.Id.txtPhoneNumber);
			fieldGroupIds.Add(FormField.DateOfBirth, Resource.Id.grpDOB);
			fieldGroupIds.Add(FormField.Email, Resource.Id.txtEmailAddress);
			fieldGroupIds.Add(FormField.Pharmacy, Resource.Id.btnPharmacy);
		}
	}
}
