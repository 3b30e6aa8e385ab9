/*
 * Inflates the profile editor layout and fills the two maps that PersonalInfoView exposes, both
 * keyed by form field. fieldIds points each field at its input control. fieldGroupIds points each
 * field at the view that groups it. SetupFieldMappings is the override that fills both maps, and
 * it calls the id map first and the group map second. Nearly every group id is the same as the
 * control's own id. Date of birth is the exception: its control is a button, while its group is
 * the grpDOB container.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using RalsaNexBusiness;
using RalsaNexBusiness.Models;

namespace AldeNix.PocketProfiles
{
	public class ProfileEditorView : PersonalInfoView
	{
		public ProfileEditorView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			// The layout is inflated after the base constructor has run, and it is attached
			// straight to this view.
			LayoutInflater.From(context).Inflate (Resource.Layout.ProfileEditorLayout, this, true);
		}

		protected override void SetupFieldMappings()
		{
			SetupFieldIds();
			SetupFieldGroupIds();
		}

		void SetupFieldIds ()
		{
			fieldIds.Add(FormField.Username, Resource.Id.txtUsername);
			fieldIds.Add(FormField.Pin, Resource.Id.txtPin);
			fieldIds.Add(FormField.ConfirmPin, Resource.Id.txtConfirmPin);
			fieldIds.Add(FormField.PrescriptionNumber, Resource.Id.txtPrescriptionNumber);
			fieldIds.Add(FormField.FirstName, Resource.Id.txtFirstName);
			fieldIds.Add(FormField.LastName, Resource.Id.txtLastName);
			fieldIds.Add(FormField.PhoneNumber, Resource.Id.txtPhoneNumber);
			// Date of birth maps to a button here rather than a text field, so this field is
			// entered through a button press and not typed.
			fieldIds.Add(FormField.DateOfBirth, Resource.Id.btnDateOfBirth);
			fieldIds.Add(FormField.Email, Resource.Id.txtEmailAddress);
			fieldIds.Add(FormField.PatientAuthCode, Resource.Id.txtPatientAuthCode);
			fieldIds.Add(FormField.Pharmacy, Resource.Id.btnPharmacy);
			fieldIds.Add(FormField.Save, Resource.Id.btnSave);
			fieldIds.Add(FormField.Reset, Resource.Id.btnReset);
		}

		/// <summary>
		/// Save and Reset appear only in fieldIds and have no group entry. Every other field from
		/// fieldIds has one, and only DateOfBirth's group id differs from its control id.
		/// </summary>
		void SetupFieldGroupIds ()
		{
			fieldGroupIds.Add(FormField.Username, Resource.Id.txtUsername);
			fieldGroupIds.Add(FormField.Pin, Resource.Id.txtPin);
			fieldGroupIds.Add(FormField.ConfirmPin, Resource.Id.txtConfirmPin);
			fieldGroupIds.Add(FormField.PrescriptionNumber, Resource.Id.txtPrescriptionNumber);
			fieldGroupIds.Add(FormField.FirstName, Resource.Id.txtFirstName);
			fieldGroupIds.Add(FormField.LastName, Resource.Id.txtLastName);
			fieldGroupIds.Add(FormField.PhoneNumber, Resource.Id.txtPhoneNumber);
			fieldGroupIds.Add(FormField.DateOfBirth, Resource.Id.grpDOB);
			fieldGroupIds.Add(FormField.Email, Resource.Id.txtEmailAddress);
			fieldGroupIds.Add(FormField.PatientAuthCode, Resource.Id.txtPatientAuthCode);
			fieldGroupIds.Add(FormField.Pharmacy, Resource.Id.btnPharmacy);
		}
	}
}
