/*
 * Converts stored JSON arrays into Message objects and appends new messages to a stored list.
 */
using System.Collections.Generic;
using System.Net.Http;
using AldeNix.Core.Extensions;
using RalsaNexBusiness.fastJson;

namespace AldeNix.PocketMessaging.BasicMessages
{
	public class MessageHelper
	{
		public MessageHelper ()
		{
		}

		public static List<Message> DeserializeMessages(string json)
		{
			var messages = new List<Message> ();
			// Text that does not parse to a JSON array yields an empty list. Each element must be
			// an object with all four keys holding non-null values, or the cast, the lookup or
			// ToString throws.
			var parsed = JSON.Instance.Parse (json) as List<object>;
			if (parsed == null)
				return messages;
			foreach (Dictionary<string, object> item in parsed)
			{
				var message = new Message (item["sender"].ToString(), item["subject"].ToString(),
					item["send_date"].ToString(), item["content"].ToString ());
				messages.Add (message);
			}

			return messages;
		}

		public static List<Message> CombineMessages(string oldMessages, List<Message> newMessages)
		{
			var allMessages = MessageHelper.DeserializeMessages (oldMessages);
			allMessages.AddRange (newMessages);

			return allMessages;
		}
	}
}
