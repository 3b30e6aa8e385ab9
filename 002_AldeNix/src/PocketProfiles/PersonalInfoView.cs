/*
 * Base class for a profile form layout that maps form fields to view ids and lets callers show
 * fields, hide them and flag errors on them. Subclasses fill fieldIds with each field's input view
 * and fieldGroupIds with its surrounding container inside SetupFieldMappings. That method runs
 * lazily on the first field lookup, which keeps the abstract call out of the base constructor,
 * where a subclass's own constructor would not yet have run. Validation errors arrive keyed by
 * ProfileValidator.Field and are translated through validatorToViewMap to the form field whose
 * view shows them.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Domain;
using System.Collections.Generic;
using AldeNix.PocketProfiles;

namespace AldeNix.PocketProfiles {
    public abstract class PersonalInfoView : LinearLayout {
        /// <summary>
        /// Maps each form field to the id of its input view and is filled by the subclass; a field
        /// without an entry resolves to null.
        /// </summary>
        protected Dictionary<FormField, int> fieldIds = new Dictionary<FormField, int>();
        /// <summary>
        /// Maps each form field to the id of the container around its input, so visibility changes
        /// reach the wrapper too.
        /// </summary>
        protected Dictionary<FormField, int> fieldGroupIds = new Dictionary<FormField, int>();
        protected Dictionary<ProfileValidator.Field, FormField> validatorToViewMap = new Dictionary<ProfileValidator.Field, FormField>();

        private bool setupHasRun = false;

        public PersonalInfoView(Context context, IAttributeSet attrs) : base(context, attrs) {
            // Eleven validator fields are mapped here. LocationId errors show on the Pharmacy
            // field and NeedsProof errors on the PrescriptionNumber field. A validator field
            // missing from this map makes DisplayError throw KeyNotFoundException.
            this.validatorToViewMap.Add(ProfileValidator.Field.ConfirmPin, FormField.ConfirmPin);
            this.validatorToViewMap.Add(ProfileValidator.Field.DateOfBirth, FormField.DateOfBirth);
            this.validatorToViewMap.Add(ProfileValidator.Field.Email, FormField.Email);
            this.validatorToViewMap.Add(ProfileValidator.Field.FirstName, FormField.FirstName);
            this.validatorToViewMap.Add(ProfileValidator.Field.LastName, FormField.LastName);
            this.validatorToViewMap.Add(ProfileValidator.Field.LocationId, FormField.Pharmacy);
            this.validatorToViewMap.Add(ProfileValidator.Field.NeedsProof, FormField.PrescriptionNumber);
            this.validatorToViewMap.Add(ProfileValidator.Field.PhoneNumber, FormField.PhoneNumber);
            this.validatorToViewMap.Add(ProfileValidator.Field.PatientAuthCode, FormField.PatientAuthCode);
            this.validatorToViewMap.Add(ProfileValidator.Field.Pin, FormField.Pin);
            this.validatorToViewMap.Add(ProfileValidator.Field.Username, FormField.Username);
        }

        public void Activate(FormField field) {
            this.SetFieldVisibility(field, ViewStates.Visible);
        }

        public void Deactivate(FormField field) {
            // Gone, unlike Invisible, also frees the field's space in the layout.
            this.SetFieldVisibility(field, ViewStates.Gone);
        }

        public void DisplayError(string message, ProfileValidator.Field field) {
            // If the mapped form field has no id in fieldIds, view is null and the GetType call
            // below throws.
            var view = GetFieldView(this.validatorToViewMap[field]);
            // EditText and its subclasses show the message inline through Error; any other view,
            // such as a spinner, gets a short toast instead.
            if (typeof(EditText) == view.GetType() || view.GetType().IsSubclassOf(typeof(EditText))) {
                ((EditText)view).Error = message;
            } else {
                Toast.MakeText(view.Context, message, ToastLength.Short).Show();
            }
        }

        private void SetFieldVisibility(FormField field, ViewStates state) {
            var view = this.GetFieldView(field);
            // The null checks let a field have only a view, only a container, or neither; a field
            // with neither is ignored without error.
            if (view != null) 
                view.Visibility = state;
            var container = this.GetFieldContainer(field);
            if (container != null) 
                container.Visibility = state;
        }

        public View GetFieldView(FormField field) {
            return GetFieldView<View>(field);
        }

        public View GetFieldContainer(FormField field) {
            return GetFieldContainer<View>(field);
        }

        public T GetFieldView<T> (FormField field) where T : View {
            this.SetupFieldMappingsIfNecessary();
            int id;
            // A field with no id mapping returns null without searching; otherwise FindViewById
            // searches this layout's descendants.
            return fieldIds.TryGetValue(field, out id) ? this.FindViewById<T>(id) : null;
        }


        public T GetFieldContainer<T>(FormField field) where T : View {
            this.SetupFieldMappingsIfNecessary();
            int id;
            return fieldGroupIds.TryGetValue(field, out id) ? this.FindViewById<T>(id) : null;
        }

        private void SetupFieldMappingsIfNecessary() {
            // The flag is set before SetupFieldMappings is called, so a field lookup made during
            // the subclass's setup does not re-enter it.
            if (!setupHasRun) {
                setupHasRun = true;
                SetupFieldMappings();
            }
        }

        protected abstract void SetupFieldMappings();

        /// <summary>
        /// Comment, Delivery, ManagePrescription, Refill, Reset and Save have no validator mapping,
        /// so they can be shown or hidden but never receive DisplayError messages.
        /// </summary>
        public enum FormField {
            PrescriptionNumber,
            FirstName,
            DateOfBirth,
            Pharmacy,
            Email,
            LastName,
            PhoneNumber,
            Comment,
            Username,
            Pin,
            ConfirmPin,
            Delivery,
            ManagePrescription,
            Refill,
            Reset,
            Save,
            PatientAuthCode
        }
    }
}
