namespace Bloomberg.Util
{
    /// <summary>
    /// The API's switches in the current user's Bloomberg L.P. key.
    /// </summary>
    public static class ApiRegistrySettings
    {
        private const string OFC = "OFC";

        /// <summary>
        /// Gets the named value of the section's key as text; null when it is not there.
        /// </summary>
        public static string GetKey(string section, string name)
        {
            using (IRegistryKey root = BaseRegistryKey.GetBlpRegistryRoot())
            using (IRegistryKey key = root.OpenKey(section, false))
            {
                object value = key.GetValue(name);
                return value == null ? null : value.ToString();
            }
        }

        /// <summary>
        /// Whether metering also pings the API.
        /// </summary>
        public static bool IsEnabledForBlpapiPingMetrics
        {
            get { return GetKey(OFC, "IS_ENABLED_FOR_BLPAPI_PING_METRICS") == "1"; }
        }

        /// <summary>
        /// Whether UI metrics go to the tracker instead of the GraphQL gateway.
        /// </summary>
        public static bool DisabledForMetricsViaGql
        {
            get { return GetKey(OFC, "DISABLED_FOR_METRICS_VIA_GQL") == "1"; }
        }
    }

    /// <summary>
    /// The Office Tools settings in the registry.
    /// </summary>
    public static class RegistrySettings
    {
        /// <summary>
        /// The Office Tools version.
        /// </summary>
        public static readonly RegistrySetting OTVersion = new RegistrySetting("Office Tools", "OTVersion");
    }

    /// <summary>
    /// One value of the current user's Bloomberg L.P. key.
    /// </summary>
    public class RegistrySetting
    {
        private readonly string _section;
        private readonly string _name;

        /// <summary>
        /// Names the value.
        /// </summary>
        public RegistrySetting(string section, string name)
        {
            _section = section;
            _name = name;
        }

        /// <summary>
        /// Reads the value; null when it is not there.
        /// </summary>
        public string Value
        {
            get { return ApiRegistrySettings.GetKey(_section, _name); }
        }
    }
}
