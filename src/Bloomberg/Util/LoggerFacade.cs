using System;
using System.Diagnostics;

namespace Bloomberg.Util
{
    /// <summary>
    /// Writes the library's log lines to Trace.
    /// </summary>
    public static class LoggerFacade
    {
        /// <summary>
        /// Writes the message; never throws.
        /// </summary>
        public static void SafeWrite(TraceLevel level, string message)
        {
            SafeWrite(level, message, null);
        }

        /// <summary>
        /// Writes the message and the exception; never throws.
        /// </summary>
        public static void SafeWrite(TraceLevel level, string message, Exception exception)
        {
            try
            {
                Trace.WriteLine(exception == null ? message : message + " " + exception, level.ToString());
            }
            catch (Exception)
            {
            }
        }
    }
}
