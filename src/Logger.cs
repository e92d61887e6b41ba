/*
 * Writes prefixed log lines to the console only when the environment variable
 * AZ_AUTH_MAP_ENABLE_LOG equals "1". Every public method consults CheckPermissions, which reads
 * the variable once and caches the answer in two static fields for the rest of the process.
 */
using System;

namespace Amazon.Auth.Map
{
    public static class Logger
    {
        public static void Debug(string message)
        {
            if (CheckPermissions())
                Console.WriteLine($"DEBUG: {message}");
        }
        public static void Info(string message)
        {
            if (CheckPermissions())
                Console.WriteLine($"   INFO: {message}");
        }
        public static void Error(string message)
        {
            if (CheckPermissions())
                Console.WriteLine($"  ERROR: {message}");
        }

        /// <summary>
        /// Unless includeStackTrace is true, the stack trace is replaced by "[omitted]", so only
        /// the exception message is printed.
        /// </summary>
        public static void DebugForExc(string message, Exception exc, bool includeStackTrace = false)
        {
            if (CheckPermissions())
                Console.WriteLine($"DEBUG: {message}; Exception={exc.Message}; StackTrace:{System.Environment.NewLine}{(includeStackTrace ? exc.StackTrace : "[omitted]")}");
        }
        public static void ErrorForExc(string message, Exception exc, bool includeStackTrace = false)
        {
            if (CheckPermissions())
                Console.WriteLine($"  ERROR: {message}; Exception={exc.Message}; StackTrace:{System.Environment.NewLine}{(includeStackTrace ? exc.StackTrace : "[omitted]")}");
        }

        private static bool _checkedEnvVar = false;
        private static bool? _loggingEnabled = null;
        /// <summary>
        /// _checkedEnvVar is set before the read, so a failed read is not retried; _loggingEnabled
        /// then stays null and GetValueOrDefault turns it into false. Any value other than exactly
        /// "1", such as "true" or an unset variable, also disables logging.
        /// </summary>
        private static bool CheckPermissions()
        {
            if (!_checkedEnvVar)
            {
                _checkedEnvVar = true;
                try
                {
                    string envValue = System.Environment.GetEnvironmentVariable("AZ_AUTH_MAP_ENABLE_LOG");
                    if (envValue == "1")
                        _loggingEnabled = true;
                    else
                        _loggingEnabled = false;
                }
                catch (Exception)
                {
                }
            }

            return _loggingEnabled.GetValueOrDefault(false);
        }
    }
}
