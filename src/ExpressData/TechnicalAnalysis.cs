namespace ExpressData
{
    /// <summary>
    /// An input of a study.
    /// </summary>
    public class TTAInputProperty
    {
        /// <summary>
        /// The input's name.
        /// </summary>
        public string id;

        /// <summary>
        /// The input's value.
        /// </summary>
        public string value;
    }

    /// <summary>
    /// An output of a study.
    /// </summary>
    public class TTAOutputField
    {
        /// <summary>
        /// The output's element name.
        /// </summary>
        public string id;

        /// <summary>
        /// The column's name.
        /// </summary>
        public string name;

        /// <summary>
        /// Whether the output is shown.
        /// </summary>
        public bool show;
    }

    /// <summary>
    /// The periodicity of a real-time study.
    /// </summary>
    public enum TTARealtimePeriodicityValue
    {
        DAILY,
        WEEKLY,
        MONTHLY,
        QUARTERLY,
        SEMIANNUAL,
        ANNUAL
    }
}
