/*
 * Builds BLPAPI technical analysis study requests or realtime study subscriptions from
 * TechnicalAnalysisArguments, and turns the events that come back into a
 * TechnicalAnalysisResponseData table or an ErrorResponse. CreateRequest must run before
 * CreateResponse: it stores the arguments and creates the response object that later processing
 * fills. Historical and intraday requests get a priceSource/dataRange block plus study attributes.
 * Realtime requests instead queue a subscription, with its correlation ID, for Subscribe to send.
 * Responses get one column per visible output field, one row per study bar, and optional filler
 * rows for intraday gaps.
 */
using Bloomberg.Util;
using Bloomberglp.Blpapi;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using ExpressData;

namespace ApiV3DataAdaptor
{
    public class TechnicalAnalysisRequest : IApiV3Request
    {
        #region Private Fields

        /// <summary>
        /// Created anew by each CreateRequest call and filled by CreateResponse and the Process
        /// methods, so one instance serves one request at a time.
        /// </summary>
        private TechnicalAnalysisResponseData _technicalAnalysisResponseData;
        /// <summary>
        /// Set by CreateRequest; every Set, Process and Fill method reads it, so none of them work
        /// before CreateRequest has run.
        /// </summary>
        private TechnicalAnalysisArguments _technicalAnalysisArguments;
        /// <summary>
        /// Applied to every non-zero, non-date cell value in both history and realtime rows.
        /// </summary>
        private PercentageFieldTypeFormatter _formatter;
        /// <summary>
        /// Holds the ID of each realtime subscription in creation order, matching _subscriptions;
        /// entries build up across CreateRequest calls and are never removed here.
        /// </summary>
        private readonly List<CorrelationID> _correlationIDs;
        /// <summary>
        /// Each inner list holds one subscription, so Subscribe makes one session.Subscribe call
        /// per realtime request.
        /// </summary>
        private readonly List<List<Subscription>> _subscriptions;

        /// <summary>
        /// Used both as the service for study requests and as the prefix of realtime subscription
        /// topics.
        /// </summary>
        private string _serviceUri = @"//blp/tasvc";
        private string _requestName = @"studyRequest";
        private string _responseName = @"studyResponse";
        #endregion

        #region StudyRequest Names

        /// <summary>
        /// Element names in the study request schema. The text of PERIODICITY_SELECTION is also
        /// reused as an option key in realtime subscriptions.
        /// </summary>
        private readonly Name PRICE_SOURCE = new Name("priceSource");
        private readonly Name SECURITY = new Name("securityName");
        private readonly Name STUDY = new Name("studyAttributes");
        private readonly Name DATA_RANGE = new Name("dataRange");
        private readonly Name HISTORICAL_PARAMETERS = new Name("historical");
        private readonly Name INTRADAY_PARAMETERS = new Name("intraday");
        private readonly Name START_DATE = new Name("startDate");
        private readonly Name END_DATE = new Name("endDate");
        private readonly Name PERIODICITY_ADJUSTMENT = new Name("periodicityAdjustment");
        private readonly Name PERIODICITY_SELECTION = new Name("periodicitySelection");
        private readonly Name NON_TRADING_DAY_FILL_OPTION = new Name("nonTradingDayFillOption");
        private readonly Name NON_TRADING_DAY_FILL_METHOD = new Name("nonTradingDayFillMethod");
        private readonly Name CURRENCY = new Name("currency");
        private readonly Name PRICING_OPTION = new Name("pricingOption");
        private readonly Name CALENDAR_CODE_OVERRIDE = new Name("calendarCodeOverride");
        private readonly Name ADJUSTMENT_NORMAL = new Name("adjustmentNormal");
        private readonly Name ADJUSTMENT_ABNORMAL = new Name("adjustmentAbnormal");
        private readonly Name ADJUSTMENT_SPLIT = new Name("adjustmentSplit");
        private readonly Name ADJUSTMENT_FOLLOW_DPDF = new Name("adjustmentFollowDPDF");
        private readonly Name EVENT_TYPE = new Name("eventType");
        private readonly Name INTERVAL = new Name("interval");

        #endregion

        #region StudyResponse Names

        /// <summary>
        /// Names read from study responses. GAP_FILL_INITIAL_BAR is the exception: it is written
        /// into intraday request parameters.
        /// </summary>
        private readonly Name STUDY_ERROR = new Name("studyError");
        private readonly Name STUDY_DATA = new Name("studyData");
        private readonly Name FIELD_EXCEPTIONS = new Name("fieldExceptions");
        private readonly Name GAP_FILL_INITIAL_BAR = new Name("gapFillInitialBar");
        private readonly Name ERROR_CODE = new Name("code");
        private readonly Name CATEGORY = new Name("category");
        private readonly Name SUB_CATEGORY = new Name("subcategory");
        private readonly Name ERROR_MESSAGE = new Name("message");

        #endregion

        #region Event Handling Name

        /// <summary>
        /// Message type of a historical or intraday study result. CreateResponse treats any other
        /// message type as realtime data.
        /// </summary>
        private readonly Name STUDY_RESPONSE = new Name("studyResponse");

        #endregion

        #region Constructor

        public TechnicalAnalysisRequest()
        {
            _correlationIDs = new List<CorrelationID>();
            _subscriptions = new List<List<Subscription>>();
            _formatter = new PercentageFieldTypeFormatter();
        }

        #endregion

        #region CreateRequest

        /// <summary>
        /// Arguments must be a TechnicalAnalysisArguments. The response data object is replaced
        /// before any early return, so even a call that returns null resets the state
        /// CreateResponse will use. Returns null when there is no security and for realtime
        /// requests; otherwise it returns a study request for the first security only.
        /// </summary>
        public Request CreateRequest(Session session, IRequestArguments arguments, CorrelationID cId)
        {
            _technicalAnalysisArguments = arguments as TechnicalAnalysisArguments;
            _technicalAnalysisResponseData = new TechnicalAnalysisResponseData(_technicalAnalysisArguments.Securities, _technicalAnalysisArguments.Fields, _technicalAnalysisArguments.State);

            // With no securities there is nothing to request, and null tells the caller not to
            // send anything.
            if (arguments.Securities == null || arguments.Securities.Count == 0)
                return null;

            // Realtime data comes from a subscription rather than a request, so the subscription
            // is queued for Subscribe and null is returned.
            if (_technicalAnalysisArguments.RequestType == TADataType.Realtime)
            {
                CreateSubscription(cId);
                return null;
            }

            Request request = session.GetService(_serviceUri).CreateRequest(_requestName);

            // Only Securities[0] is placed in the request; any further securities are ignored.
            Element priceSource = request.GetElement(PRICE_SOURCE);
            priceSource.GetElement(SECURITY).SetValue(arguments.Securities[0].Name);

            Element dataRange = priceSource.GetElement(DATA_RANGE);
            Element dataParams = null;

            // The request type chooses which child of dataRange is filled: historical gets
            // periodicity, date and pricing settings, intraday gets event type, interval and UTC
            // times.
            if (_technicalAnalysisArguments.RequestType == TADataType.Historical)
            {
                dataParams = dataRange.GetElement(HISTORICAL_PARAMETERS);
                SetHistoryParameters(dataParams);
            }
            else if (_technicalAnalysisArguments.RequestType == TADataType.Intraday)
            {
                dataParams = dataRange.GetElement(INTRADAY_PARAMETERS);
                SetIntradayParameters(dataParams);
            }

            // The adjustment flags go into whichever data range element was chosen above.
            SetPricingDefaults(dataParams);//default parameters

            // The child element of studyAttributes is named after the study (see
            // GetStudyTypeFromOption), and the input properties are written into it.
            Element studyAttributes = request.GetElement(STUDY);
            SetStudyAttributes(studyAttributes);
            return request;
        }
        #endregion

        #region CreateResponse
        /// <summary>
        /// Column headers are rebuilt, then each message is handled in turn. A studyError in any
        /// message ends processing with an error response. A studyResponse message appends study
        /// rows, and any other message replaces the table with a single realtime row. An event that
        /// processed no message, or left Rows null, also yields an error response with columns
        /// matching the usual layout.
        /// </summary>
        public IApiV3Response CreateResponse(Event eventObj, Session session)
        {
            ErrorResponse errorResponse = null;
            bool isResponseProcessed = false;
            try
            {
                // Resetting columns on every event stops headers from repeating. Rows are not
                // cleared here, so study data from several events of the same request build up in
                // one table.
                InitResponseColumns();

                foreach (Message msg in eventObj.GetMessages())
                {
                    Element element = null;

                    // Rows already taken from earlier messages of this event are dropped in favour
                    // of the error response.
                    if (msg.HasElement(STUDY_ERROR))
                    {
                        element = msg.GetElement(STUDY_ERROR);
                        // An absent code, category or subcategory becomes an empty string; the
                        // message text is always the fixed "Error - No data available".
                        errorResponse = new ErrorResponse(element.HasElement(ERROR_CODE) ? element.GetElementAsString(ERROR_CODE) : string.Empty,
                                                          element.HasElement(CATEGORY) ? element.GetElementAsString(CATEGORY) : string.Empty,
                                                          element.HasElement(SUB_CATEGORY) ? element.GetElementAsString(SUB_CATEGORY) : string.Empty,
                                                          "Error - No data available");
                        errorResponse.State = _technicalAnalysisArguments.State;
                        AddColumnsToErrorResponse(errorResponse);
                        return errorResponse;
                    }

                    if (msg.MessageType.Equals(STUDY_RESPONSE))
                    {
                        isResponseProcessed = true;
                        Element responseData = msg.GetElement(STUDY_DATA);
                        ProcessHistoryResponse(responseData);
                    }
                    else
                    {
                        // Any message that is not a studyResponse is treated as a realtime tick.
                        isResponseProcessed = true;
                        ProcessRealtimeResponse(msg);
                    }
                }

                // An event with no messages gives "Error - Request timed out"; messages that left
                // Rows null give "No data available".
                if (!isResponseProcessed || _technicalAnalysisResponseData.Rows == null)
                {
                    errorResponse = new ErrorResponse("", "", "", !isResponseProcessed ? "Error - Request timed out" : "No data available");
                    errorResponse.State = _technicalAnalysisArguments.State;
                    AddColumnsToErrorResponse(errorResponse);
                    return errorResponse;
                }
                return _technicalAnalysisResponseData;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        #endregion

        #region Request/Response properties

        public string ServiceUri
        {
            get { return _serviceUri; }
        }

        public string RequestName
        {
            get { return _requestName; }
        }

        public string ResponseName
        {
            get { return _responseName; }
        }

        /// <summary>
        /// Returns the live list, so callers also see IDs added by later realtime CreateRequest
        /// calls.
        /// </summary>
        public List<CorrelationID> CorrelationIDs
        {
            get { return _correlationIDs; }
        }

        #endregion

        #region Subscribe
        /// <summary>
        /// Sends every stored subscription list. Subscriptions are only added by CreateRequest for
        /// realtime arguments, so this must follow such a call to have any effect.
        /// </summary>
        public void Subscribe(Session session)
        {
            for (int i = 0; i < _subscriptions.Count; i++)
                session.Subscribe(_subscriptions[i]);
        }

        #endregion

        #region Real-time subscription

        /// <summary>
        /// The topic is the service, then "/ticker/", then the first security's name; the study
        /// name is the only field. Options hold one "id=value" entry per input property, then the
        /// periodicity. For example, an input property with id period and value 14 gives the option
        /// "period=14".
        /// </summary>
        private void CreateSubscription(CorrelationID cId)
        {
            List<string> options = new List<string>();
            List<string> fields = new List<string>();

            foreach (TTAInputProperty inputProperty in _technicalAnalysisArguments.InputProperties)
            {
                options.Add(inputProperty.id + "=" + inputProperty.value);
            }

            // Name.ToString yields the element name, so the option reads "periodicitySelection="
            // followed by the enum value's name.
            options.Add(PERIODICITY_SELECTION.ToString() + "=" + _technicalAnalysisArguments.PeriodicitySelection.ToString());

            fields.Add(_technicalAnalysisArguments.Study);

            // For a security named "IBM US Equity" the topic becomes "//blp/tasvc/ticker/IBM US
            // Equity".
            Subscription subscription = new Subscription(_serviceUri + "/ticker/" + _technicalAnalysisArguments.Securities[0].Name, fields, options, cId);

            List<Subscription> subscriptionList = new List<Subscription>();
            subscriptionList.Add(subscription);

            // The ID is stored next to the subscription so that incoming data can be matched back
            // to this request.
            _subscriptions.Add(subscriptionList);
            _correlationIDs.Add(cId);
        }

        #endregion

        #region Set parameters
        /// <summary>
        /// Periodicity and non-trading-day settings are always sent, as the names of their enum
        /// values. Currency and calendar codes are sent only when non-empty. For each date a
        /// relative value wins over an absolute one. A relative value is upper-cased and trimmed,
        /// so "-1m " becomes "-1M". An absolute one is parsed with DateTime.Parse in the current
        /// culture and written as eight-digit yyyyMMdd. When both are empty, an empty string is
        /// sent.
        /// </summary>
        private void SetHistoryParameters(Element dataParams)
        {
            dataParams.SetElement(PERIODICITY_ADJUSTMENT, _technicalAnalysisArguments.PeriodicityAdjustment.ToString());
            dataParams.SetElement(PERIODICITY_SELECTION, _technicalAnalysisArguments.PeriodicitySelection.ToString());
            dataParams.SetElement(NON_TRADING_DAY_FILL_OPTION, _technicalAnalysisArguments.NonTradingDayFillOption.ToString());
            dataParams.SetElement(NON_TRADING_DAY_FILL_METHOD, _technicalAnalysisArguments.NonTradingDayFillMethod.ToString());

            if (!String.IsNullOrEmpty(_technicalAnalysisArguments.Currency))
            {
                dataParams.SetElement(CURRENCY, _technicalAnalysisArguments.Currency);
            }

            if (!String.IsNullOrEmpty(_technicalAnalysisArguments.CalendarCodes))
            {
                dataParams.SetElement(CALENDAR_CODE_OVERRIDE, _technicalAnalysisArguments.CalendarCodes);
            }

            if (string.IsNullOrEmpty(_technicalAnalysisArguments.RelativeStartDate))
            {
                dataParams.SetElement(START_DATE, string.IsNullOrEmpty(_technicalAnalysisArguments.AbsoluteStartDate) ? string.Empty : DateTime.Parse(_technicalAnalysisArguments.AbsoluteStartDate).ToString("yyyyMMdd"));
            }
            else
            {
                dataParams.SetElement(START_DATE, _technicalAnalysisArguments.RelativeStartDate.ToUpper().Trim());
            }

            if (string.IsNullOrEmpty(_technicalAnalysisArguments.RelativeEndDate))
            {
                dataParams.SetElement(END_DATE, string.IsNullOrEmpty(_technicalAnalysisArguments.AbsoluteEndDate) ? string.Empty : DateTime.Parse(_technicalAnalysisArguments.AbsoluteEndDate).ToString("yyyyMMdd"));
            }
            else
            {
                dataParams.SetElement(END_DATE, _technicalAnalysisArguments.RelativeEndDate.ToUpper().Trim());
            }

            // Yield pricing is chosen only when IsDisplayAsYield is set; otherwise price pricing
            // is sent.
            if (!_technicalAnalysisArguments.IsDisplayAsYield)
            {
                dataParams.SetElement(PRICING_OPTION, PricingOption.PRICING_OPTION_PRICE.ToString());
            }
            else
            {
                dataParams.SetElement(PRICING_OPTION, PricingOption.PRICING_OPTION_YIELD.ToString());
            }
        }

        /// <summary>
        /// Event type is sent only when non-empty, and interval only when positive, so zero or a
        /// negative interval leaves the element unset. gapFillInitialBar is set only for the
        /// INCLUDE fill option combined with the PREVIOUS_VALUE method. Start and end are local
        /// times converted to UTC.
        /// </summary>
        private void SetIntradayParameters(Element dataParams)
        {
            if (!string.IsNullOrEmpty(_technicalAnalysisArguments.EventType))
            {
                dataParams.SetElement(EVENT_TYPE, _technicalAnalysisArguments.EventType);
            }

            if (_technicalAnalysisArguments.Interval > 0)
            {
                dataParams.SetElement(INTERVAL, _technicalAnalysisArguments.Interval);
            }

            if (_technicalAnalysisArguments.NonTradingDayFillOption == NonTradingDayFillOption.INCLUDE && _technicalAnalysisArguments.NonTradingDayFillMethod == NonTradingDayFillMethod.PREVIOUS_VALUE)
            {
                dataParams.SetElement(GAP_FILL_INITIAL_BAR, "true");
            }

            //Assumed market opens at 9:00 if no value specified in ticket.
            DateTime defaultMarketOpen = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 9, 0, 0);

            // With no absolute start, the start is 09:00 today local time. It is formatted with
            // ToString and parsed back in the same culture before the UTC conversion.
            dataParams.SetElement(START_DATE, ParseDateToUTC(string.IsNullOrEmpty(_technicalAnalysisArguments.AbsoluteStartDate) ?
                                                             defaultMarketOpen.ToString() :
                                                             _technicalAnalysisArguments.AbsoluteStartDate));
            // An empty absolute end date makes ParseDateToUTC send the current UTC time.
            dataParams.SetElement(END_DATE, ParseDateToUTC(_technicalAnalysisArguments.AbsoluteEndDate));
        }

        /// <summary>
        /// The follow-DPDF flag is always sent. The three individual adjustment flags are sent only
        /// when it is false.
        /// </summary>
        private void SetPricingDefaults(Element dataParams)
        {
            dataParams.SetElement(ADJUSTMENT_FOLLOW_DPDF, _technicalAnalysisArguments.IsAdjustmentFollowDPDF);

            if (!_technicalAnalysisArguments.IsAdjustmentFollowDPDF)
            {
                dataParams.SetElement(ADJUSTMENT_NORMAL, _technicalAnalysisArguments.IsAdjustmentNormal);
                dataParams.SetElement(ADJUSTMENT_ABNORMAL, _technicalAnalysisArguments.IsAdjustmentAbnormal);
                dataParams.SetElement(ADJUSTMENT_SPLIT, _technicalAnalysisArguments.IsAdjustmentSplit);
            }
        }

        /// <summary>
        /// Each input property is written by its id into the study-specific element, with numeric
        /// values normalised by ParseInputValue.
        /// </summary>
        private void SetStudyAttributes(Element study)
        {
            Element element = study.GetElement(GetStudyTypeFromOption(_technicalAnalysisArguments.Study));
            foreach (TTAInputProperty property in _technicalAnalysisArguments.InputProperties)
            {
                string value = ParseInputValue(property);
                element.SetElement(property.id, value);
            }
        }

        /// <summary>
        /// A value that parses as a plain decimal is rewritten in invariant form: " 14.50 " becomes
        /// "14.5". Anything else is passed through unchanged. Because thousands separators and
        /// exponents are not allowed, "1,000" and "1e3" stay as typed.
        /// </summary>
        private string ParseInputValue(ExpressData.TTAInputProperty property)
        {
            string value = property.value;
            NumberStyles parseOptions = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint;
            {
                double number;
                if (double.TryParse(property.value, parseOptions, CultureInfo.InvariantCulture, out number))
                {
                    value = number.ToString(CultureInfo.InvariantCulture);
                }
            }
            return value;
        }

        #endregion

        #region Process response

        /// <summary>
        /// Builds one cell per visible output field, in OutputFields order, so cells line up with
        /// the columns from InitResponseColumns. A field missing from the bar gets CustomFillValue.
        /// A date field shows local date and HH:mm for intraday, and the short date alone
        /// otherwise. Other values are formatted, except the exact string "0", which shows "N.A".
        /// </summary>
        private object[] GetDataRowFromStudyElement(Element studyDataElement)
        {
            // dataIndex advances only for visible fields, so it can never pass the column count.
            var dataItems = new object[_technicalAnalysisResponseData.Columns.Count];
            int dataIndex = 0;
            DateTime dateTimeResult = DateTime.Now;

            foreach (var outputFields in _technicalAnalysisArguments.OutputFields)
            {
                if (!outputFields.show)
                {
                    continue;
                }

                if (!studyDataElement.HasElement(outputFields.id))
                {
                    dataItems[dataIndex] = new RowDataValue()
                                                {
                                                    CellType = CellType.StringValue,
                                                    Formula = string.Empty,
                                                    Value = _technicalAnalysisArguments.CustomFillValue
                                                };
                    dataIndex++;
                    continue;
                }

                // The date field is matched case-insensitively; its value is read as a date, not a
                // string.
                if ((outputFields.id.ToLower() == "date"))
                {
                    if (_technicalAnalysisArguments.RequestType == TADataType.Intraday)
                    {
                        dateTimeResult = studyDataElement.GetElement(outputFields.id).GetValueAsDate().ToSystemDateTime();
                        // Intraday bar times arrive in UTC and are shown in local time; historical
                        // dates get no conversion.
                        dateTimeResult = TimeZoneInfo.ConvertTimeFromUtc(dateTimeResult, TimeZoneInfo.Local);
                        dataItems[dataIndex] = new RowDataValue()
                                                {
                                                    CellType = CellType.StringValue,
                                                    Formula = string.Empty,
                                                    Value = dateTimeResult.ToShortDateString() + " " + dateTimeResult.ToString("HH:mm")
                                                };
                    }
                    else
                    {
                        dataItems[dataIndex] = new RowDataValue()
                                                    {
                                                        CellType = CellType.StringValue,
                                                        Formula = string.Empty,
                                                        Value = studyDataElement.GetElement(outputFields.id).GetValueAsDate().ToSystemDateTime().ToShortDateString()
                                                    };
                    }
                }
                else
                {
                    string cellValue = studyDataElement.GetElement(outputFields.id).GetValueAsString();
                    // Only the exact text "0" becomes "N.A"; a value such as "0.0" still goes
                    // through the formatter.
                    if (cellValue == "0")
                    {
                        dataItems[dataIndex] = new RowDataValue()
                                                    {
                                                        CellType = CellType.StringValue,
                                                        Formula = string.Empty,
                                                        Value = "N.A"
                                                    };
                    }
                    else
                    {
                        dataItems[dataIndex] = new RowDataValue()
                                                    {
                                                        CellType = CellType.StringValue,
                                                        Formula = string.Empty,
                                                        Value = _formatter.Format(cellValue)
                                                    };
                    }
                }

                dataIndex++;
            }
            return dataItems;
        }

        /// <summary>
        /// Returns the local time of the bar at index. For an index past the last bar it returns
        /// AbsoluteEndDate, parsed as local time without UTC conversion, or now when that is empty.
        /// A bar without a "date" element yields the current time. ProcessHistoryResponse calls it
        /// with i + 1 on the last bar, so the final gap runs to the end date.
        /// </summary>
        private DateTime GetDate(Element studyData, int index)
        {
            DateTime result = DateTime.Now;
            if (index < studyData.NumValues)
            {
                Element studyDataElement = studyData[index];
                if (studyDataElement.HasElement("date"))
                {
                    result = studyDataElement.GetElement("date").GetValueAsDate().ToSystemDateTime();
                    result = TimeZoneInfo.ConvertTimeFromUtc(result, TimeZoneInfo.Local);
                }
            }
            else
            {
                result = string.IsNullOrEmpty(_technicalAnalysisArguments.AbsoluteEndDate) ? DateTime.Now : DateTime.Parse(_technicalAnalysisArguments.AbsoluteEndDate);
            }
            return result;
        }

        /// <summary>
        /// Adds filler rows at times start, start + Interval, and so on, while the time stays
        /// before end (end excluded). With start 10:00, end 10:30 and an interval of 10, rows are
        /// added for 10:00, 10:10 and 10:20. A non-positive interval adds nothing. Each filler's
        /// date cell shows the filler time. Other cells copy the text of previousRow under
        /// PREVIOUS_VALUE when a previous row exists; otherwise they get CustomFillValue.
        /// </summary>
        private void FillIntradayGap(DateTime start, DateTime end, object[] previousRow)
        {
            DateTime traverseTime = start;
            while (traverseTime < end && _technicalAnalysisArguments.Interval > 0)
            {
                int dataIndex = 0;
                object[] dataItems = new object[_technicalAnalysisResponseData.Columns.Count];
                foreach (TTAOutputField outputFields in _technicalAnalysisArguments.OutputFields)
                {
                    if (!outputFields.show)
                    {
                        continue;
                    }

                    if (outputFields.id.ToLower() == "date")
                    {
                        dataItems[dataIndex] = new RowDataValue()
                        {
                            Formula = string.Empty,
                            CellType = CellType.StringValue,
                            Value = traverseTime.ToShortDateString() + " " + traverseTime.ToString("HH:mm")
                        };
                    }
                    else if (_technicalAnalysisArguments.NonTradingDayFillMethod == NonTradingDayFillMethod.PREVIOUS_VALUE && previousRow != null)
                    {
                        string previousValue = string.Empty;
                        // Cells built by this class are RowDataValue objects, and their text comes
                        // from RowDataValue.ToString.
                        if (previousRow[dataIndex] is RowDataValue)
                        {
                            previousValue = (previousRow[dataIndex] as RowDataValue).ToString();
                        }
                        else
                        {
                            previousValue = previousRow[dataIndex].ToString();
                        }

                        dataItems[dataIndex] = new RowDataValue()
                        {
                            Formula = string.Empty,
                            CellType = CellType.StringValue,
                            Value = previousValue
                        };
                    }
                    else
                    {
                        dataItems[dataIndex] = new RowDataValue()
                        {
                            Formula = string.Empty,
                            CellType = CellType.StringValue,
                            Value = _technicalAnalysisArguments.CustomFillValue
                        };
                    }

                    dataIndex++;
                }
                _technicalAnalysisResponseData.AddRow(dataItems);
                traverseTime = traverseTime.AddMinutes(_technicalAnalysisArguments.Interval);
            }
        }

        /// <summary>
        /// Clears existing headers, then adds the name of each visible output field. Both history
        /// and realtime processing rely on this column order matching the order in which they fill
        /// cells.
        /// </summary>
        private void InitResponseColumns()
        {
            if (_technicalAnalysisResponseData.Columns != null)
            {
                _technicalAnalysisResponseData.Columns.Clear();
            }
            foreach (var outputStudyFields in _technicalAnalysisArguments.OutputFields)
            {
                if (outputStudyFields.show)
                {
                    _technicalAnalysisResponseData.AddColumn(outputStudyFields.name);
                }
            }
        }

        /// <summary>
        /// Adds one row per study bar. For intraday requests with the INCLUDE fill option, it first
        /// fills from the absolute start (or now) up to the first bar, using custom fill values
        /// because there is no previous row. After each bar it fills from that bar plus one
        /// interval up to the next bar, or the end date after the last bar. For example, with bars
        /// at 10:00 and 10:30 and a 10-minute interval, the rows are 10:00, filler 10:10, filler
        /// 10:20, then 10:30.
        /// </summary>
        private void ProcessHistoryResponse(Element studyData)
        {
            Element eachStudyData = null;

            if (_technicalAnalysisArguments.RequestType == TADataType.Intraday && _technicalAnalysisArguments.NonTradingDayFillOption == NonTradingDayFillOption.INCLUDE)
            {
                // With no absolute start the leading gap starts at now, so it adds rows only if
                // the first bar is later than now.
                DateTime start = string.IsNullOrEmpty(_technicalAnalysisArguments.AbsoluteStartDate) ? DateTime.Now : DateTime.Parse(_technicalAnalysisArguments.AbsoluteStartDate);
                DateTime end = GetDate(studyData, 0);
                FillIntradayGap(start, end, null);
            }

            for (int i = 0; i < studyData.NumValues; i++)
            {
                eachStudyData = studyData[i];
                object[] rowData = GetDataRowFromStudyElement(eachStudyData);
                _technicalAnalysisResponseData.AddRow(rowData);

                if (_technicalAnalysisArguments.RequestType == TADataType.Intraday && _technicalAnalysisArguments.NonTradingDayFillOption == NonTradingDayFillOption.INCLUDE)
                {
                    DateTime start = GetDate(studyData, i);
                    DateTime end = GetDate(studyData, i + 1);
                    // Starting one interval after the bar avoids a filler row with the same time
                    // as the real bar.
                    FillIntradayGap(start.AddMinutes(_technicalAnalysisArguments.Interval), end, rowData);
                }
            }
        }

        /// <summary>
        /// Replaces the table with a single row holding the latest tick. A blank first column and
        /// cell come before one cell per visible field. A field missing from the message shows
        /// "N.A" here rather than CustomFillValue. A date field shows the short date without
        /// time-zone conversion. Other values follow the same "0" to "N.A" rule as history rows.
        /// </summary>
        private void ProcessRealtimeResponse(Message msg)
        {
            // Clearing rows keeps only the latest tick when several realtime messages arrive in
            // one event.
            if (_technicalAnalysisResponseData.Rows != null)
            {
                _technicalAnalysisResponseData.Rows.Clear();
            }
            InitResponseColumns();
            // The blank leading column matches the one AddColumnsToErrorResponse adds for realtime
            // state, so success and error tables share a layout.
            _technicalAnalysisResponseData.Columns.Insert(0, string.Empty);
            object[] dataItems = new object[_technicalAnalysisResponseData.Columns.Count];
            dataItems[0] = new RowDataValue()
            {
                CellType = CellType.StringValue,
                Formula = string.Empty,
                Value = string.Empty
            };
            // Cells start at index 1 because index 0 is the blank leading cell.
            int dataIndex = 1;
            foreach (var outputFields in _technicalAnalysisArguments.OutputFields)
            {
                if (!outputFields.show)
                {
                    continue;
                }

                if (!msg.HasElement(outputFields.id))
                {
                    dataItems[dataIndex] = new RowDataValue()
                        {
                            CellType = CellType.StringValue,
                            Formula = string.Empty,
                            Value = "N.A"
                        };
                }
                else
                {
                    if ((outputFields.id.ToLower() == "date"))
                    {
                        dataItems[dataIndex] = new RowDataValue()
                            {
                                CellType = CellType.StringValue,
                                Formula = string.Empty,
                                Value = msg.GetElement(outputFields.id).GetValueAsDate().ToSystemDateTime().ToShortDateString()
                            };
                    }
                    else
                    {
                        string cellValue = msg.GetElement(outputFields.id).GetValueAsString();
                        if (cellValue == "0")
                        {
                            dataItems[dataIndex] = new RowDataValue()
                                {
                                    CellType = CellType.StringValue,
                                    Formula = string.Empty,
                                    Value = "N.A"
                                };
                        }
                        else
                        {
                            dataItems[dataIndex] = new RowDataValue()
                                {
                                    CellType = CellType.StringValue,
                                    Formula = string.Empty,
                                    Value = _formatter.Format(cellValue)
                                };
                        }
                    }
                }
                dataIndex++;
            }
            _technicalAnalysisResponseData.AddRow(dataItems);
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Parses the text with DateTime.Parse in the current culture, treats it as local time,
        /// converts it to UTC and wraps it in an API Datetime. Empty or null text gives the current
        /// UTC time.
        /// </summary>
        private Datetime ParseDateToUTC(string strDate)
        {
            Datetime result;
            if (!string.IsNullOrEmpty(strDate))
            {
                result = new Datetime(TimeZoneInfo.ConvertTimeToUtc(DateTime.Parse(strDate), TimeZoneInfo.Local));
            }
            else
            {
                result = new Datetime(System.DateTime.UtcNow);
            }
            return result;
        }

        /// <summary>
        /// Maps a study mnemonic to the name of its attribute element in the request. Matching is
        /// exact and case-sensitive. Most names are the lower-cased mnemonic plus
        /// "StudyAttributes", but TREND maps to trender, MOM to momentum and PVT to pivot.
        /// </summary>
        private string GetStudyTypeFromOption(string study)
        {
            string studyType = string.Empty;

            switch (study)
            {
                case "DMI":
                    {
                        studyType = "dmiStudyAttributes";
                        break;
                    }
                case "SMAVG":
                    {
                        studyType = "smavgStudyAttributes";
                        break;
                    }

                case "BOLL":
                    {
                        studyType = "bollStudyAttributes";
                        break;
                    }
                case "MAO":
                    {
                        studyType = "maoStudyAttributes";
                        break;
                    }

                case "FG":
                    {
                        studyType = "fgStudyAttributes";
                        break;
                    }
                case "RSI":
                    {
                        studyType = "rsiStudyAttributes";
                        break;
                    }

                case "MACD":
                    {
                        studyType = "macdStudyAttributes";
                        break;
                    }
                case "TAS":
                    {
                        studyType = "tasStudyAttributes";
                        break;
                    }

                case "EMAVG":
                    {
                        studyType = "emavgStudyAttributes";
                        break;
                    }
                case "MAXMIN":
                    {
                        studyType = "maxminStudyAttributes";
                        break;
                    }

                case "PTPS":
                    {
                        studyType = "ptpsStudyAttributes";
                        break;
                    }
                case "CMCI":
                    {
                        studyType = "cmciStudyAttributes";
                        break;
                    }

                case "WLPR":
                    {
                        studyType = "wlprStudyAttributes";
                        break;
                    }
                case "WMAVG":
                    {
                        studyType = "wmavgStudyAttributes";
                        break;
                    }

                case "TREND":
                    {
                        studyType = "trenderStudyAttributes";
                        break;
                    }
                case "GOC":
                    {
                        studyType = "gocStudyAttributes";
                        break;
                    }

                case "KLTN":
                    {
                        studyType = "kltnStudyAttributes";
                        break;
                    }
                case "MOM":
                    {
                        studyType = "momentumStudyAttributes";
                        break;
                    }

                case "ROC":
                    {
                        studyType = "rocStudyAttributes";
                        break;
                    }
                case "MAE":
                    {
                        studyType = "maeStudyAttributes";
                        break;
                    }

                case "HURST":
                    {
                        studyType = "hurstStudyAttributes";
                        break;
                    }
                case "CHKO":
                    {
                        studyType = "chkoStudyAttributes";
                        break;
                    }

                case "TE":
                    {
                        studyType = "teStudyAttributes";
                        break;
                    }
                case "VMAVG":
                    {
                        studyType = "vmavgStudyAttributes";
                        break;
                    }

                case "TMAVG":
                    {
                        studyType = "tmavgStudyAttributes";
                        break;
                    }
                case "ATR":
                    {
                        studyType = "atrStudyAttributes";
                        break;
                    }

                case "REX":
                    {
                        studyType = "rexStudyAttributes";
                        break;
                    }
                case "ADO":
                    {
                        studyType = "adoStudyAttributes";
                        break;
                    }

                case "AL":
                    {
                        studyType = "alStudyAttributes";
                        break;
                    }
                case "ETD":
                    {
                        studyType = "etdStudyAttributes";
                        break;
                    }

                case "VAT":
                    {
                        studyType = "vatStudyAttributes";
                        break;
                    }
                case "TVAT":
                    {
                        studyType = "tvatStudyAttributes";
                        break;
                    }

                case "PD":
                    {
                        studyType = "pdStudyAttributes";
                        break;
                    }
                case "RV":
                    {
                        studyType = "rvStudyAttributes";
                        break;
                    }

                case "IPMAVG":
                    {
                        studyType = "ipmavgStudyAttributes";
                        break;
                    }
                case "PVT":
                    {
                        studyType = "pivotStudyAttributes";
                        break;
                    }

                case "OR":
                    {
                        studyType = "orStudyAttributes";
                        break;
                    }
                case "PCR":
                    {
                        studyType = "pcrStudyAttributes";
                        break;
                    }

                case "BS":
                    {
                        studyType = "bsStudyAttributes";
                        break;
                    }

                // An unrecognised mnemonic, including a lower-case form of a known one, maps to
                // "unknownStudyAttributes".
                default:
                    studyType = "unknownStudyAttributes";
                    break;
            }
            return studyType;
        }

        /// <summary>
        /// Reshapes an error response into the same column layout as a successful table. Columns
        /// and rows are cleared, a blank leading column is added when the state text is "Realtime",
        /// then each visible field name follows. A single row with one cell holds the error
        /// message. For example, a realtime state with two visible fields gives three columns and
        /// one message cell. Nothing happens when the response or its State is null.
        /// </summary>
        private void AddColumnsToErrorResponse(ErrorResponse errorResponse)
        {
            if (errorResponse != null && errorResponse.State != null)
            {
                errorResponse.ClearColumns();
                if (errorResponse.Rows != null)
                {
                    errorResponse.Rows.Clear();
                }

                if (errorResponse.State.ToString() == "Realtime")
                    errorResponse.AddColumn(String.Empty);

                foreach (var outputFields in _technicalAnalysisArguments.OutputFields)
                {
                    if (outputFields.show)
                        errorResponse.AddColumn(outputFields.name);
                }
                errorResponse.AddRow(new object[] { new RowDataValue()
                {
                    CellType = CellType.StringValue,
                    Formula = string.Empty,
                    Value =errorResponse.Message
                } });
            }
        }
        #endregion
    }
}
