/*
 * Carries the inputs of one historical data request: securities, fields, overrides and an opaque
 * state object given at construction, plus period, currency, date, fill and calendar options. The
 * second constructor runs the first, then copies whichever options the THistory object supplies;
 * options it omits keep the field defaults. HistoryRequest.CreateRequest reads these values, and
 * Interval throws on access.
 */
using ExpressData;
using System;
using System.Collections.Generic;

namespace ApiV3DataAdaptor
{
    public class HistoryRequestArguments : IRequestArguments
    {
        #region Fields
        /// <summary>
        /// Securities and state are fixed at construction; the other lists can be replaced through
        /// their setters.
        /// </summary>
        private readonly List<SecurityAdaptor> _securities;
        private List<TField> _fields;
        private List<RequestOverride> _requestOverride;
        private List<string> _optionsList;
        private PeriodicityAdjustment _periodicityAdjustment;
        private PeriodicitySelection _periodicitySelection;
        /// <summary>
        /// Defaults apply when neither THistory nor a setter changes them; CreateRequest always
        /// sends both.
        /// </summary>
        private NonTradingDayFillOption _nonTradingDayFillOption = NonTradingDayFillOption.NON_TRADING_WEEKDAYS;
        private NonTradingDayFillMethod _nonTradingDayFillMethod = NonTradingDayFillMethod.NIL_VALUE;
        /// <summary>
        /// Absolute dates start as today; CreateRequest sends them only when the relative start is
        /// empty.
        /// </summary>
        private DateTime _absoluteStartDate = DateTime.Today;
        private DateTime _absoluteEndDate = DateTime.Today;
        /// <summary>
        /// Null unless THistory carries a relative value or a setter assigns one; a non-empty
        /// relative start makes CreateRequest send both relative dates.
        /// </summary>
        private string _relativeStartDate;
        private string _relativeEndDate;
        private string _currency;
        private bool _returnRelativeDate;
        private bool _reverseChronological;
        /// <summary>
        /// Set only from THistory's CalendarCodes, since the CalendarCodes property has no setter.
        /// </summary>
        private string _cdrCode;
        /// <summary>
        /// Passed through to the response data and, on a response error, to the error response.
        /// </summary>
        private readonly object _state;
        private bool _isAggregate;
        #endregion
        #region Constructors

        public HistoryRequestArguments(List<SecurityAdaptor> securities, List<TField> fields, List<RequestOverride> overrides, object state)
        {
            _securities = securities;
            _fields = fields;
            _requestOverride = overrides;
            _state = state;
        }

        public HistoryRequestArguments(List<SecurityAdaptor> securities, List<TField> fields, List<RequestOverride> overrides, THistory historyRequestArgs, object state)
            : this(securities, fields, overrides, state)
        {
            ConvertToHistoryArgs(historyRequestArgs);
        }

        #endregion
        #region Methods

        /// <summary>
        /// Each option is copied only when its wrapper object is non-null, so missing options keep
        /// their current values. Item holds the start date and Item1 the end date, each either
        /// absolute or relative.
        /// </summary>
        private void ConvertToHistoryArgs(THistory historyRequestArgs)
        {
            if (historyRequestArgs.Currency != null)
            {
                _currency = historyRequestArgs.Currency.value;
            }
            if (historyRequestArgs.Periodicity != null)
            {
                // One periodicity value fills both the adjustment and the selection through out
                // parameters.
                ArgumnetsUtil.PeriodicityMapper(historyRequestArgs.Periodicity.value, out _periodicityAdjustment, out _periodicitySelection);
            }
            if (historyRequestArgs.DisplayNonTradingDays != null)
            {
                _nonTradingDayFillOption = ArgumnetsUtil.DisplayNonTradingDaysMapper(historyRequestArgs.DisplayNonTradingDays.value);
            }

            if (historyRequestArgs.Item != null && historyRequestArgs.Item is THistoryAbsoluteStartDate)
            {
                // TryParse uses the current culture and leaves DateTime.MinValue in the out field
                // on failure, so the field is reset to today.
                if (!DateTime.TryParse(((THistoryAbsoluteStartDate)historyRequestArgs.Item).value.ToString(), out _absoluteStartDate))
                {
                    _absoluteStartDate = DateTime.Today;
                }
            }
            else if (historyRequestArgs.Item != null && historyRequestArgs.Item is THistoryRelativeStartDate)
            {
                _relativeStartDate = ((THistoryRelativeStartDate)historyRequestArgs.Item).value.ToString();
            }

            // The end is read the same way as the start and independently of it. An absolute start
            // with a relative end still leads CreateRequest to send the absolute pair, since it
            // chooses by the relative start alone.
            if (historyRequestArgs.Item1 != null && historyRequestArgs.Item1 is THistoryAbsoluteEndDate)
            {
                if (!DateTime.TryParse(((THistoryAbsoluteEndDate)historyRequestArgs.Item1).value.ToString(), out _absoluteEndDate))
                {
                    _absoluteEndDate = DateTime.Today;
                }
            }
            else if (historyRequestArgs.Item1 != null && historyRequestArgs.Item1 is THistoryRelativeEndDate)
            {
                _relativeEndDate = ((THistoryRelativeEndDate)historyRequestArgs.Item1).value.ToString();
            }

            if (historyRequestArgs.CalendarCodes != null)
            {
                _cdrCode = historyRequestArgs.CalendarCodes.value;
            }
        }
        #endregion
        #region Properties

        public List<SecurityAdaptor> Securities
        {
            get { return _securities; }
        }

        public List<TField> Fields
        {
            get { return _fields; }
            set { _fields = value; }
        }

        public PeriodicityAdjustment PeriodicityAdjustment
        {
            get { return _periodicityAdjustment; }
            set { _periodicityAdjustment = value; }
        }

        public PeriodicitySelection PeriodicitySelection
        {
            get { return _periodicitySelection; }
            set { _periodicitySelection = value; }
        }

        public string Currency
        {
            get { return _currency; }
            set { _currency = value; }
        }

        public DateTime AbsoluteStartDate
        {
            get { return _absoluteStartDate; }
            set { _absoluteStartDate = value; }
        }

        public DateTime AbsoluteEndDate
        {
            get { return _absoluteEndDate; }
            set { _absoluteEndDate = value; }
        }

        public string RelativeStartDate
        {
            get { return _relativeStartDate; }
            set { _relativeStartDate = value; }
        }

        public string RelativeEndDate
        {
            get { return _relativeEndDate; }
            set { _relativeEndDate = value; }
        }

        public List<string> OptionsList
        {
            get { return _optionsList; }
            set { _optionsList = value; }
        }

        public NonTradingDayFillOption NonTradingDayFillOption
        {
            get { return _nonTradingDayFillOption; }
            set { _nonTradingDayFillOption = value; }
        }

        public NonTradingDayFillMethod NonTradingDayFillMethod
        {
            get { return _nonTradingDayFillMethod; }
            set { _nonTradingDayFillMethod = value; }
        }

        public bool ReturnRelativeDate
        {
            get { return _returnRelativeDate; }
            set { _returnRelativeDate = value; }
        }

        public List<RequestOverride> Overrides
        {
            get { return _requestOverride; }
            set { _requestOverride = value; }
        }

        public object State
        {
            get { return _state; }
        }

        /// <summary>
        /// Historical requests have no interval; both get and set throw NotSupportedException.
        /// </summary>
        public int Interval
        {
            //Not used in History
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Read by HistoryRequest after the response is parsed, to flip the date columns.
        /// </summary>
        public bool ReverseChronological
        {
            get { return _reverseChronological; }
            set { _reverseChronological = value; }
        }

        public bool IsAggregate
        {
            get { return _isAggregate; }
            set { _isAggregate = value; }
        }

        public string CalendarCodes
        {
            get { return _cdrCode; }
        }
        #endregion

    }
}
