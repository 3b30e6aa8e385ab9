/*
 * Models a medication reminder: a list of daily dose times, a refill schedule and notification
 * options. A string Id alone decides equality and hashing. NextDose and NextRefill are recomputed
 * from the current clock on every read. The copy constructor builds a new Schedule list and new
 * DoseReminder and RefillReminder objects from those of the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaNexBusiness.Persistence;

namespace RalsaNexBusiness.Persistence
{
	public class Reminder
	{
		public Reminder () : this(Guid.NewGuid().ToString())
		{
		}

		public Reminder(string id)
		{
			Id = id;
			Schedule = new List<DoseReminder>();
			Refill = new RefillReminder();
		}

		public Reminder(Reminder clone)
		{
			Id = clone.Id;
			ShouldVibrate = clone.ShouldVibrate;
			Title = clone.Title;
			NotificationSound = clone.NotificationSound;
			Refill = new RefillReminder(clone.Refill);

			Schedule = new List<DoseReminder>();
			clone.Schedule.ForEach(x => Schedule.Add(new DoseReminder(x)));
		}

		public bool ShouldVibrate { get; set; }

		public string Title { get; set; }

		public string NotificationSound { get; set; }

		public bool HasNotificationSound {
			get { return !string.IsNullOrWhiteSpace(NotificationSound); }
		}

		public string Frequency {
			get { 
				if(Schedule.Count == 0)
					return "No schedule set";
				if (Schedule.Count == 1)
					return Schedule.Count + " time, Daily";
				return Schedule.Count + " times, Daily";
			}
		}

		public string Id { get; set; }

		public List<DoseReminder> Schedule { get; set; }

		public DateTime NextDose {
			get { return CalculateDosageTime(); }
		}

		public RefillReminder Refill { get; set; }

		public DateTime NextRefill {
			get { return CalculateRefillTime(); }
		}


		private DateTime CalculateDosageTime ()
		{
			if (!Schedule.Any (x => x.IsEnabled))
				return new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Local);

			// Reading NextDose also reorders Schedule by minute of day and replaces the list
			// instance.
			Schedule = Schedule.OrderBy (x => (x.Hour * 60) + x.Minute).ToList ();
			var now = DateTime.Now;
			var minutesNow = (now.Hour * 60) + now.Minute;
			foreach (var reminder in Schedule) {
				if(!reminder.IsEnabled)
					continue;

				var minutesOfReminder = (reminder.Hour * 60) + reminder.Minute;
				// Only strictly later doses count. With doses at 08:00 and 20:00, 14:30 gives
				// today at 20:00, while 20:00 or 21:00 falls through to tomorrow at 08:00 below.
				if (minutesOfReminder > minutesNow) {
					return new DateTime (now.Year, now.Month, now.Day, reminder.Hour, reminder.Minute, 0, 0, DateTimeKind.Local);
				}
			}
			var firstEnabled = Schedule.First (x => x.IsEnabled);
			return new DateTime (now.Year, now.Month, now.Day, firstEnabled.Hour, firstEnabled.Minute, 0, 0, DateTimeKind.Local).AddDays (1);
		}

		private DateTime CalculateRefillTime()
		{
			// With 30 doses per refill at 2 per day, this gives 15 days. If the refill started 10
			// days ago, the result is 5 days from today at the refill hour and minute.
			var timeBetweenRefills = Refill.DosesPerRefill / Refill.DosesPerDay;

			var daysPassed = (DateTime.Today - Refill.GetStartedOnDate ()).Days;
			var daysToAdd = timeBetweenRefills - daysPassed;
			return DateTime.Today.AddDays (daysToAdd).AddHours (Refill.Hour).AddMinutes (Refill.Minute);
		}

		public override bool Equals (object obj)
		{
			if (obj == null) return false;
			
			if (obj is Reminder)
			{
				var inst = (Reminder)obj;
				return inst.Id.Equals (Id);
			}

			return false;
		}

		public override int GetHashCode ()
		{
		    return Id.GetHashCode();
		}
	}
}
