/*
 * Hosts the reminder list screen. On creation it logs a page view, clears the notification posted
 * under id 1 and adds a ReminderListFragment only when the content container is empty, so a
 * restored fragment is not stacked under a new one. The fragment calls back into RetrieveAll, Save
 * and Edit. The first two go through the shared ReminderRepository instance, and Edit opens
 * ReminderDetailsActivity with the reminder's Id as an extra.
 */
using Android.App;
using Android.OS;
using AldeNix.Mixpanel;
using Java.Util;
using System.Collections.Generic;
using Android.Content;
using RalsaNexBusiness.Persistence;
using Android.Widget;
using AldeNix.Core;
using RalsaNexBusiness.Extensions;
using RalsaNexBusiness.Repositories;
using Android.Support.V4.App;

namespace AldeNix.PocketReminders
{
    [Activity]
    public class ReminderActivity : NavDrawerActivity
    {
        public const string ARG_REMINDER_ID = "arg_reminder_id";

        ReminderRepository reminderRepository;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            MixpanelService.Track(new MixpanelPageViewEvent("Medication Reminders", "Listing"), this);
            RemoveNotification();
            // Set before the list fragment resumes, because the fragment's OnResume calls
            // RetrieveAll, which reads this field.
            reminderRepository = ReminderRepository.i;

            if (!HasContent())
            {
                SupportFragmentManager.BeginTransaction()
                    .Add(Resource.Id.fragment_content, new ReminderListFragment(), "list").Commit();
            }
        }

		protected override void OnResume()
		{
            base.OnResume();
            Navigation.SetCheckedItem(Resource.Id.nav_reminders);
		}

        /// <summary>
        /// Id 1 is the id ReminderService passes to Notify, so opening this screen dismisses a
        /// pending dose or refill notification.
        /// </summary>
        void RemoveNotification()
        {
            ((NotificationManager)GetSystemService(NotificationService)).Cancel(1);
        }

        bool HasContent()
        {
            return SupportFragmentManager.FindFragmentById(Resource.Id.fragment_content) != null;
        }

        public void Edit(Reminder reminder)
        {
            var intent = new Intent(this, typeof(ReminderDetailsActivity));
            // Only the Id travels in the intent, not the reminder object itself.
            intent.PutExtra(ARG_REMINDER_ID, reminder.Id);
            StartActivity(intent);
        }

        public List<Reminder> RetrieveAll()
        {
            return reminderRepository.List();
        }

        public void Save(Reminder reminder)
        {
            reminderRepository.Put(reminder);
        }
    }
}
