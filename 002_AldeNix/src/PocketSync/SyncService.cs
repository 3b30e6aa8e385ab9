/*
 * An IntentService that runs sync jobs chosen by the intent action and sends the combined result
 * as an ordered broadcast. It then cancels any pending sync alarm and sets a one-shot alarm 30
 * minutes ahead. When that alarm fires, SyncAlarmReceiver starts the service again with SYNC_ALL,
 * so every run schedules the next one. Order matters in OnHandleIntent. The logger must be
 * resolved before QueueSyncActions, which logs through it. alarmIntent must be built before the
 * cancel and schedule steps, which both match on it.
 */
using Android.App;
using Android.Content;
using Android.OS;
using RalsaNexBusiness;
using RalsaNexBusiness.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeNix.PocketSync
{
	[Service]
	class SyncService : IntentService
	{
		/// <summary>
		/// Shared prefix for the service name and for every action and extra string used here and
		/// by the receiver.
		/// </summary>
		public const string PKG_NAME = "com.elvetec.sync.";

		private ILogger _logger;

		private AlarmManager almMgr;
		Intent alarmIntent;

		private Queue<Func<string>> syncTasks;

		public SyncService() : base(PKG_NAME + "SyncService") { }

		protected override void OnHandleIntent(Intent intent)
		{	
			_logger = TinyIoCContainer.Current.Resolve<ILogger>();

			syncTasks = QueueSyncActions(intent.Action);
			var result = RunSyncTasks();

			BroadcastResult(result, intent);	

			alarmIntent = new Intent(this, typeof(SyncAlarmReceiver)).SetAction(PKG_NAME + "SYNC_ALARM");
			almMgr = (AlarmManager)GetSystemService(Context.AlarmService);
			CancelCurrentAlarm();
			ScheduleNextRefresh();
		}

		public Queue<Func<string>> QueueSyncActions(string action)
		{
			var tasks = new Queue<Func<string>>();

			// SYNC_ALL queues company first, then messages. An action that matches nothing leaves
			// the queue empty.
			var syncAll = action == PKG_NAME + "SYNC_ALL";

			if (action == PKG_NAME + "SYNC_COMPANY" || syncAll)
			{
				_logger.Debug("Sync", "Queueing company sync");
				tasks.Enqueue(SyncTasks.SyncCompany);
			}

			if (action == PKG_NAME + "SYNC_MESSAGES" || syncAll)
			{
				_logger.Debug("Sync", "Queueing messages sync");
				tasks.Enqueue(SyncTasks.SyncMessages);
			}

			return tasks;
		}

		private string RunSyncTasks()
		{
			// With exactly one task, its own result string is returned unchanged.
			if (syncTasks.Count == 1)
			{
				// First() reads the head without dequeuing it, and the second First() call names
				// that same task for the log.
				var result = syncTasks.First().Invoke();
				_logger.Debug("Sync", syncTasks.First().Method.Name + ": " + result);
				return result;
			}

			// With zero tasks the loop is skipped and SYNC_SUCCESS is returned. With two tasks,
			// both always run, and any SYNC_FAILED makes the overall result SYNC_FAILED. For
			// example, company succeeds and messages fails, so the result is SYNC_FAILED.
			var firstResult = PKG_NAME + "SYNC_SUCCESS";
			foreach (var task in syncTasks)
			{
				var result = task.Invoke();
				_logger.Debug("Sync", task.Method.Name + ": " + result);
				if (result == PKG_NAME + "SYNC_FAILED")
				{
					firstResult = PKG_NAME + "SYNC_FAILED";
				}
			}
			
			return firstResult;
		}

		private void BroadcastResult(string result, Intent intent)
		{
			var broadcast = new Intent();
			// The result string itself becomes the broadcast action, so receivers filter on the
			// success or failure action.
			broadcast.SetAction(result);

			// The request's SHOW_TOAST and HIDE_PROGRESS extras are passed on as presence flags.
			// Their value is always 0.
			if (intent.HasExtra(PKG_NAME + "SHOW_TOAST"))
			{
				broadcast.PutExtra(PKG_NAME + "SHOW_TOAST", 0);
			}
			if (intent.HasExtra(PKG_NAME + "HIDE_PROGRESS"))
			{
				broadcast.PutExtra(PKG_NAME + "HIDE_PROGRESS", 0);
			}
			SendOrderedBroadcast(broadcast, null);
		}

		void CancelCurrentAlarm()
		{
			// NoCreate returns null instead of creating a PendingIntent when none matches this
			// intent with request code 0.
			var alarmSet = (PendingIntent.GetBroadcast(this, 0, alarmIntent, PendingIntentFlags.NoCreate ) != null);
			if (alarmSet)
			{
				PendingIntent.GetBroadcast(this, 0, alarmIntent, PendingIntentFlags.NoCreate).Cancel();
				alarmSet = (PendingIntent.GetBroadcast(this, 0, alarmIntent, PendingIntentFlags.NoCreate) != null);
			}
		}

		void ScheduleNextRefresh()
		{
			var pending = PendingIntent.GetBroadcast(this, 0, alarmIntent, PendingIntentFlags.OneShot);
			// Now plus 30 minutes, converted to UTC for the alarm's wall-clock time. Rtc alarms do
			// not wake the device.
			var refreshTime = DateTime.Now.AddMinutes(30).ToUniversalTime().ToJavaTimeInMillis();

			#pragma warning disable CS0618 // Type or member is obsolete
			almMgr.Set(AlarmType.Rtc, refreshTime, pending);
			#pragma warning restore CS0618 // Type or member is obsolete
		}
	}

	[BroadcastReceiver]
	[IntentFilter(new[] { SyncService.PKG_NAME + "SYNC_ALARM" })]
	public class SyncAlarmReceiver : BroadcastReceiver
	{
		// Fired by the SYNC_ALARM action that ScheduleNextRefresh sets. It always asks for a full
		// sync.
		public override void OnReceive(Context context, Intent intent)
		{
			Intent i = new Intent(context, typeof(SyncService));
			i.SetAction(SyncService.PKG_NAME + "SYNC_ALL");
			context.StartService(i);
		}
	}
}
