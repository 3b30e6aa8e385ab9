using System;

namespace AldeNix.Core.Extensions
{
    /// <summary>
    /// An error the app raises (and reports) on purpose, as opposed to one thrown by the runtime.
    /// </summary>
    public class ManagedException : Exception
    {
        public ManagedException(string message) : base(message)
        {
        }

        public ManagedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
