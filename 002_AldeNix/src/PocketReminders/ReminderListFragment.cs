/*
 * List screen inside ReminderActivity. It holds the host cast to ReminderActivity from OnAttach to
 * OnDetach and uses it to load, save and open reminders. Each resume builds a fresh adapter from
 * RetrieveAll, so changes made in the details screen show on return. The add button and a row tap
 * both save the reminder first and then open the details screen.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using AldeNix.Mixpanel;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using AldeNix.Core.Extensions;
using Android.Content;
using Android.Content.Res;
using RalsaNexBusiness.Persistence;
using RalsaNexBusiness.Repositories;
using RalsaNexBusiness.Extensions;

namespace AldeNix.PocketReminders
{
    public class ReminderListFragment : Android.Support.V4.App.ListFragment
    {
        ReminderActivity context;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.ReminderListFragment, null);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Starts with an empty adapter; OnResume replaces it with a filled one.
            var adapter = new ReminderAdapter(Activity);
            ListAdapter = adapter;

            view.FindViewById(Resource.Id.add_button).Click += (s, e) =>
            {
                MixpanelService.Track(new MixpanelPageViewEvent("Medication Reminders", "Edit Pill Reminder"), Context);
                var reminder = new Reminder ();
                Edit(reminder);
            };
        }

        public override void OnResume()
        {
            base.OnResume();
            var adapter = new ReminderAdapter(Activity);
            context.RetrieveAll().ForEach(r => adapter.Add(r));
            ListAdapter = adapter;
        }

        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
            // The explicit cast throws InvalidCastException if the fragment is hosted by any other
            // activity.
            context = (ReminderActivity)activity;
        }

        public override void OnDetach()
        {
            base.OnDetach();
            context = null;
        }

        public override void OnListItemClick(ListView list, View view, int position, long id)
        {
            base.OnListItemClick(list, view, position, id);
            // Reads the current adapter from the list rather than a field, because OnResume
            // replaces it each time.
            var adapter = list.Adapter.As<ReminderAdapter>();
            Edit(adapter.GetItem(position));
        }

        void Edit(Reminder reminder)
        {
            // A blank reminder from the add button is stored here before the details screen opens
            // with only its Id.
            context.Save(reminder);
            context.Edit(reminder);
        }
    }
}
