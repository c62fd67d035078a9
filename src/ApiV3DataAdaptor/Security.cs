using System;

namespace ApiV3DataAdaptor
{
    /// <summary>
    /// Wrapper class for the assets,stocks,funds,indexes,etc.
    /// </summary>
    public class Security
    {
        /// <summary>
        /// Name of the security.
        /// </summary>
        private String _name = null;

        /// <summary>
        /// Display label for the security.
        /// </summary>
        private String _displayLabel = null; 

        /// <summary>
        /// Default constructor for the security.
        /// </summary>
        public Security()
        {
        }

        /// <summary>
        /// Constructor for the security to set both name and label of security.
        /// </summary>
        /// <param name="name">Name of the security.</param>
        /// <param name="displayLabel">Display label to be set for the security.</param>
        public Security(String name, string displayLabel)
        {
            // Neither value is checked for null.
            _name = name;
            _displayLabel = displayLabel;
        }

        /// <summary>
        /// Constructor for the security to set the security name.
        /// </summary>
        /// <param name="name">Name of the security.</param>
        public Security(String name)
        {
            _name = name;
            // The label defaults to the name. The parameterless constructor leaves both null.
            _displayLabel = name;
        }

        /// <summary>
        /// Gets and Sets the name of the security.
        /// </summary>
        public String Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Gets and Sets the display label of the security.
        /// </summary>
        public String DisplayLabel
        {
            get
            {
                return _displayLabel;
            }
            set
            {
                _displayLabel = value;
            }
        }
    }
}
