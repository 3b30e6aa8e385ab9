/*
 * Holds the messages shown to the user. They are loaded from the JSON kept in preferences and
 * sorted newest first, and replacing the list writes it back to the same preference, so the list
 * and the stored JSON stay in step.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaNexBusiness.Preferences;
using RalsaNexBusiness.fastJson;
using RalsaNexBusiness;
using AldeNix.PocketMessaging.BasicMessages;
using System.Linq.Expressions;
using AldeNix.Core.Extensions;

namespace AldeNix.Core.ViewModels
{
	public class MessageViewModel: BaseViewModel
	{
		private readonly IPreferences _sharedPrefs;
		private readonly ILogger _logger;

		public List<Message> messages;

		public MessageViewModel (IPreferences preferences, ILogger logger)
		{
			_sharedPrefs = preferences;
			_logger = logger;
			InitializeMessages ();
			_logger.Debug ("Messages VM", messages.ToString ());
			// Writes the sorted list back, so the stored JSON is also kept newest first.
			_sharedPrefs.MessageJson = messages.ToJson ();
		}

		public void InitializeMessages()
		{
			messages = MessageHelper.DeserializeMessages (_sharedPrefs.MessageJson).OrderByDescending(m => m.send_date).ToList();
		}

		public void ReplaceMessages(IList<Message> newMessages)
		{
			// Keeps the caller's order; only InitializeMessages sorts.
			messages = newMessages.ToList ();
			_sharedPrefs.MessageJson = newMessages.ToJson ();
		}
	}
}
