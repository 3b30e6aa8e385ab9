/*
 * Shows the stored messages in a list with swipe-to-refresh, deletion of selected items, and tap
 * to open details. Taps index the view model's list by the adapter position. A refresh starts
 * SyncService for messages, and when the sync result arrives the list is reloaded from preferences
 * and the message notification is cleared.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Views.Animations;
using Android.OS;
using Android.Support.V4.Widget;
using AldeNix.Core;
using AldeNix.Mixpanel;
using AldeNix.Core.ViewModels;
using AldeNix.PocketSync;

namespace AldeNix.PocketMessaging.BasicMessages
{
	[Activity (Label = "MessageActivity", ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation|Android.Content.PM.ConfigChanges.KeyboardHidden, ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait)]			
	public class MessagesActivity : NavDrawerActivity<MessageViewModel>
	{
		private ListView listView;
		private MessageListItemAdapter adapter;
		private SwipeRefreshLayout swipeRefresher;

		public MessagesActivity ()
		{
		}

		protected override int SelectedNavDrawerItem
		{
			get
			{
				return Resource.Id.mi_messages;
			}
		}
	
		protected override void OnCreate (Android.OS.Bundle bundle)
		{
			base.OnCreate (bundle);
			MixpanelService.Track(new MixpanelPageViewEvent("Messages","List"), this);

			SetContentView (Resource.Layout.messages_list_layout);

			// These setup steps look up views, so they must come after SetContentView.
			SetupDeletion ();
			SetupSwipeRefreshLayout ();
			SetupListView();
			CancelNotifications ();
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			// Hands the adapter the view model's list again each time the screen returns to the
			// foreground.
			adapter.SwapList (_viewModel.messages);
			CancelNotifications ();
		}

		private void SetupListView()
		{
			listView = FindViewById<ListView> (Resource.Id.lv_messages);
			adapter = new MessageListItemAdapter (this, _viewModel.messages);
			listView.Adapter = adapter;
			listView.ItemClick += OnListItemClicked;
		}

		private void OnListItemClicked(object sender, AdapterView.ItemClickEventArgs args)
		{
			MessageDetailsActivity.Show (this, _viewModel.messages [args.Position]);
		}

		private void SetupDeletion()
		{
			var deleteButton = FindViewById<ImageButton> (Resource.Id.imgbtn_delete);
			deleteButton.Click += OnDeleteButtonClick;
		}

		public void OnDeleteButtonClick(object sender, EventArgs e)
		{
			adapter.RemoveSelectedItems ();
			// Selected messages leave the adapter first; the remaining items then replace both the
			// view model's list and the stored JSON.
			_viewModel.ReplaceMessages (adapter.GetItems ());
		}

		private void SetupSwipeRefreshLayout()
		{
			swipeRefresher = FindViewById<SwipeRefreshLayout> (Resource.Id.message_list_refresher);
			swipeRefresher.Refresh += SendRefreshRequest;
		}

		private void SendRefreshRequest(object sender, EventArgs e)
		{
			var service = new Intent(this, typeof(SyncService));
			service.PutExtra (SyncExtras.HIDE_PROGRESS, 0);
			service.SetAction (SyncAction.SYNC_MESSAGES);
			this.StartService (service);
		}
			
		public override void OnSyncResult (Intent syncIntent)
		{
			base.OnSyncResult (syncIntent);
			FinishRefresh ();
			CancelNotifications ();
		}

		public void FinishRefresh()
		{
			// Reloading from preferences picks up messages the downloader saved and sorts them
			// newest first again.
			swipeRefresher.Refreshing = false;
			_viewModel.InitializeMessages ();
			adapter.SwapList (_viewModel.messages);
		}

		private void CancelNotifications()
		{
			var notificationManager = GetSystemService (Context.NotificationService) as NotificationManager;
			// The tag and id match the ones MessageDownloader uses when it posts the notification.
			if (notificationManager != null)
				notificationManager.Cancel ("com.elvetec.messaging.basicnotification", 0);
		}
	}
}
