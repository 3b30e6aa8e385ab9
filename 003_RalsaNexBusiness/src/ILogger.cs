/*
 * Logging contract with error, debug and info levels, each offered as a plain message, a tagged
 * message, or a tagged format string with arguments.
 */
namespace RalsaNexBusiness
{
	public interface ILogger
	{
		void Error(string error);

		void Error(string tag, string error);

		void Error(string tag, string errorFormat, params object[] objects);

		void Debug(string msg);

		void Debug(string tag, string msg);

		void Debug(string tag, string msgFormat, params object[] objects);

		void Info(string msg);

		void Info(string tag, string msg);

		void Info(string tag, string msgFormat, params object[] objects);
	}
}
