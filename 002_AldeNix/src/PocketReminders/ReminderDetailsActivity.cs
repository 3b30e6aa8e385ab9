/*
 * Edits a copy of one reminder; nothing is stored until Save or Delete. OnCreate finds the views,
 * fills them from the copy and attaches the handlers. Dialogs change the copy's dose schedule and
 * refill plan, and each change redraws the affected part. Save copies the text fields and check
 * boxes into the copy, cancels its alarms, stores it and schedules the alarms again before
 * closing. Delete cancels the alarms, removes the reminder, writes the repository and closes.
 */
using System;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Android.Text.Format;
using Android.Views;
using Android.Widget;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Repositories;

namespace AldeNix.PocketReminders
{
    /// <summary>
    /// Adds or edits one reminder (ReminderActivity.ARG_REMINDER_ID): its title, the times of day a
    /// dose is due, the refill plan (doses in a refill, doses a day, the day the supply was started
    /// and the time of the refill reminder), vibrate and sound. Save stores it in reminders.json and
    /// sets its alarms again; Delete removes it with its alarms. Back leaves it as it was.
    /// </summary>
    [Activity(Label = "Reminder", WindowSoftInputMode = SoftInput.StateHidden)]
    public class ReminderDetailsActivity : FragmentActivity
    {
        private const string TIME_PICKER_TAG = "time_picker";
        /// <summary>
        /// Android's own notification sound, played when the reminder asks for a sound.
        /// </summary>
        private const string DEFAULT_NOTIFICATION_SOUND = "content://settings/system/notification_sound";
        /// <summary>
        /// -1 can never be a list position, so PickDoseTime takes it to mean "add a new dose"
        /// rather than "change the dose at this position".
        /// </summary>
        private const int NEW_DOSE = -1;

        private ReminderRepository repository;
        private Reminder reminder;

        private EditText titleText;
        private ListView doseList;
        private EditText dosesPerRefillText;
        private EditText dosesPerDayText;
        private Button refillStartButton;
        private Button refillTimeButton;
        private CheckBox vibrateCheckBox;
        private CheckBox soundCheckBox;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.ReminderDetails);

            repository = ReminderRepository.i;
            var id = Intent.GetStringExtra(ReminderActivity.ARG_REMINDER_ID);
            // The screen works on a copy, so leaving without saving keeps the stored reminder as it was.
            reminder = string.IsNullOrEmpty(id) ? new Reminder() : new Reminder(repository.Retrieve(id));

            // FindFields has to run before ShowReminder, which writes into the views it finds, and
            // before the handlers are attached.
            FindFields();
            ShowReminder();

            FindViewById(Resource.Id.add_dose_button).Click += (s, e) => PickDoseTime(NEW_DOSE);
            doseList.ItemClick += (s, e) => DoseClicked(e.Position);
            refillStartButton.Click += (s, e) => PickRefillStartDate();
            refillTimeButton.Click += (s, e) => PickRefillTime();
            FindViewById(Resource.Id.save_button).Click += (s, e) => Save();
            FindViewById(Resource.Id.delete_button).Click += (s, e) => ConfirmDelete();
        }

        private void FindFields()
        {
            titleText = FindViewById<EditText>(Resource.Id.reminder_title);
            doseList = FindViewById<ListView>(Resource.Id.dose_list);
            dosesPerRefillText = FindViewById<EditText>(Resource.Id.refill_doses_per_refill);
            dosesPerDayText = FindViewById<EditText>(Resource.Id.refill_doses_per_day);
            refillStartButton = FindViewById<Button>(Resource.Id.refill_start_date);
            refillTimeButton = FindViewById<Button>(Resource.Id.refill_time);
            vibrateCheckBox = FindViewById<CheckBox>(Resource.Id.vibrate_checkbox);
            soundCheckBox = FindViewById<CheckBox>(Resource.Id.sound_checkbox);

            // Numeric keyboards for both counts; ParseNumber still turns anything that is not an
            // integer into 0.
            dosesPerRefillText.InputType = InputTypes.ClassNumber;
            dosesPerDayText.InputType = InputTypes.ClassNumber;
        }

        private void ShowReminder()
        {
            titleText.Text = reminder.Title ?? string.Empty;
            dosesPerRefillText.Text = reminder.Refill.DosesPerRefill.ToString();
            dosesPerDayText.Text = reminder.Refill.DosesPerDay.ToString();
            vibrateCheckBox.Checked = reminder.ShouldVibrate;
            soundCheckBox.Checked = reminder.HasNotificationSound;
            ShowSchedule();
            ShowRefillPlan();
        }

        private void ShowSchedule()
        {
            // Doses are sorted by minutes since midnight: 8:30 gives 510 and 20:05 gives 1205. The
            // stored list is replaced by the sorted one, so a row's position in doseList is also
            // its index in Schedule, which DoseClicked and PickDoseTime rely on.
            reminder.Schedule = reminder.Schedule.OrderBy(x => (x.Hour * 60) + x.Minute).ToList();
            // A dose that is turned off stays in the schedule and is only marked "(off)" in its
            // row.
            var rows = reminder.Schedule
                .Select(x => FormatTime(x.Hour, x.Minute) + (x.IsEnabled ? string.Empty : " (off)"))
                .ToList();
            doseList.Adapter = new ArrayAdapter<string>(this, Resource.Layout.ReminderDoseItem, Resource.Id.dose_time, rows);
        }

        private void ShowRefillPlan()
        {
            // The button captions carry the current values, so they are rebuilt after each date or
            // time change.
            refillStartButton.Text = "Supply started " + reminder.Refill.GetStartedOnDate().ToString("MMM d, yyyy");
            refillTimeButton.Text = "Remind at " + FormatTime(reminder.Refill.Hour, reminder.Refill.Minute);
        }

        private string FormatTime(int hour, int minute)
        {
            var format = DateFormat.Is24HourFormat(this) ? "HH:mm" : "h:mm tt";
            // Counting from today's midnight makes only the hour and minute matter. For example,
            // 14 and 5 give "14:05" on a 24-hour device or "2:05 PM" otherwise.
            return DateTime.Today.AddHours(hour).AddMinutes(minute).ToString(format);
        }

        private void DoseClicked(int position)
        {
            // Toggling and removing act on this dose object itself. "Change time" passes the
            // position on instead.
            var dose = reminder.Schedule[position];
            var items = new[] { "Change time", dose.IsEnabled ? "Turn off" : "Turn on", "Remove" };
            new AlertDialog.Builder(this)
                .SetTitle(FormatTime(dose.Hour, dose.Minute))
                .SetItems(items, (s, e) =>
                {
                    switch (e.Which)
                    {
                        case 0:
                            PickDoseTime(position);
                            break;
                        case 1:
                            // Only the flag changes; redrawing the list shows or hides the "(off)"
                            // mark.
                            dose.IsEnabled = !dose.IsEnabled;
                            ShowSchedule();
                            break;
                        case 2:
                            // Removal is by reference, so the dose shown in the dialog is the one
                            // removed.
                            reminder.Schedule.Remove(dose);
                            ShowSchedule();
                            break;
                    }
                })
                .Show();
        }

        private void PickDoseTime(int position)
        {
            // A new dose passes no starting time to the picker; an existing dose starts at its own
            // time.
            TimePickerDialogFragment.Time time = null;
            if (position != NEW_DOSE)
            {
                var dose = reminder.Schedule[position];
                time = new TimePickerDialogFragment.Time(dose.Hour, dose.Minute);
            }
            ShowTimePicker(time, (hour, minute) =>
            {
                // The position is used again when the time is set, to pick the dose to change or
                // to create a new one.
                var dose = position == NEW_DOSE ? new DoseReminder() : reminder.Schedule[position];
                dose.Hour = hour;
                dose.Minute = minute;
                if (position == NEW_DOSE)
                    reminder.Schedule.Add(dose);
                // Re-sorting can move a dose whose time changed to another row.
                ShowSchedule();
            });
        }

        private void PickRefillTime()
        {
            var time = new TimePickerDialogFragment.Time(reminder.Refill.Hour, reminder.Refill.Minute);
            ShowTimePicker(time, (hour, minute) =>
            {
                reminder.Refill.Hour = hour;
                reminder.Refill.Minute = minute;
                ShowRefillPlan();
            });
        }

        private void ShowTimePicker(TimePickerDialogFragment.Time time, Action<int, int> onTimeSet)
        {
            // Both pickers share one fragment tag.
            var picker = TimePickerDialogFragment.From(time);
            picker.Listener = new TimeSetListener(onTimeSet);
            picker.Show(SupportFragmentManager, TIME_PICKER_TAG);
        }

        private void PickRefillStartDate()
        {
            var started = reminder.Refill.GetStartedOnDate();
            // The start date is preset in the dialog. DatePickerDialog counts months from zero,
            // hence "Month - 1" when opening and "MonthOfYear + 1" when reading: March arrives as
            // 2 and becomes 3. The chosen day is stored as local midnight converted to UTC
            // milliseconds.
            var dialog = new DatePickerDialog(this, Resource.Style.DatePickerStyle, (s, e) =>
            {
                var date = new DateTime(e.Year, e.MonthOfYear + 1, e.DayOfMonth, 0, 0, 0, DateTimeKind.Local);
                reminder.Refill.StartedOn = date.ToUniversalTime().ToJavaTimeInMillis();
                ShowRefillPlan();
            }, started.Year, started.Month - 1, started.Day);
            dialog.Show();
        }

        private void Save()
        {
            // The title is trimmed before it is stored.
            reminder.Title = titleText.Text.Trim();
            reminder.ShouldVibrate = vibrateCheckBox.Checked;
            // An unchecked sound box stores no sound at all.
            reminder.NotificationSound = soundCheckBox.Checked ? DEFAULT_NOTIFICATION_SOUND : null;

            // The doses a day are never below one, as the refill date is the supply divided by them.
            reminder.Refill.DosesPerRefill = Math.Max(0, ParseNumber(dosesPerRefillText.Text));
            reminder.Refill.DosesPerDay = Math.Max(1, ParseNumber(dosesPerDayText.Text));

            // Alarms are cancelled before the reminder is stored and scheduled again after it, so
            // the alarms follow the schedule just saved.
            ReminderReceiver.CancelAll(this, reminder);
            repository.Put(reminder);
            ReminderReceiver.ScheduleReminder(this, reminder);
            Finish();
        }

        private static int ParseNumber(string text)
        {
            int number;
            // Empty text, non-digits and numbers too large for an int all give 0. Save then clamps
            // the result, so "" becomes 1 dose a day.
            return int.TryParse(text, out number) ? number : 0;
        }

        private void ConfirmDelete()
        {
            new AlertDialog.Builder(this)
                .SetMessage("Delete this reminder?")
                .SetPositiveButton("Delete", (s, e) => Delete())
                .SetNegativeButton("Cancel", (s, e) => { })
                .Show();
        }

        private void Delete()
        {
            // The alarms go first, while the reminder is still stored; then it is removed and the
            // repository written.
            ReminderReceiver.CancelAll(this, reminder);
            repository.Delete(reminder);
            repository.Save();
            Finish();
        }

        /// <summary>
        /// Hands the time picked in TimePickerDialogFragment to what asked for it.
        /// </summary>
        private class TimeSetListener : Java.Lang.Object, TimePickerDialog.IOnTimeSetListener
        {
            private readonly Action<int, int> onTimeSet;

            /// <summary>
            /// Derives from Java.Lang.Object so Android can call it as a listener; the picked hour
            /// and minute are handed straight to the callback.
            /// </summary>
            public TimeSetListener(Action<int, int> onTimeSet)
            {
                this.onTimeSet = onTimeSet;
            }

            public void OnTimeSet(TimePicker view, int hourOfDay, int minute)
            {
                onTimeSet(hourOfDay, minute);
            }
        }
    }
}
