using System;
using System.Collections.Generic;
using ExpressData;

namespace ApiV3DataAdaptor
{
    /// <summary>
    /// A class to hold the various arguments of a Technical Analysis Request
    /// </summary>
    public class TechnicalAnalysisArguments : IRequestArguments
    {
        #region Private Fields

        /// <summary>
        /// The request type, study and state are set only in the constructor and have no setters,
        /// so they stay fixed for the life of the instance.
        /// </summary>
        private TADataType _requestType;

        /// <summary>
        /// These lists stay null until a caller assigns them, so consumers must handle a null list
        /// as well as an empty one.
        /// </summary>
        private List<TField> _fields;
        private List<SecurityAdaptor> _securities;
        private List<TTAInputProperty> _inputProperties;
        private List<TTAOutputField> _outputFields;

        /// <summary>
        /// Dates are held as plain strings with no parsing or format check, and absolute and
        /// relative pairs can both be set at once.
        /// </summary>
        private string _absoluteStartDate;
        private string _absoluteEndDate;
        private string _relativeStartDate;
        private string _relativeEndDate;
        
        private string _cdrCode;
        private string _currency;
        /// <summary>
        /// These four defaults apply whenever the caller never sets the matching property: actual
        /// adjustment, daily periodicity, nil-value fill and filling non-trading weekdays.
        /// </summary>
        private PeriodicityAdjustment _periodicityAdjustment = PeriodicityAdjustment.ACTUAL;
        private PeriodicitySelection _periodicitySelection = PeriodicitySelection.DAILY;
        private NonTradingDayFillMethod _nonTradingDayFillMethod = NonTradingDayFillMethod.NIL_VALUE;
        private NonTradingDayFillOption _nonTradingDayFillOption = NonTradingDayFillOption.NON_TRADING_WEEKDAYS;
        private string _study;
        private string _eventType;
        private string _customFillValue;

        /// <summary>
        /// All adjustment and yield flags default to false until set.
        /// </summary>
        private bool _isAdjustmentNormal;
        private bool _isAdjustmentAbnormal;
        private bool _isAdjustmentSplit;
        private bool _isAdjustmentFollowDPDF;
        private bool _isDisplayAsYield;

        /// <summary>
        /// An opaque object carried with the request and handed back unchanged through State.
        /// </summary>
        private object _state;
        /// <summary>
        /// Defaults to 0, and the setter applies no range check.
        /// </summary>
        private int _interval;




        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for the TechnicalAnalysisArguments Class
        /// </summary>
        /// <param name="securities">The list of securities for a Technical Analysis Request</param>
        /// <param name="study">The study of the technical analysis request</param>
        /// <param name="requestType">The type of technical analysis request(e.g. Static, Streaming, Line break)</param>
        /// <param name="state">The state of the TA request</param>
        public TechnicalAnalysisArguments(List<SecurityAdaptor> securities, string study, TADataType requestType, object state)
        {
            // The caller's list is stored by reference, so later changes the caller makes to it
            // show up in Securities.
            _securities = securities;
            _study = study;
            _requestType = requestType;
            _state = state;
            // Every new instance starts with "N.A" as its custom fill value rather than null, so
            // readers of CustomFillValue get this string unless a caller replaces it.
            _customFillValue = "N.A";
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The list of securities list
        /// </summary>
        public List<SecurityAdaptor> Securities
        {
            // Returns the same list instance passed to the constructor, not a copy.
            get { return _securities; }
        }

        /// <summary>
        /// The list of fields
        /// </summary>
        public List<TField> Fields
        {
            get { return _fields; }
            set { _fields = value; }
        }

        /// <summary>
        /// The list of output fields
        /// </summary>
        public List<TTAOutputField> OutputFields
        {
            get { return _outputFields; }
            set { _outputFields = value; }
        }

        /// <summary>
        /// The input properties of the technical analysis study, null until assigned.
        /// </summary>
        public List<TTAInputProperty> InputProperties
        {
            get { return _inputProperties; }
            set { _inputProperties = value; }
        }

        public List<string> OptionsList
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException();}
        }

        public List<RequestOverride> Overrides
        {
            get { throw new NotImplementedException(); }
        }
       
        public bool IsAggregate
        {
            get { throw new NotImplementedException();}
            set { throw new NotImplementedException();}
        }

        /// <summary>
        /// Interval of Intraday Ticks, Bars and Minute Bars Requests
        /// </summary>
        public int Interval
        {
            get { return _interval; }
            set { _interval = value; }
        }

        /// <summary>
        /// The state of the TA request
        /// </summary>
        public object State
        {
            get { return _state; }
        }

        /// <summary>
        /// The study of the technical analysis request
        /// </summary>
        public string Study
        {
            get { return _study; }
        }
        
        /// <summary>
        /// The type of technical analysis request(e.g. Static, Streaming, Line break)
        /// </summary>
        public TADataType RequestType
        {
            get { return _requestType; }
        }

        /// <summary>
        /// The absolute start date
        /// </summary>
        public string AbsoluteStartDate
        {
            get { return _absoluteStartDate; }
            set { _absoluteStartDate = value; }
        }

        /// <summary>
        /// The absolute end date
        /// </summary>
        public string AbsoluteEndDate
        {
            get { return _absoluteEndDate; }
            set { _absoluteEndDate = value; }
        }

        /// <summary>
        /// The relative start date
        /// </summary>
        public string RelativeStartDate
        {
            get { return _relativeStartDate; }
            set { _relativeStartDate = value; }
        }

        /// <summary>
        /// The relative end date
        /// </summary>
        public string RelativeEndDate
        {
            get { return _relativeEndDate; }
            set { _relativeEndDate = value; }
        }

        /// <summary>
        /// The calendar codes
        /// </summary>
        public string CalendarCodes
        {
            // Backed by the calendar code field, stored as a single string as given.
            get { return _cdrCode; }
            set { _cdrCode = value; }
        }

        /// <summary>
        /// The non trading day fill option
        /// </summary>
        public NonTradingDayFillOption NonTradingDayFillOption
        {
            get { return _nonTradingDayFillOption; }
            set { _nonTradingDayFillOption = value; }
        }

        /// <summary>
        /// The non trading day fill method
        /// </summary>
        public NonTradingDayFillMethod NonTradingDayFillMethod
        {
            get { return _nonTradingDayFillMethod; }
            set { _nonTradingDayFillMethod = value; }
        }

        /// <summary>
        /// The periodicity adjustment
        /// </summary>
        public PeriodicityAdjustment PeriodicityAdjustment
        {
            get { return _periodicityAdjustment; }
            set { _periodicityAdjustment = value; }
        }

        /// <summary>
        /// The periodicity selection
        /// </summary>
        public PeriodicitySelection PeriodicitySelection
        {
            get { return _periodicitySelection; }
            set { _periodicitySelection = value; }
        }

        /// <summary>
        /// The currency
        /// </summary>
        public string Currency
        {
            get { return _currency; }
            set { _currency = value; }
        }

        /// <summary>
        /// The normal adjustment
        /// </summary>
        public bool IsAdjustmentNormal
        {
            get { return _isAdjustmentNormal; }
            set { _isAdjustmentNormal = value; }
        }

        /// <summary>
        /// The abnormal adjustment
        /// </summary>
        public bool IsAdjustmentAbnormal
        {
            get { return _isAdjustmentAbnormal; }
            set { _isAdjustmentAbnormal = value; }
        }

        /// <summary>
        /// The split adjustment
        /// </summary>
        public bool IsAdjustmentSplit
        {
            get { return _isAdjustmentSplit; }
            set { _isAdjustmentSplit = value; }
        }

        /// <summary>
        /// The follow DPDF adjustment
        /// </summary>
        public bool IsAdjustmentFollowDPDF
        {
            get { return _isAdjustmentFollowDPDF; }
            set { _isAdjustmentFollowDPDF = value; }
        }

        /// <summary>
        /// Whether values are displayed as yield, false by default.
        /// </summary>
        public bool IsDisplayAsYield
        {
            get { return _isDisplayAsYield; }
            set { _isDisplayAsYield = value; }
        }

        /// <summary>
        /// The event Type
        /// </summary>
        public string EventType
        {
            get { return _eventType; }
            set { _eventType = value; }
        }

        /// <summary>
        /// The Custom Fill Value
        /// </summary>
        public string CustomFillValue
        {
            get { return _customFillValue; }
            set { _customFillValue = value; }
        }

        #endregion

    }
}
