/*
 * Schedules reminder alarms and reacts when they fire. Each reminder gets two one-shot RtcWakeup
 * alarms, dose and refill, as broadcasts back to this receiver. Their intents carry the action,
 * with the reminder Id in the MIME type field. A fired dose or refill action is forwarded to
 * ReminderService, and any other action reschedules every stored reminder. Cancelling rebuilds the
 * same PendingIntents so AlarmManager can match them.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.Extensions;

namespace AldeNix.PocketReminders
{
    [BroadcastReceiver]
    [IntentFilter(new []{ Intent.ActionBootCompleted, ReminderService.ACTION_DOSE, ReminderService.ACTION_REFILL})]
    public class ReminderReceiver : BroadcastReceiver
    {
        // Request codes shared by all reminders. PendingIntents still differ per reminder because
        // the intent's type holds the reminder Id.
        public const int DOSE_PI_ID = 0;
        public const int REFILL_PI_ID = 1;

        public override void OnReceive(Context context, Intent intent)
        {
            var action = intent.Action;
            if (action == ReminderService.ACTION_DOSE || action == ReminderService.ACTION_REFILL)
            {
                var intentToSend = new Intent(context, typeof(ReminderService));
                // The type carries the reminder Id, which the service uses to look the reminder
                // up.
                intentToSend.SetType(intent.Type);
                intentToSend.SetAction(action);

                context.StartService(intentToSend);
            }
            else
            {
                //on boot, reschedule all stored alarms
                var reminders = ReminderRepository.i.List();
                reminders.ForEach(x => ScheduleReminder(context, x));
            }
        }

        public static bool ScheduleReminder(Context context, Reminder reminder)
        {
            // The non-short-circuit | always schedules the refill too. Example: past dose and
            // future refill give false | true = true, so the result is true when at least one
            // alarm was set.
            return ScheduleDose(context, reminder) | ScheduleRefill(context, reminder);
        }

        static bool ScheduleDose(Context context, Reminder reminder)
        {
            var pi = GetPendingIntentWithAction(context, reminder, DOSE_PI_ID, ReminderService.ACTION_DOSE);
            var time = reminder.NextDose;
            return ScheduleAlarm(context, time, pi);
        }

        static bool ScheduleRefill(Context context, Reminder reminder)
        {
            var pi = GetPendingIntentWithAction(context, reminder, REFILL_PI_ID, ReminderService.ACTION_REFILL);
            var time = reminder.NextRefill;
            return ScheduleAlarm(context, time, pi);
        }

        static bool ScheduleAlarm(Context context, System.DateTime time, PendingIntent pi)
        {
            var manager = AlarmManager.FromContext(context);
            // A time that IsInTheFuture rejects sets no alarm, so a reminder with both times past
            // gets none.
            if (time.IsInTheFuture())
            {
                // RtcWakeup wakes the device and takes wall-clock epoch milliseconds, hence the
                // conversion to UTC first.
                manager.Set(AlarmType.RtcWakeup, time.ToUniversalTime().ToJavaTimeInMillis(), pi);
                return true;
            }
            return false;
        }

        public static void CancelAll(Context context, Reminder reminder)
        {
            CancelDose(context, reminder);
            CancelRefill(context, reminder);
        }

        // Cancel matches by an equal PendingIntent, so the request code, type and action here must
        // match those used in ScheduleDose.
        static void CancelDose(Context context, Reminder reminder)
        {
            var manager = AlarmManager.FromContext(context);
            var pi = GetPendingIntentWithAction(context, reminder, DOSE_PI_ID, ReminderService.ACTION_DOSE);
            manager.Cancel(pi);
        }

        static void CancelRefill(Context context, Reminder reminder)
        {
            var manager = AlarmManager.FromContext(context);
            var pi = GetPendingIntentWithAction(context, reminder, REFILL_PI_ID, ReminderService.ACTION_REFILL);
            manager.Cancel(pi);
        }

        static PendingIntent GetPendingIntentWithAction(Context context, Reminder reminder, int id, string action)
        {
            var intentToSend = new Intent(context, typeof(ReminderReceiver));
            // SetType is used to carry the reminder Id, not a real MIME type.
            intentToSend.SetType(reminder.Id);
            intentToSend.SetAction(action);
            // With flags 0 an equal PendingIntent is reused, and setting an alarm for it replaces
            // that PendingIntent's earlier alarm.
            return PendingIntent.GetBroadcast(context, id, intentToSend, 0);
        }
    }
}
