using System;
using System.Collections.Generic;
using ExpressData;

namespace ApiV3DataAdaptor
{
	/// <summary>
	///     A type that encapsulates information for a security. 
	///     A security can be a simple object that holds onto the security name or a collection of sub-securities.
	/// </summary>
	[Serializable]
	public class SecurityAdaptor
	{
		#region Fields

		private string _securityName;
		private string _displayLabel;
        private string[] _values;

		private List<SecurityAdaptor> _children;
		private TParametersParameter[] _parameters;
		private TSimpleSecurity _simpleSec;
		private TCompoundSecurity _compSec;
		private TModifiedSecurity _modSec;
		private TDataModelReferencedSecurity _referencedSec;
        private TDataModel _dataModel; 

        private const string WHITE_SPACE = " ";

		#endregion

		/// <summary>
		/// Returns only the security name, which stays null when the constructor set no name.
		/// </summary>
		public override string ToString()
		{
            string securityName = _securityName;

			string metaData = WHITE_SPACE;
			if (_children != null && _children.Count > 0)
			{
				foreach(SecurityAdaptor sec in _children)
				{
					metaData += "(" + sec.Name + ")";
				}
			}

			return securityName;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SecurityAdaptor"/> class.
		/// </summary>
		public SecurityAdaptor()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="SecurityAdaptor"/> class.
		/// </summary>
		/// <param name="obj">The details regarding a security.</param>
		/// <param name="parameters">The parameters.</param>
        /// <param name="dataModel">The original data model - updated when the security name changes</param>
        public SecurityAdaptor(object obj, TParametersParameter[] parameters, TDataModel dataModel)
        { 
			_parameters = parameters;
            _dataModel = dataModel;            

            // The constructor branches on the runtime type of obj and fills only the matching
            // typed field; the Name setter later relies on which one is non-null.
            if (obj is TSimpleSecurity)
			{
				_simpleSec = obj as TSimpleSecurity;
				_displayLabel = _simpleSec.displayLabel;
				_securityName = _simpleSec.name;
				return;
			}

			// The name comes from the parameter whose name matches useParameterRef, ignoring case.
			// Parameters must not be null here. With no match, the name and children stay null.
			if (obj is TDataModelParameterSecurity)
			{
				var psec = obj as TDataModelParameterSecurity;
				var usePR = psec.useParameterRef;

				foreach (TParametersParameter param in parameters)
				{
					if (param.name.Equals(usePR, StringComparison.OrdinalIgnoreCase))
					{
						//Create subsecurities from value array
						int valueArrayLength = param.ValueArray == null ? 0 : param.ValueArray.Length;
						// For example, a null value with a three-item ValueArray gives "3
						// Securities". With neither a value nor a ValueArray, it gives "0
						// Securities" and a single child with that name.
						_securityName = (param.value == null) ? valueArrayLength.ToString() + " Securities" : param.value;

						// Create a list of subsecurity aliases for this security 
						var securityNames = valueArrayLength == 0 ? new[]{_securityName} : param.ValueArray;

						_children = new List<SecurityAdaptor>();
						foreach (string childSec in securityNames)
						{
							var simpleSec = new TSimpleSecurity();
							simpleSec.name = childSec;
							// Children share the parent's parameters and data model, so renaming a
							// child writes to the model's first topic as a simple security.
							_children.Add(new SecurityAdaptor(simpleSec, parameters, dataModel));
						}
						return;
					}
				}
				
				return;
			}

			if (obj is TCompoundSecurity)
			{
				_compSec = (TCompoundSecurity)obj;

				// The name is still null here, so this yields just the ticker, or an empty string
				// when the ticker is null.
				_securityName += _compSec.ticker;

				if (parameters != null)
				{
					foreach (TParametersParameter param in parameters)
					{
						// The match is exact and case-sensitive. The matched parameter value
						// replaces the ticker, and " " plus the market sector is stripped so it is
						// not doubled below. For example, "ABC Equity" with sector "Equity"
						// becomes "ABC" and then "ABC Equity" again.
						if (param.name == _securityName)
						{
							_securityName = param.value;

							if (_compSec.marketSector == null)
							{
								break;
							}
							
							_securityName = _securityName.Replace(WHITE_SPACE + _compSec.marketSector, string.Empty);
							break;
						}
					}
				}

				// The parts are appended in a fixed order (source, market sector, qualifier), each
				// after one space, and empty parts are skipped. For example, "ABC", "S", "Equity"
				// gives "ABC S Equity".
				if (!string.IsNullOrEmpty(_compSec.source))
				{
					_securityName += WHITE_SPACE;
					_securityName += _compSec.source;
				}
				if (!string.IsNullOrEmpty(_compSec.marketSector))
				{
					_securityName += WHITE_SPACE;
					_securityName += _compSec.marketSector;
				}
				if (!string.IsNullOrEmpty(_compSec.qualifier))
				{
					_securityName += WHITE_SPACE;
					_securityName += _compSec.qualifier;
				}

				if (!string.IsNullOrEmpty(_compSec.displayLabel))
				{
					_displayLabel = _compSec.displayLabel;
					return;
				}
			}
			else if (obj is TModifiedSecurity)
			{
				_modSec = (TModifiedSecurity)obj;

				//using the actual sec alias specified, not parameter value
				//if there is no sec alias specified in modifier(only parameter), then use param value contained in useParamRef property
				if (_modSec.useParameterModifier && _modSec.modifiedSecurity.Length > 0)
				{
					_securityName = _modSec.modifiedSecurity;
				}
                else if (parameters != null)
                {
                    // The first parameter whose name exactly equals useParameterRef wins. With no
                    // match, the name stays null.
                    foreach (TParametersParameter param in parameters)
                    {
                        if (param.name == _modSec.useParameterRef)
                        {
                            //We have to set the securityName to paramter value
                            _securityName = param.value;
                            break;                            
                        }
                    }
                }

                if (!string.IsNullOrEmpty(_modSec.displayLabel))
				{
					_displayLabel = _modSec.displayLabel;
					return;
				}
			}
			else if (obj is TDataModelReferencedSecurity)
			{
                _referencedSec = obj as TDataModelReferencedSecurity;

                // Only the first match is used. Display label is never set for referenced
                // securities. With null parameters, the name stays null.
                if (parameters != null)
                {
                    foreach (TParametersParameter param in parameters)
                    {
                        if (param.name == _referencedSec.useParameterRef)
                        {
                            _securityName = param.value;
                            return;
                        }
                    }
					return;
                }
			}
			else if (obj is TDataModelCustomTopic)
            {
                var customTopic = obj as TDataModelCustomTopic;
                // "N.A" is the same placeholder SubscriptionRequest puts in empty cells. The name
                // stays null, so custom topics are never subscribed.
                _displayLabel = string.IsNullOrEmpty(customTopic.displayLabel) ? "N.A" : customTopic.displayLabel;
                if(customTopic.Items != null)
                {
                    _values = new string[customTopic.Items.Length];
                    for (int i = 0; i < customTopic.Items.Length;i++)
                    {
                        // Every item must be a TTopicCustomItem. Any other type makes the cast
                        // yield null and the access throw.
                        _values[i] = (customTopic.Items[i] as TTopicCustomItem).value;
                    }
                }
            }
		}

		/// <summary>
		/// Gets or sets the name of the security.
		/// </summary>
		public string Name
		{
            get { return _securityName; }
            // For simple, compound and modified securities, the new name is also written into the
            // data model's first topic, which must be of that same type or the cast throws.
            set 
            {
                // In the case of the simple security, the name is what we send to the server
                if (_simpleSec != null)
                {
                    _securityName = value;

                    // Update the Data Model to take effect when it goes to the server
                    if (_dataModel != null)
                    {
                        ((TSimpleSecurity)(_dataModel.Topics[0])).name = value;
                    }
                }

                // In the case of the comp security, the ticker is what we send to the server
                else if (_compSec != null)
                {
                    _securityName = value;

                    // Update the Data Model to take effect when it goes to the server
                    if (_dataModel != null)
                    {
                        ((TCompoundSecurity)(_dataModel.Topics[0])).ticker = value;
                    }
                }

                // In the case of modified security, modifiedsecurity is sent to the server
                else if (_modSec != null)
                {
                    _securityName = value;

                    // Update the Data Model to take effect when it goes to the server
                    if (_dataModel != null)
                    {
                        ((TModifiedSecurity)(_dataModel.Topics[0])).modifiedSecurity = value;
                    }
                }
                else // in the case of referenced security, we need to refer to found param. Value
                {
                    if (_referencedSec != null && _parameters != null)
                    {
                        foreach (TParametersParameter param in _parameters)
                        {
                            // Every parameter matching useParameterRef is updated, except one
                            // named "securityformula" in any case. With no match, the name is
                            // unchanged.
                            if ((param.name == _referencedSec.useParameterRef) && (param.name.ToLower() != "securityformula"))
                            {
                                param.value = value;
                                _securityName = value;
                            }
                        }
                    }
                    else
                    {
                        // Null is ignored only in this branch; the branches above store null.
                        if (value != null) _securityName = value;
                    }
                }
                  
            }
		}

		/// <summary>
		/// Gets or sets the display label assigned to the topic. 
		/// This is this fully expanded security name.
		/// </summary>
		public string DisplayLabel
		{
            get { return _displayLabel; }
            set { _displayLabel = value; }
        }
        /// <summary>
        /// returns the string values of custom topic
        /// </summary>
        public string[] CustomTopicValues
        {
            get { return _values; }
        }
		/// <summary>
		/// Gets the children who make up the compound security.
		/// </summary>
        public List<SecurityAdaptor> Children
        {
            // This is null unless the security was built from a parameter security with a matching
            // parameter.
            get { return _children; }
        }
	}
}
