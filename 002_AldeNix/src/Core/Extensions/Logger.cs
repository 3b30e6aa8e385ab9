/*
 * Writes to Android's Log at three levels, each taking a message under the default tag, a tag and
 * message, or a tag with a format and arguments. The shared instance i uses the "ralsanex" tag.
 */
using RalsaNexBusiness;
using Android.Util;

namespace AldeNix.Core.Extensions
{
	public class Logger : ILogger{
		public static readonly Logger i = new Logger("ralsanex");
		public readonly string DefaultTag;
		
		public Logger(string defaultTag){
			DefaultTag = defaultTag;
		}

		public void Error(string error){
			Log.Error(DefaultTag, error);
		}

		public void Error(string tag, string error){
			Log.Error(tag, error);
		}

		/// <summary>
		/// The format and arguments go to Log's formatting overload, which builds the message from
		/// them.
		/// </summary>
		public void Error(string tag, string errorFormat, params object[]objects){
			Log.Error(tag, errorFormat, objects);
		}

		public void Debug(string msg){
			Log.Debug(DefaultTag, msg);
		}

		public void Debug(string tag, string error){
			Log.Debug(tag, error);
		}

		public void Debug(string tag, string msgFormat, params object[]objects){
			Log.Debug(tag, msgFormat, objects);
		}

		public void Info(string msg){
			Log.Info(DefaultTag, msg);
		}

		public void Info(string tag, string error){
			Log.Info(tag, error);
		}

		public void Info(string tag, string msgFormat, params object[]objects){
			Log.Info(tag, msgFormat, objects);
		}
	}
}
