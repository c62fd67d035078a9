/*
 * Holds the inputs of one reference data request: securities, fields, overrides, output columns, a
 * caller state object and whether security errors are to be ignored. The constructor stores the
 * given list references, so later changes a caller makes to those lists show through the
 * properties. Only Fields, OptionsList and IsAggregate can be replaced after construction.
 */
using System.Collections.Generic;
using ExpressData;
using System.Diagnostics;
using Bloomberg.Util;

namespace ApiV3DataAdaptor
{
    public class ReferenceRequestArguments : IRequestArguments
    {
        private readonly List<SecurityAdaptor> _securities;
        private List<TField> _fields;
        private readonly List<string> _columns;
        private readonly List<RequestOverride> _overrides;
        private List<string> _optionsList;
        private readonly object _state;
        private bool _isAggregate;
        private bool _ignoreSecurityErrors;

        public ReferenceRequestArguments(List<SecurityAdaptor> securities, List<TField> fields, List<RequestOverride> overrides, List<string> columns, object state, bool ignoreSecurityErrors)
        {
            _securities = securities;
            _fields = fields;
            _overrides = overrides;
            _columns = columns;
            _state = state;
            _ignoreSecurityErrors = ignoreSecurityErrors;
        }

        /// <summary>
        /// Builds one text block and writes it at Info level. The block starts with the state's
        /// text, left blank when state is null, followed by one line per security, field and
        /// override. All three lists must be non-null or the loops throw.
        /// </summary>
        private void DebugPrint()
        {
            string debugMessage = "*****************************************\n";

            debugMessage += "Model:" + _state?.ToString() + "\n";
            foreach (SecurityAdaptor item in _securities)
            {
                debugMessage += item.ToString() + "\n";
            }

            foreach (var item in _fields)
            {
                debugMessage += item.ToString() + "\n";
            }

            foreach (var item in _overrides)
            {
                debugMessage += item.ToString() + "\n";
            }

            LoggerFacade.SafeWrite(TraceLevel.Info, debugMessage);
        }

        public List<SecurityAdaptor> Securities
        {
            get { return _securities; }
        }

        public List<TField> Fields
        {
            get { return _fields; }
            set { _fields = value; }
        }

        public List<string> OptionsList
        {
            get { return _optionsList; }
            set { _optionsList = value; }
        }

        public List<RequestOverride> Overrides
        {
            get { return _overrides; }
        }

        public List<string> Columns
        {
            get { return _columns; }
        }

        public object State
        {
            get { return _state; }
        }

        public bool IgnoreSecurityErrors
        {
            get { return _ignoreSecurityErrors; }
        }

        /// <summary>
        /// Reference requests have no interval: the getter always gives 0 and the setter discards
        /// the value.
        /// </summary>
        public int Interval
        {
            get
            {
                return 0;
            }

            set
            {
            }
        }
        
        /// <summary>
        /// False unless set, since the constructor does not take it.
        /// </summary>
        public bool IsAggregate
        {
            get { return _isAggregate; }
            set { _isAggregate = value; }
        }
    }
}
