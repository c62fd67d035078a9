/*
 * Sets up Bloomberg market-data subscriptions and writes each tick into a shared table with one
 * row per security. CreateRequest never returns a Request. Instead, it builds the table, a
 * correlation-ID-to-fields map and one list of Subscription objects per call, and Subscribe later
 * hands every stored list to the session. Repeated CreateRequest calls append the new fields as
 * extra columns to existing rows, and each FieldsLocator records where its fields start.
 * CreateResponse finds a message's row through the topic name and its column through that locator,
 * updates the table and reports the changed cells in State.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Bloomberglp.Blpapi;
using ExpressData;
using Bloomberg.Util;
using System.Linq;

namespace ApiV3DataAdaptor
{
    public class SubscriptionRequest : IApiV3Request
    {
        private static readonly Name SECURITY_DATA = new Name("securityData");
        private static readonly Name FIELD_ID = new Name("fieldId");
        private static readonly Name FIELD_EXCEPTIONS = new Name("fieldExceptions");
        private static readonly Name ERROR_INFO = new Name("errorInfo");
        private static readonly Name SECURITY_ERROR = new Name("securityError");
        private static readonly Name MESSAGE = new Name("message");
        private SubscriptionResponseData _responseData;
        private Dictionary<string, IFieldFormatter> _fieldsFormatMapper;
        /// <summary>
        /// Maps an upper-cased, trimmed security name to its row index; for a repeated name, the
        /// first row wins.
        /// </summary>
        private Dictionary<string, int> _securityToRowMapper;
        /// <summary>
        /// One FieldsLocator per subscribed security, giving that subscription's fields and the
        /// column where they start.
        /// </summary>
        private GenericSyncDictionary<CorrelationID, FieldsLocator> _correlationIDToFieldsMapper;
        private List<CorrelationID> _correlationIDs;
        private string _serviceUri = "//blp/mktdata";
        private string _requestName = "MarketDataEvents";
        private string _responseName = string.Empty;
        /// <summary>
        /// One list per CreateRequest call that reached the end; an empty collection marks the next
        /// call as the first.
        /// </summary>
        private List<List<Subscription>> _subscriptions;
        /// <summary>
        /// Serializes CreateRequest calls, which read and grow the table, maps and lists.
        /// </summary>
        object _locker = new object();

        public SubscriptionRequest()
        {
            _fieldsFormatMapper = new Dictionary<string, IFieldFormatter>();
            _correlationIDToFieldsMapper = new GenericSyncDictionary<CorrelationID, FieldsLocator>();
            _correlationIDs = new List<CorrelationID>();
            _subscriptions = new List<List<Subscription>>();
            _securityToRowMapper = new Dictionary<string, int>();
        }

        /// <summary>
        /// Submits every stored list, including those from earlier calls, so calling this again
        /// passes them to the session again.
        /// </summary>
        public void Subscribe(Session session)
        {
            for (int i = 0; i < _subscriptions.Count; i++)
            {
                session.Subscribe(_subscriptions[i]);
            }
        }

        /// <summary>
        /// Returns null on every path; the work is done through side effects. The first call builds
        /// the table, and later calls widen rows in place, matching row j by position, so
        /// securities must come in the same order each time. Errors are logged and also give null.
        /// </summary>
        public Request CreateRequest(Session session, IRequestArguments arguments, CorrelationID cId)
        {
            lock (_locker)
            {
                try
                {
                    List<string> fieldsList = new List<string>(arguments.Fields.Count);
                    if (_subscriptions.Count == 0)
                    {
                        _responseData = new SubscriptionResponseData(arguments.Securities, arguments.Fields, arguments.State);
                    }

                    for (int j = 0; j < arguments.Fields.Count; j++)
                    {
                        fieldsList.Add(arguments.Fields[j].DynamicMnemonic);

                        if (arguments.Fields[j].fieldType != TFieldFieldType.DateTime)
                        {
                            if (!_fieldsFormatMapper.ContainsKey(arguments.Fields[j].DynamicMnemonic.Trim().ToUpper()))
                            {
                                _fieldsFormatMapper.Add(arguments.Fields[j].DynamicMnemonic.Trim().ToUpper(), FormatProvider.GetFieldFormat(arguments.Fields[j].fieldType, arguments.Fields[j].formatForWidget));
                            }
                            else
                            {
                                _fieldsFormatMapper[arguments.Fields[j].DynamicMnemonic.Trim().ToUpper()] = FormatProvider.GetFieldFormat(arguments.Fields[j].fieldType, arguments.Fields[j].formatForWidget);
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(arguments.Fields[j].formatForWidget))
                            {
                                if (!_fieldsFormatMapper.ContainsKey(arguments.Fields[j].DynamicMnemonic.Trim().ToUpper()))
                                {
                                    _fieldsFormatMapper.Add(arguments.Fields[j].DynamicMnemonic.Trim().ToUpper(), FormatProvider.GetFieldFormat(arguments.Fields[j].fieldType, arguments.Fields[j].formatForWidget));
                                }
                                else
                                {
                                    _fieldsFormatMapper[arguments.Fields[j].DynamicMnemonic.Trim().ToUpper()] = FormatProvider.GetFieldFormat(arguments.Fields[j].fieldType, arguments.Fields[j].formatForWidget);
                                }
                            }
                        }
                    }

                    List<string> optionsList = new List<string>();
                    optionsList.Add("interval=" + arguments.Interval);
                    if (arguments.Securities == null || arguments.Securities.Count == 0)
                    {
                        return null;
                    }

                    var subscriptions = new List<Subscription>();
                    for (int j = 0; j < arguments.Securities.Count; ++j)
                    {

                        object[] row = null;
                        FieldsLocator fieldsLocator = new FieldsLocator();
                        fieldsLocator.Fields = arguments.Fields;

                        if (_subscriptions.Count == 0)
                        {
                            // The row is all "N.A": column 0 holds the label, plus one column per
                            // field, so field i of this call lands in column i + 1, as Columns = 1
                            // records. Custom topic values, if any, overwrite columns 1 onward, up
                            // to the row length.
                            row = GetNaObjectArray(arguments.Fields.Count + 1);
                            row[0] = arguments.Securities[j].DisplayLabel;
                            _responseData.AddRow(row);
                            fieldsLocator.Columns = 1;

                            if (arguments.Securities[j].CustomTopicValues != null)
                            {
                                for (int index = 1; index < row.Length; index++)
                                {
                                    if (index <= arguments.Securities[j].CustomTopicValues.Length)
                                    {
                                        row[index] = arguments.Securities[j].CustomTopicValues[index - 1];
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Widens row j by this call's fields and records the old length as the
                            // offset. E.g. a 3-cell row plus 2 fields becomes 5 cells, with the
                            // new fields at columns 3 and 4. Securities beyond the existing rows
                            // get no row.
                            if (j < _responseData.Rows.Count)
                            {
                                fieldsLocator.Columns = _responseData.Rows[j].Length;
                                row = GetNaObjectArray(_responseData.Rows[j].Length + arguments.Fields.Count);
                                Array.Copy(_responseData.Rows[j], row, _responseData.Rows[j].Length);
                                _responseData.Rows[j] = row;

                                if (arguments.Securities[j].CustomTopicValues != null)
                                {
                                    // The first custom topic value goes into the last cell of the
                                    // widened row.
                                    _responseData.Rows[j][_responseData.Rows[j].Length - 1] = arguments.Securities[j].CustomTopicValues[0];
                                }
                            }
                        }
                        
                        // A duplicate name keeps its first row index, so ticks for it update that
                        // first row.
                        if (!string.IsNullOrEmpty(arguments.Securities[j].Name) && !_securityToRowMapper.ContainsKey(arguments.Securities[j].Name.Trim().ToUpper()))
                        {

                            _securityToRowMapper.Add(arguments.Securities[j].Name.Trim().ToUpper(), j);
                        }

                        // Each named security gets its own subscription and locator. The caller's
                        // cId goes to the first one, and each later one gets a new Guid-based ID.
                        // Unnamed securities keep their row but get no subscription.
                        if (!string.IsNullOrEmpty(arguments.Securities[j].Name))
                        {
                            subscriptions.Add(new Subscription(arguments.Securities[j].Name, fieldsList, optionsList, cId));
                            _correlationIDToFieldsMapper.Add(cId, fieldsLocator);
                            _correlationIDs.Add(cId);
                            cId = new CorrelationID(Guid.NewGuid());
                        }
                    }

                    if (arguments.Fields == null || arguments.Fields.Count == 0)
                    {
                        return null;
                    }

                    // Columns are named after the untrimmed mnemonics.
                    for (int j = 0; j < arguments.Fields.Count; j++)
                    {
                        _responseData.AddColumn(arguments.Fields[j].DynamicMnemonic);
                    }

                    Service service = session.GetService(_serviceUri);
                    // Stored only after the fields check, so a call that returns early leaves the
                    // count unchanged and the next call is again treated as the first.
                    _subscriptions.Add(subscriptions);
                    return null;
                }
                catch (Exception ex)
                {
                    LoggerFacade.SafeWrite(TraceLevel.Error, "API subscription request creation has failed.", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Handles only MarketDataEvents messages whose correlation ID has a locator. Returns null
        /// when no cell changed and an ErrorResponse on responseError. Otherwise it returns the
        /// shared table with State replaced by the list of changed cells.
        /// </summary>
        public IApiV3Response CreateResponse(Event eventObj, Session session)
        {
            bool isData = false;
            List<CellTopic> cells = new List<CellTopic>();
            ErrorResponse errorResponse = null;
            try
            {
                foreach (Message msg in eventObj.GetMessages())
                {
                    Guid correlationId = (Guid)msg.CorrelationID.Object;
                    FieldsLocator fieldsLocator = _correlationIDToFieldsMapper.GetValue(msg.CorrelationID);
                    if (fieldsLocator != null && msg.MessageType.Equals(Name.GetName(_requestName)))
                    {

                        Element responseError = null;
                        if (msg.HasElement("responseError"))
                        {
                            responseError = msg.GetElement("responseError");
                        }

                        if (responseError != null)
                        {

                            errorResponse = new ErrorResponse(responseError.HasElement("code") ? responseError.GetElementAsString("code") : string.Empty, responseError.HasElement("category") ? responseError.GetElementAsString("category") : string.Empty, responseError.HasElement("subcategory") ? responseError.GetElementAsString("subcategory") : string.Empty, responseError.HasElement("message") ? responseError.GetElementAsString("message") : string.Empty);

                            errorResponse.State = _responseData.State;
                            throw new ResponseErrorException(errorResponse.ToString());
                        }

                        for (int i = 0; i < fieldsLocator.Fields.Count; i++)
                        {
                            string field = fieldsLocator.Fields[i].DynamicMnemonic;
                            CellTopic cell = new CellTopic();
                            // Fields missing or null in this tick leave their cells unchanged.
                            if (msg.HasElement(field) && !msg.GetElement(field).IsNull)
                            {
                                int securityIndex = GetSecurityIndex(msg.TopicName);
                                if (securityIndex >= 0)
                                {
                                    string value = string.Empty;
                                    IFieldFormatter fFormatter = null;
                                    if (_fieldsFormatMapper.TryGetValue(fieldsLocator.Fields[i].DynamicMnemonic.Trim().ToUpper(), out fFormatter))
                                    {
                                        value = fFormatter.Format(msg.GetElementAsString(field));
                                    }
                                    else
                                    {
                                        value = msg.GetElementAsString(field);
                                    }

                                    // The column is i plus the locator's offset, e.g. the second
                                    // field (i = 1) of a locator with Columns 3 goes to column 4.
                                    _responseData.Rows[securityIndex][i + fieldsLocator.Columns] = value;
                                    cell.row = securityIndex;
                                    cell.col = i + fieldsLocator.Columns;
                                    cell.value = value;
                                    cells.Add(cell);
                                    isData = true;
                                }
                            }

                        }
                    }
                }

                if (!isData)
                {
                    return null;
                }

                // State is overwritten by the cell list, so a later error response copies this
                // list as its State.
                _responseData.State = cells;
                return _responseData;
            }
            catch (ResponseErrorException ex)
            {
                LoggerFacade.SafeWrite(TraceLevel.Error, ex.Message, ex);
                return errorResponse;
            }
            catch (Exception ex)
            {
                LoggerFacade.SafeWrite(TraceLevel.Error, "Subscription response creation has failed.", ex);
                return null;
            }
        }

        private void ProcessRequestDataEvent(Event eventObj, Session session)
        {

        }

        private object[] GetNaObjectArray(int arrayLength)
        {
            object[] arr = new object[arrayLength];
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = "N.A";
            }

            return arr;
        }

        /// <summary>
        /// Returns -1 when the name is not mapped; names are compared upper-cased and trimmed,
        /// which gives the same keys CreateRequest wrote.
        /// </summary>
        private int GetSecurityIndex(string security)
        {
            int index = -1;
            if (!_securityToRowMapper.TryGetValue(security.ToUpper().Trim(), out index))
            {
                index = -1;
            }
            return index;
        }

        public string ServiceUri
        {
            get { return _serviceUri; }
        }

        public string RequestName
        {
            get { return string.Empty; }
        }

        public string ResponseName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Holds one ID per subscribed security, across all CreateRequest calls.
        /// </summary>
        public List<CorrelationID> CorrelationIDs
        {
            get { return _correlationIDs; }
        }
    }
}
