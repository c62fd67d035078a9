// Stand-in for the Office add-in's native imports (Bloomberg.Util.BofaddinImports): the metric goes to Trace,
// and the sign-in header comes from the environment, as no add-in or sign-in service runs here.
using System;
using System.Diagnostics;

namespace Bloomberg.Util
{
    /// <summary>
    /// The add-in's native calls.
    /// </summary>
    public static class BofaddinImports
    {
        /// <summary>
        /// Hands the metering tail to the add-in: writes "OscarMetric: tail" to Trace.
        /// </summary>
        public static void SendOscarMetric(string tail)
        {
            Trace.WriteLine("OscarMetric: " + tail);
        }

        /// <summary>
        /// Gives the sign-in header for the application: BOF_TC_AUTHORIZATION, empty when unset.
        /// </summary>
        public static string GetTCAuthorizationHeader(string application)
        {
            return Environment.GetEnvironmentVariable("BOF_TC_AUTHORIZATION") ?? string.Empty;
        }
    }
}
