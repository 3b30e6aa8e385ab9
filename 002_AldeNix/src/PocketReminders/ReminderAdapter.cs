/*
 * Renders each Reminder into a ReminderListItem row. A ViewHolder is stored in the row's Tag, so
 * the four TextViews are looked up once per inflated row and reused when the list recycles it.
 * Bind shows the next dose as a time and the next refill as month, day and time, following the
 * device's 24-hour setting. Either one shows "Not Set" when its time is already past. The adapter
 * starts empty and callers fill it with Add.
 */
using Android.Content;
using Android.Text.Format;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Java.Util;
using System.Collections.Generic;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Extensions;

namespace AldeNix.PocketReminders
{
    public class ReminderAdapter : ArrayAdapter<Reminder>
    {
        /// <summary>
        /// The resource id 0 is never used for display, because GetView inflates and fills its own
        /// layout.
        /// </summary>
        public ReminderAdapter(Context context)
            : base(context, 0, new List<Reminder>())
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                // attachToRoot is false, so parent only supplies layout parameters and the
                // ListView attaches the row itself.
                convertView = LayoutInflater.FromContext(Context).Inflate(Resource.Layout.ReminderListItem, parent, false);
                convertView.Tag = new ViewHolder(convertView, Context);
            }

            convertView.Tag.As<ViewHolder>().Bind(GetItem(position));

            return convertView;
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in View.Tag, which holds Java objects.
        /// </summary>
        class ViewHolder : Object
        {
            Reminder reminder;

            public ViewHolder(View container, Context context)
            {
                Context = context;
                NextDose = container.FindViewById<TextView>(Resource.Id.next_dose);
                NextRefill = container.FindViewById<TextView>(Resource.Id.next_refill);
                Title = container.FindViewById<TextView>(Resource.Id.title);
                Frequency = container.FindViewById<TextView>(Resource.Id.frequency);
            }

            Context Context {get; set;}

            public TextView NextDose { get; set; }

            public TextView NextRefill { get; set; }

            public TextView Title { get; set; }

            public TextView Frequency { get; set; }

            public void Bind(Reminder reminder)
            {
                this.reminder = reminder;
                NextDose.Text = GetNextDoseText();
                NextRefill.Text = GetNextRefillText();
                Title.Text = reminder.Title;
                Frequency.Text = reminder.Frequency;
            }

            string GetNextDoseText()
            {
                var dose = reminder.NextDose;
                // Example: a dose at 08:00 today, viewed at 09:00, shows "Not Set", while 08:00
                // tomorrow shows "08:00" or "8:00 AM". The date is left out for doses.
                if (dose < System.DateTime.Now)
                    return "Not Set";
                var format = DateFormat.Is24HourFormat(Context) ? "HH:mm" : "h:mm tt";
                return dose.ToString(format);
            }

            string GetNextRefillText()
            {
                var refill = reminder.NextRefill;
                if (refill < System.DateTime.Now)
                    return "Not Set";
                // Refills include the date, e.g. "Mar 4, 14:30" or "Mar 4, 2:30 PM".
                var format = DateFormat.Is24HourFormat(Context) ? "MMM d, HH:mm" : "MMM d, h:mm tt";
                return refill.ToString(format);
            }
        }
    }
}
