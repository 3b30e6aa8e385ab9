/*
 * Wraps the shared fastJson serializer so that a message or a sequence of messages can be turned
 * into JSON text, and JSON text parsed back into a typed object.
 */
using RalsaNexBusiness.fastJson;
using System.Collections.Generic;
using AldeNix.PocketMessaging.BasicMessages;

namespace AldeNix.Core.Extensions
{
	public static class Json
	{
		public static string ToJson(this Message @this)
		{
			return JSON.Instance.ToJSON(@this, false, false,true,false);
		}

		public static string ToJson(this IEnumerable<Message> @this)
		{
			return JSON.Instance.ToJSON(@this, false, false, true,false);
		}

		public static T Parse<T>(string json) where T : class
		{
			return JSON.Instance.ToObject<T>(json);
		}
	}
}
