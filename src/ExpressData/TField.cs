namespace ExpressData
{
    /// <summary>
    /// The type of a field's values.
    /// </summary>
    public enum TFieldFieldType
    {
        String,
        DateTime,
        BULK
    }

    /// <summary>
    /// A field of the data model.
    /// </summary>
    public class TField
    {
        /// <summary>
        /// The field's mnemonic, as sent to the API.
        /// </summary>
        public string DynamicMnemonic;

        /// <summary>
        /// The label shown for the field.
        /// </summary>
        public string DynamicDisplayLabel;

        /// <summary>
        /// Whether the field takes overrides.
        /// </summary>
        public bool overrideable;

        /// <summary>
        /// Whether the field is overridden.
        /// </summary>
        public bool overridden;

        /// <summary>
        /// The type of the field's values.
        /// </summary>
        public TFieldFieldType fieldType;

        /// <summary>
        /// The number format shown for the field's values.
        /// </summary>
        public string formatForWidget;
    }
}
