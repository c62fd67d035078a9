/*
 * Holds the inputs of a subscription: securities, fields, overrides, a caller state object and an
 * update interval. Three constructors accept a list of securities, one security with many fields,
 * or one security with one field. Single items are wrapped in one-element lists, so readers handle
 * lists in all three cases.
 */
using System.Collections.Generic;
using ExpressData;

namespace ApiV3DataAdaptor
{
    public class SubscriptionRequestArguments : IRequestArguments
    {
        private readonly List<SecurityAdaptor> _securities;
        private readonly object _state;
        private List<TField> _fields;
        private List<string> _optionsList;
        private List<RequestOverride> _overrides;
        /// <summary>
        /// Unlike the reference arguments, the interval is stored and can be changed through
        /// Interval.
        /// </summary>
        private int _interval;
        private bool _isAggregate;

        public SubscriptionRequestArguments(List<SecurityAdaptor> securities, List<TField> fields, List<RequestOverride> overrides, object state, int interval)
        {
            _securities = securities;
            _fields = fields;
            _overrides = overrides;
            _state = state;
            _interval = interval;
        }

        /// <summary>
        /// Wraps the one security in a new list; the field and override lists are stored as given.
        /// </summary>
        public SubscriptionRequestArguments(SecurityAdaptor security, List<TField> fields, List<RequestOverride> overrides, object state, int interval)
        {
            _securities = new List<SecurityAdaptor>() { security };
            _fields = fields;
            _overrides = overrides;
            _state = state;
            _interval = interval;
        }

        /// <summary>
        /// Builds arguments for exactly one security and one field.
        /// </summary>
        public SubscriptionRequestArguments(SecurityAdaptor security, TField field, List<RequestOverride> overrides, object state, int interval)
        {
            _securities = new List<SecurityAdaptor>() { security };
            _fields = new List<TField>() { field };
            _overrides = overrides;
            _state = state;
            _interval = interval;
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
            set { _overrides = value; }
        }

        public object State
        {
            get { return _state; }
        }

        public int Interval
        {
            get { return _interval; }
            set { _interval = value; }
        }

        /// <summary>
        /// No constructor sets this, so it starts false.
        /// </summary>
        public bool IsAggregate
        {
            get { return _isAggregate; }
            set { _isAggregate = value; }
        }
    }
}
