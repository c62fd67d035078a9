// Stand-in for the terminal's local proxy settings (Bloomberg.SmartClient.RemoteServices.SmartHost):
// the proxy's address comes from the environment.
using System;

namespace Bloomberg.SmartClient.RemoteServices
{
    /// <summary>
    /// The terminal's smart host.
    /// </summary>
    public static class SmartHost
    {
        /// <summary>
        /// The terminal's proxies.
        /// </summary>
        public static class ProxyUrls
        {
            /// <summary>
            /// The local proxy's address: SMARTHOST_PROXY, null when unset.
            /// </summary>
            public static string HFN
            {
                get { return Environment.GetEnvironmentVariable("SMARTHOST_PROXY"); }
            }
        }
    }
}
