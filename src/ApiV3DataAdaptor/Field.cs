using System;

namespace ApiV3DataAdaptor
{
    /// <summary>
    /// Wrapper class for Field info.
    /// </summary>
    [Serializable()]
    public class Field
    {
        /// <summary>
        /// Override flags are fixed at construction; mnemonic and label can be changed later.
        /// </summary>
        bool _overrideable;
        bool _overridden;
        string _mnemonic;
        string _displayLabel;
        /// <summary>
        /// Default constructor for the field.
        /// </summary>
        public Field()
        {
        }

        /// <summary>
        /// Constructor with mnemonic and label values.
        /// </summary>
        /// <param name="mnemonic">Field mnemonic.</param>
        /// <param name="displayLabel">Field displayLabel.</param>
        public Field(string mnemonic, string displayLabel) : this(mnemonic, displayLabel, false, false)
        {
        }

        /// <summary>
        /// Constructor with mnemonic and label values.
        /// </summary>
        /// <param name="mnemonic">Field mnemonic.</param>
        /// <param name="displayLabel">Field displayLabel.</param>
        /// <param name="overrideable">Whether field supports override.</param>
        /// <param name="overridden">Whether the status of the field override.</param>
        public Field(string mnemonic, string displayLabel, bool overrideable, bool overridden)
        {
            _overrideable = overrideable;
            _overridden = overridden;
            _mnemonic = mnemonic;
            _displayLabel = displayLabel;
        }

        /// <summary>
        /// Gets the override capability for the field.
        /// </summary>
        public bool Overrideable
        {
            get
            {
                return _overrideable;
            }
        }

        /// <summary>
        /// Gets the Overrides status of the field. 
        /// </summary>
        public bool Overridden
        {
            get
            {
                return _overridden;
            }
        }

        /// <summary>
        /// Gets the mnemonic of the field.
        /// </summary>
        public string Mnemonic
        {
            get
            {
                return _mnemonic;
            }
            set
            {
                _mnemonic = value;
            }
        }

        /// <summary>
        /// Gets the display label of the field.
        /// </summary>
        public string DisplayLabel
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

        /// <summary>
        /// Compares only the mnemonic, ignoring case and surrounding whitespace: " px_last" equals
        /// "PX_LAST". obj must be a Field, or the cast throws InvalidCastException.
        /// </summary>
        public override Boolean Equals(Object obj)
        {
            // If you override equals you must override hash code !!!!!
            Field field = (Field)obj;
            return Mnemonic.ToUpper().Trim().Equals(field.Mnemonic.ToUpper().Trim());
        }
        /// <summary>
        /// Uses the same normalization as Equals so differently cased spellings share a hash. Do
        /// not change Mnemonic while the field is a dictionary key.
        /// </summary>
        public override int GetHashCode()
        {
            return Mnemonic.ToUpper().Trim().GetHashCode();
        }
    }
}
