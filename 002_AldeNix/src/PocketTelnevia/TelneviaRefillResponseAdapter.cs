/*
 * Lists prescription responses, one row per DTO. Each row is inflated once with a ViewHolder
 * stored in its Tag, and later binds only set the three texts. Bind picks how the texts are laid
 * out by whether a description is present. Format blanks out any empty value and the word "nil" in
 * any letter case.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.WebService.DTOs.Response;
using AldeNix.Core;

namespace AldeNix.PocketTelnevia
{
    using RalsaNexBusiness.WebService.DTOs;

    public class TelneviaRefillResponseAdapter : ArrayAdapter<PrescriptionResponseDTO>
    {
        private readonly List<PrescriptionResponseDTO> prescriptions;

        public TelneviaRefillResponseAdapter(Context context, List<PrescriptionResponseDTO> prescriptions)
            : base(context, 0, prescriptions)
        {
            this.prescriptions = prescriptions;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled view is used as is, so it must carry the ViewHolder that CreateView
            // attached.
            convertView = convertView ?? CreateView(parent);

            ((ViewHolder)convertView.Tag).Bind(GetItem(position));

            return convertView;
        }

        private View CreateView(ViewGroup parent)
        {
            // Passing the parent with attach set to false gives the row the parent's layout params
            // without adding it to the parent.
            var convertView = LayoutInflater.From(Context).Inflate(Resource.Layout.multi_refill_response_item, parent, false);

            convertView.Tag = new ViewHolder(convertView);

            return convertView;
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in View.Tag.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            private readonly TextView _primary;
            private readonly TextView _secondary;
            private readonly TextView _tertiary;

            private const string DESCRIPTION_FORMAT = "{0}";
            private const string RX_NUMBER_FORMAT = "Rx: {0}";

            public ViewHolder(View container)
            {
                _primary = container.FindViewById<TextView>(Resource.Id.primary);
                _secondary = container.FindViewById<TextView>(Resource.Id.secondary);
                _tertiary = container.FindViewById<TextView>(Resource.Id.tertiary);
            }

            public void Bind(PrescriptionResponseDTO prescription)
            {
                // Example: with RxNo "123" and Message "Filled", no Desc gives "Rx: 123", "Filled"
                // and an empty third line. With Desc "Amoxicillin" the lines read "Amoxicillin",
                // "Rx: 123", "Filled".
                if (prescription.Desc.IsNullOrEmpty())
                {
                    _primary.Text = Format(RX_NUMBER_FORMAT, prescription.RxNo);
                    _secondary.Text = Format(DESCRIPTION_FORMAT, prescription.Message);
                    _tertiary.Text = String.Empty;
                }
                else
                {
                    _primary.Text = Format(DESCRIPTION_FORMAT, prescription.Desc);
                    _secondary.Text = Format(RX_NUMBER_FORMAT, prescription.RxNo);
                    _tertiary.Text = Format(DESCRIPTION_FORMAT, prescription.Message);
                }
            }

            private static string Format(string format, string text)
            {
                // ToLower makes "NIL" and "Nil" blank too. A blank value also drops its prefix, so
                // an RxNo of "nil" shows nothing rather than "Rx: ".
                return text.IsNullOrEmpty() || text.ToLower().Equals("nil") ? String.Empty : String.Format(format, text);
            }
        }
    }
}
