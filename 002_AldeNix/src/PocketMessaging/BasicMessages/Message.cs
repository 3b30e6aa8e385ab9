/*
 * A plain message record with public fields for serialization. The string constructor reads the
 * date with DateTime.Parse, which throws on text it cannot parse.
 */
using System;

namespace AldeNix.PocketMessaging.BasicMessages
{
	public class Message
	{
		public string sender;
		public string subject;
		public DateTime send_date;
		public string content;

		public Message()
		{
		}

		public Message(string sender, string subject, string send_date, string content)
		{
			this.sender = sender;
			this.subject = subject;
			this.send_date = DateTime.Parse(send_date);
			this.content = content;
		}
	}
}
