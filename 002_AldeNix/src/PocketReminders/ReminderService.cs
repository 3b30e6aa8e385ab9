/*
 * IntentService that handles each alarm forwarded by ReminderReceiver on a worker thread. It looks
 * the reminder up by the Id carried in the intent type, posts a notification and then schedules
 * the reminder's alarms again. The notification uses lights, optional sound and vibration, and
 * text prefixed by dose or refill wording. Tapping it opens ReminderActivity. A ManagedException
 * or NullReferenceException raised while posting is reported to Raygun in the background instead
 * of ending the service.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Net;
using Android.Graphics;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Repositories;
using AldeNix.Core.Extensions;
using Mindscape.Raygun4Net;

namespace AldeNix.PocketReminders
{
    [Service]
    public class ReminderService : IntentService
    {
        public const string ACTION_REFILL = "com.elvetec.reminders.refill_reminder";
        public const string ACTION_DOSE = "com.elvetec.reminders.dose_reminder";

        ReminderService(string name) {}

        /// <summary>
        /// Android creates the service through this parameterless constructor; the name is given to
        /// the IntentService worker thread.
        /// </summary>
        public ReminderService() : base("ReminderService") { }

        protected override void OnHandleIntent(Intent intent) {
            var reminder = GetReminder(intent);
            // Called even when the reminder is null; PostNotification then reports the error and
            // posts nothing.
            PostNotification(reminder, intent.Action);
            if (reminder != null)
                ScheduleNextAlarm(reminder);
        }

        Reminder GetReminder(Intent intent)
        {
            return ReminderRepository.i.GetReminderWithId(intent.Type);
        }

        void PostNotification(Reminder reminder, string action)
        {
            try
            {
                if (reminder == null)
                    throw new ManagedException ("Reminder: null (ReminderService: 55)");

                var builder = new NotificationCompat.Builder(this)
                .SetAutoCancel(true)
                .SetDefaults((int)NotificationDefaults.Lights)
                .SetSmallIcon(Resource.Drawable.logo)
                .SetLargeIcon(BitmapFactory.DecodeResource(Resources, Resource.Drawable.logo));

                if (reminder.HasNotificationSound)
                {
                    if(reminder.NotificationSound == null)
                        throw new ManagedException ("Notification Sound: null (ReminderService: 66)");
                    builder.SetSound(Uri.Parse(reminder.NotificationSound));
                }

                if (reminder.ShouldVibrate)
                    builder.SetVibrate(new long[] { 0, 500 });
                else
                    builder.SetVibrate(new long[] { 0, 0 });


                var description = GetDescription(action);
                builder.SetContentTitle("ElveTec")
                .SetContentText (description + reminder.Title)
                .SetTicker (description + reminder.Title);

                var intentToRun = new Intent (this, typeof(ReminderActivity));
                // Request code 0 with flags 0, so every notification reuses one PendingIntent that
                // opens the list.
                builder.SetContentIntent (PendingIntent.GetActivity (this, 0, intentToRun, 0));

                var notificationManager = (NotificationManager)GetSystemService (NotificationService);
                if(notificationManager == null)
                    throw new ManagedException ("Notification Manager null (ReminderService: 91)");

                // Fixed id 1, so a newer reminder replaces the shown one, and ReminderActivity
                // cancels it by the same id.
                notificationManager.Notify (1, builder.Build ());          
            }
            catch (ManagedException e)
            {
                RaygunClient.Current.SendInBackground(e);
            }
            catch (System.NullReferenceException e)
            {
                RaygunClient.Current.SendInBackground("Unmanaged NullPointerException in ReminderService.", e);
            }

        }

        void ScheduleNextAlarm (Reminder reminder)
        {
            ReminderReceiver.ScheduleReminder (this, reminder);
        }

        string GetDescription(string action)
        {
            // An unknown action yields an empty prefix, leaving the text as the title alone.
            if (action == ACTION_DOSE)
                return "Dose reminder for ";
            else if (action == ACTION_REFILL)
                return "Refill reminder for ";
            else
                return string.Empty;
        }
    }
}
