namespace ExpressData
{
    /// <summary>
    /// A data model: its topics.
    /// </summary>
    public class TDataModel
    {
        /// <summary>
        /// The topics, the first being the model's security.
        /// </summary>
        public object[] Topics;
    }

    /// <summary>
    /// A security given by name.
    /// </summary>
    public class TSimpleSecurity
    {
        /// <summary>
        /// The security's name.
        /// </summary>
        public string name;

        /// <summary>
        /// The label shown.
        /// </summary>
        public string displayLabel;
    }

    /// <summary>
    /// A security built from a ticker, source, market sector and qualifier.
    /// </summary>
    public class TCompoundSecurity
    {
        /// <summary>
        /// The ticker, or the name of the parameter that holds it.
        /// </summary>
        public string ticker;

        /// <summary>
        /// The pricing source.
        /// </summary>
        public string source;

        /// <summary>
        /// The market sector.
        /// </summary>
        public string marketSector;

        /// <summary>
        /// The qualifier.
        /// </summary>
        public string qualifier;

        /// <summary>
        /// The label shown.
        /// </summary>
        public string displayLabel;
    }

    /// <summary>
    /// A security given directly or by a parameter.
    /// </summary>
    public class TModifiedSecurity
    {
        /// <summary>
        /// Whether the modified security is used.
        /// </summary>
        public bool useParameterModifier;

        /// <summary>
        /// The modified security.
        /// </summary>
        public string modifiedSecurity;

        /// <summary>
        /// The name of the parameter that holds the security.
        /// </summary>
        public string useParameterRef;

        /// <summary>
        /// The label shown.
        /// </summary>
        public string displayLabel;
    }

    /// <summary>
    /// A security held by a parameter.
    /// </summary>
    public class TDataModelReferencedSecurity
    {
        /// <summary>
        /// The name of the parameter.
        /// </summary>
        public string useParameterRef;
    }

    /// <summary>
    /// A list of securities held by a parameter.
    /// </summary>
    public class TDataModelParameterSecurity
    {
        /// <summary>
        /// The name of the parameter.
        /// </summary>
        public string useParameterRef;
    }

    /// <summary>
    /// A topic of custom values.
    /// </summary>
    public class TDataModelCustomTopic
    {
        /// <summary>
        /// The label shown.
        /// </summary>
        public string displayLabel;

        /// <summary>
        /// The values, each a TTopicCustomItem.
        /// </summary>
        public object[] Items;
    }

    /// <summary>
    /// One value of a custom topic.
    /// </summary>
    public class TTopicCustomItem
    {
        /// <summary>
        /// The value.
        /// </summary>
        public string value;
    }

    /// <summary>
    /// A parameter of the data model.
    /// </summary>
    public class TParametersParameter
    {
        /// <summary>
        /// The parameter's name.
        /// </summary>
        public string name;

        /// <summary>
        /// The parameter's value.
        /// </summary>
        public string value;

        /// <summary>
        /// The parameter's values, for a list.
        /// </summary>
        public string[] ValueArray;
    }
}
