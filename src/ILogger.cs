using System;

namespace Amazon.Auth.Map
{
    /// <summary>
    /// A log handed in by the calling application.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Writes a message with the exception that caused it.
        /// </summary>
        void WriteLog(string message, Exception exception);

        /// <summary>
        /// Writes a message built from a composite format string.
        /// </summary>
        void WriteLog(string format, params object[] args);

        /// <summary>
        /// Writes an exception with a message.
        /// </summary>
        void WriteLog(Exception exception, string message);
    }
}
