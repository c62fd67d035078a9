/*
 * Builds a historical data request for the //blp/refdata service from HistoryRequestArguments and
 * turns the reply into a grid in HistoryResponseData. In that grid, the first column holds field
 * labels and each later column is one returned point in time. CreateRequest must run first on the
 * same instance, because it stores the arguments, creates the response data, fills the per-field
 * format map and records the relative-date flag. CreateResponse reads all of that state and
 * formats each cell through GetFormattedValue. It can then flip the date order with
 * ReverseChronological. A response-level error yields an ErrorResponse; other failures are logged
 * and give null.
 */
using Bloomberg.Util;
using Bloomberglp.Blpapi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace ApiV3DataAdaptor
{
    public class HistoryRequest : IApiV3Request
    {
        /// <summary>
        /// Set from the securityData element's NumValues on each response message; it is the count
        /// of the loop that walks that element's children.
        /// </summary>
        private int _numberOfReturnedSecurities;
        /// <summary>
        /// Created by CreateRequest with the requested securities, fields and state, then filled by
        /// CreateResponse and reordered by ReverseChronological; CreateResponse fails into its null
        /// path if CreateRequest never ran.
        /// </summary>
        private HistoryResponseData _responseData;
        /// <summary>
        /// Copied from the arguments in CreateRequest; when true, CreateResponse heads each date
        /// column with the point's RELATIVE_DATE element instead of its date element.
        /// </summary>
        private bool _returnRelativeDate;
        /// <summary>
        /// Arguments of the last CreateRequest call; CreateResponse reads ReverseChronological from
        /// it after all messages are parsed.
        /// </summary>
        private HistoryRequestArguments _historicalArguments;
        /// <summary>
        /// Formatter per field, keyed by trimmed uppercase mnemonic, filled in CreateRequest and
        /// consulted by GetFormattedValue only when the resolver gives no formatter. It is never
        /// cleared, so entries from earlier requests on the same instance stay, and a repeated
        /// mnemonic keeps the last formatter written.
        /// </summary>
        private readonly Dictionary<string, IFieldFormatter> _fieldsFormatMapper;

        /// <summary>
        /// Asked first for every cell's formatter; a non-null result takes precedence over the map
        /// entry.
        /// </summary>
        private readonly IFieldsFormatResolver _fieldsTypeResolver;
        /// <summary>
        /// Service, operation and response message type; ResponseName is matched against each
        /// message's type so other messages in an event are skipped.
        /// </summary>
        private string _serviceUri = "//blp/refdata";
        private string _requestName = "HistoricalDataRequest";
        private string _responseName = "HistoricalDataResponse";

        #region Symbol constants for API calls
        /// <summary>
        /// Element names reused for every lookup in CreateResponse and for building override
        /// entries, instead of being built per message.
        /// </summary>
        private static readonly Name SECURITY_DATA = new Name("securityData");
        private static readonly Name FIELD_ID = new Name("fieldId");
        private static readonly Name FIELD_EXCEPTIONS = new Name("fieldExceptions");
        private static readonly Name ERROR_INFO = new Name("errorInfo");
        private static readonly Name SECURITY_ERROR = new Name("securityError");
        private static readonly Name MESSAGE = new Name("message");
        private static readonly Name RESPONSE_ERROR = new Name("responseError");
        private static readonly Name RELATIVE_DATE = new Name("RELATIVE_DATE");
        #endregion

        public HistoryRequest()
        {
            _fieldsFormatMapper = new Dictionary<string, IFieldFormatter>();
            _fieldsTypeResolver = new HistoryFieldsFormatResolver();
        }

        #region IApiV3Request

        /// <summary>
        /// Builds the request and primes the shared state used to read its reply. Passing any
        /// arguments type other than HistoryRequestArguments leaves _historicalArguments null, so
        /// the first member access throws and the catch logs and returns null; any other failure
        /// inside is handled the same way. _responseData is replaced before the empty-security and
        /// empty-field checks, so a null return from those checks still resets it.
        /// </summary>
        public Request CreateRequest(Bloomberglp.Blpapi.Session session, IRequestArguments arguments, CorrelationID cId)
        {
            _historicalArguments = arguments as HistoryRequestArguments;
            try
            {
                List<RequestOverride> requestOverrides = _historicalArguments.Overrides;
                _responseData = new HistoryResponseData(arguments.Securities, arguments.Fields, arguments.State);
                // The service is looked up from the session on each call; the operation name
                // selects the schema whose securities, fields and overrides elements are filled
                // below.
                Service refdata = session.GetService(_serviceUri);
                Request request = refdata.CreateRequest(_requestName);

                //Get the security,field and overrides element in request
                Element securities = request.GetElement("securities");
                Element fields = request.GetElement("fields");
                Element ovs = request.GetElement("overrides");

                // A request with no securities or no fields is not built; the caller gets null.
                if (_historicalArguments.Securities == null || _historicalArguments.Securities.Count == 0)
                    return null;
                //append all the securities
                for (int i = 0; i < _historicalArguments.Securities.Count; ++i)
                {
                    // Securities are sent trimmed and uppercased, e.g. " abc xy " becomes "ABC
                    // XY".
                    securities.AppendValue(_historicalArguments.Securities[i].Name.Trim().ToUpper());
                }

                if (arguments.Fields == null || arguments.Fields.Count == 0)
                    return null;
                //append all the fields
                for (int i = 0; i < arguments.Fields.Count; i++)
                {
                    // The field is sent as its DynamicMnemonic, trimmed with its case kept, while
                    // the format map uses the uppercase form as key. Non-bulk fields always get a
                    // formatter; bulk fields get one only when formatForWidget is non-empty. Both
                    // branches add a missing key or overwrite an existing one with the same
                    // FormatProvider result.
                    fields.AppendValue(arguments.Fields[i].DynamicMnemonic.Trim());
                    //Save field format type
                    if (arguments.Fields[i].fieldType != ExpressData.TFieldFieldType.BULK)
                    {
                        //Save field type and format to create columns' cell properly, however FieldProperType format will be used for Live Updates
                        if (!_fieldsFormatMapper.ContainsKey(arguments.Fields[i].DynamicMnemonic.Trim().ToUpper()))
                        {
                            _fieldsFormatMapper.Add(arguments.Fields[i].DynamicMnemonic.Trim().ToUpper(), ExpressData.FormatProvider.GetFieldFormat(arguments.Fields[i].fieldType, arguments.Fields[i].formatForWidget));
                        }
                        else
                        {
                            _fieldsFormatMapper[arguments.Fields[i].DynamicMnemonic.Trim().ToUpper()] = ExpressData.FormatProvider.GetFieldFormat(arguments.Fields[i].fieldType, arguments.Fields[i].formatForWidget);
                        }
                    }
                    else if (!String.IsNullOrEmpty(arguments.Fields[i].formatForWidget))
                    {
                        //save field format If formatForWidget is not empty
                        if (!_fieldsFormatMapper.ContainsKey(arguments.Fields[i].DynamicMnemonic.Trim().ToUpper()))
                        {
                            _fieldsFormatMapper.Add(arguments.Fields[i].DynamicMnemonic.Trim().ToUpper(), ExpressData.FormatProvider.GetFieldFormat(arguments.Fields[i].fieldType, arguments.Fields[i].formatForWidget));
                        }
                        else
                        {
                            _fieldsFormatMapper[arguments.Fields[i].DynamicMnemonic.Trim().ToUpper()] = ExpressData.FormatProvider.GetFieldFormat(arguments.Fields[i].fieldType, arguments.Fields[i].formatForWidget);
                        }
                    }
                }



                //Append the overriders if exsit
                if (arguments.Fields != null && arguments.Fields.Count != 0)
                {
                    // Each override becomes one entry holding its FieldId and OverrideValue.
                    for (int i = 0; i < requestOverrides.Count; ++i)
                    {
                        Element fieldoverride = ovs.AppendElement();
                        fieldoverride.SetElement(FIELD_ID, requestOverrides[i].FieldId);
                        fieldoverride.SetElement("value", requestOverrides[i].OverrideValue);
                    }
                }
                //HistoryRequest 
                if (_historicalArguments.PeriodicityAdjustment != PeriodicityAdjustment.NONE)
                {
                    // The NONE members leave these elements unset; any other member is sent as its
                    // enum member name.
                    request.Set("periodicityAdjustment", _historicalArguments.PeriodicityAdjustment.ToString());
                }
                if (_historicalArguments.PeriodicitySelection != PeriodicitySelection.NONE)
                {
                    request.Set("periodicitySelection", _historicalArguments.PeriodicitySelection.ToString());
                }

                if (!String.IsNullOrEmpty(_historicalArguments.Currency))
                {
                    request.Set("currency", _historicalArguments.Currency);
                }

                // A non-empty relative start switches both dates to the relative strings,
                // uppercased and trimmed. Otherwise both absolute dates are sent as yyyyMMdd text
                // with no separators, and any relative end is ignored.
                if ((String.IsNullOrEmpty(_historicalArguments.RelativeStartDate)))
                {
                    request.Set("startDate", _historicalArguments.AbsoluteStartDate.ToString("yyyyMMdd"));
                    request.Set("endDate", _historicalArguments.AbsoluteEndDate.ToString("yyyyMMdd"));
                }
                else
                {
                    request.Set("startDate", _historicalArguments.RelativeStartDate.ToUpper().Trim());
                    request.Set("endDate", _historicalArguments.RelativeEndDate.ToUpper().Trim());

                }

                // Fill option and method are always sent by enum name, so the defaults in the
                // arguments apply when never set. returnEids is always requested; its eidsData
                // element is skipped when the response is parsed.
                request.Set("nonTradingDayFillOption", _historicalArguments.NonTradingDayFillOption.ToString());
                request.Set("nonTradingDayFillMethod", _historicalArguments.NonTradingDayFillMethod.ToString());
                request.Set("returnEids", true);
                request.Set("returnRelativeDate", _historicalArguments.ReturnRelativeDate);
                // Kept so CreateResponse knows which element to use as each column header.
                _returnRelativeDate = _historicalArguments.ReturnRelativeDate;

                if (!String.IsNullOrEmpty(_historicalArguments.CalendarCodes))
                {
                    request.Set("calendarCodeOverride", _historicalArguments.CalendarCodes);
                }
                return request;
            }
            catch (Exception ex)
            {
                // Any exception while building is logged and turned into a null request.
                LoggerFacade.SafeWrite(TraceLevel.Error, "API V3 request Creation has failed", ex);
                return null;
            }
        }

        /// <summary>
        /// Parses one event into _responseData. The result has a blank header column, then one
        /// column per returned point, and one row per field whose slot 0 is the display label.
        /// tempRows holds each field's row while points are read, keyed by uppercase mnemonic, with
        /// arrays sized from the point count of the fieldData being read.
        /// </summary>
        public IApiV3Response CreateResponse(Event eventObj, Bloomberglp.Blpapi.Session session)
        {
            ErrorResponse errorResponse = null;
            string securityVal = string.Empty;
            bool hasFieldError = false;
            Dictionary<string, object[]> tempRows = new Dictionary<string, object[]>();
            bool hasValidEID = false;
            try
            {
                foreach (Message msg in eventObj.GetMessages())
                {
                    // Messages of other types in the same event are ignored.
                    if (msg.MessageType.Equals(Name.GetName(this.ResponseName)))
                    {
                        Element requestfailure = null;
                        if (msg.HasElement(RESPONSE_ERROR))
                        {
                            requestfailure = msg.GetElement(RESPONSE_ERROR);
                        }
                        // A response-level error stops parsing. The ErrorResponse built here
                        // carries the request state and uses empty strings for any missing part.
                        // The ResponseErrorException handler below returns it instead of the data.
                        if (requestfailure != null)// If request failed return a error response
                        {
                            errorResponse = new ErrorResponse(requestfailure.HasElement("code") ? requestfailure.GetElementAsString("code") : string.Empty,
                                requestfailure.HasElement("category") ? requestfailure.GetElementAsString("category") : string.Empty,
                                requestfailure.HasElement("subcategory") ? requestfailure.GetElementAsString("subcategory") : string.Empty,
                                requestfailure.HasElement("message") ? requestfailure.GetElementAsString("message") : string.Empty);
                            errorResponse.State = _responseData.State;
                            throw new ResponseErrorException(errorResponse.ToString());
                        }

                        // securityData is read as one element whose children (security, fieldData,
                        // error entries) are found by name below.
                        Element securities = msg.GetElement(SECURITY_DATA);
                        _numberOfReturnedSecurities = securities.NumValues;

                        //check if there are any security errors
                        if (securities.HasElement(SECURITY_ERROR))
                        {
                            // A security error is recorded as text on the response data, and
                            // parsing continues with whatever fieldData is present.
                            Element securityError = securities.GetElement(SECURITY_ERROR);
                            _responseData.AddErrors(securityError.GetElementAsString(MESSAGE));
                        }
                        //check if there are any field errors
                        if (securities.HasElement(FIELD_EXCEPTIONS))
                        {
                            // hasValidEID marks a field-exceptions element beside an empty
                            // fieldData; every listed exception then adds its message and sets
                            // hasFieldError.
                            if (securities.GetElement("fieldData").NumValues == 0)
                            {
                                hasValidEID = true;
                            }
                            Element fieldsExceptionsArray = securities.GetElement(FIELD_EXCEPTIONS);

                            for (int y = 0; y < fieldsExceptionsArray.NumValues; ++y)
                            {
                                Element fieldException = fieldsExceptionsArray.GetValueAsElement(y);
                                var fieldId = fieldException.GetElementAsString(FIELD_ID);
                                Element errorInfo = fieldException.GetElement(ERROR_INFO);
                                var message = errorInfo.GetElementAsString(MESSAGE);
                                _responseData.AddErrors(message);
                                hasFieldError = true;
                            }
                        }
                        //check per security the field data
                        for (int i = 0; i < _numberOfReturnedSecurities; ++i)
                        {
                            // Children are visited by name: security sets the name used by later
                            // entries, fieldData produces the grid, and eidsData and anything else
                            // are skipped. The enclosing loop repeats this walk once per value
                            // counted in _numberOfReturnedSecurities, without using i.
                            foreach (Element security in securities.Elements)
                            {
                                switch (security.Name.ToString())
                                {
                                    case "security":
                                        securityVal = security.GetValueAsString();
                                        break;
                                    case "fieldData":
                                        //to used for column creation
                                        object[] fieldsName = new object[_responseData.Fields.Count + 2];

                                        // With field errors and no points, no columns or rows are
                                        // produced for this security.
                                        if (hasFieldError && security.NumValues == 0)
                                        {
                                            fieldsName[0] = securityVal + "Field Has Error";
                                        }
                                        else
                                        {
                                            // Blank header over the label column that every row
                                            // keeps in slot 0.
                                            _responseData.AddColumn("");
                                            int j = 1;
                                            DateTime tempdate = DateTime.Today;

                                            // Each point adds one column header and fills slot
                                            // pointData + 1 in every field's row; e.g. with 3
                                            // points rows have 4 slots: label, then points 0, 1
                                            // and 2.
                                            for (int pointData = 0; pointData < security.NumValues; pointData++)
                                            {
                                                int k = 0;
                                                object[] values = new object[_responseData.Fields.Count + 2];
                                                Element point = security.GetValueAsElement(pointData);

                                                Element itemDate = null;


                                                //adding data in the columns
                                                if (_returnRelativeDate)
                                                {
                                                    // A point lacking RELATIVE_DATE still gets a column,
                                                    // headed "N.A", so headers stay aligned with row
                                                    // slots.
                                                    if (point.HasElement(RELATIVE_DATE))
                                                    {
                                                        itemDate = point.GetElement(RELATIVE_DATE);
                                                        _responseData.AddColumn(itemDate.GetValueAsString());
                                                    }
                                                    else
                                                    {
                                                        _responseData.AddColumn("N.A");
                                                    }
                                                }
                                                else
                                                {
                                                    // The date text is parsed with the current culture
                                                    // and shown as a short date; text that fails to
                                                    // parse is used as is.
                                                    itemDate = point.GetElement("date");
                                                    if (DateTime.TryParse(itemDate.GetValueAsString(), out tempdate))
                                                    {
                                                        _responseData.AddColumn(tempdate.ToShortDateString());
                                                    }
                                                    else
                                                    {
                                                        _responseData.AddColumn(itemDate.GetValueAsString());
                                                    }
                                                }


                                                // Fields are walked in request order; k tracks the
                                                // position in values and is advanced in finally, so
                                                // a failing field still moves it on.
                                                foreach (Field loadedField in _responseData.Fields)
                                                {
                                                    try
                                                    {
                                                        // The lookup uses the field's Mnemonic: present
                                                        // fields take their value, and missing ones take
                                                        // "N.A" in the row and DBNull in values.
                                                        if (point.HasElement(loadedField.Mnemonic))
                                                        {
                                                            itemDate = point.GetElement(loadedField.Mnemonic);

                                                            // Array values are bulk data: only the "Bulk Data"
                                                            // marker is stored in values, and the field's row is
                                                            // not touched for this point.
                                                            if (itemDate.IsArray)
                                                            {
                                                                values[k] = "Bulk Data";
                                                            }
                                                            else
                                                            {
                                                                string value = GetFormattedValue(itemDate, loadedField);
                                                                values[k] = value;
                                                                object[] row = null;
                                                                // The first point carrying this field creates its
                                                                // row of NumValues + 1 slots. Slot 0 gets the
                                                                // display label found by matching a temporary Field
                                                                // through IndexOf, or the uppercase element name
                                                                // when no match is found. Later points only fill
                                                                // their own slot.
                                                                if (!tempRows.ContainsKey(itemDate.Name.ToString().ToUpper().Trim()))
                                                                {
                                                                    tempRows.Add(itemDate.Name.ToString().ToUpper().Trim(), new object[security.NumValues + 1]);
                                                                    row = tempRows[itemDate.Name.ToString().ToUpper().Trim()];
                                                                    //Get the display label of the given mnemonic
                                                                    var findTemp = new Field(itemDate.Name.ToString().ToUpper().Trim(), "", loadedField.Overrideable, loadedField.Overridden);
                                                                    int location = _responseData.Fields.IndexOf(findTemp);
                                                                    if (location >= 0)
                                                                    {
                                                                        row[0] = _responseData.Fields[location].DisplayLabel;
                                                                        row[pointData + 1] = value;
                                                                        tempRows[itemDate.Name.ToString().ToUpper().Trim()] = row;
                                                                    }
                                                                    else
                                                                    {
                                                                        row[0] = itemDate.Name.ToString().ToUpper().Trim();
                                                                        row[pointData + 1] = value;
                                                                        tempRows[itemDate.Name.ToString().ToUpper().Trim()] = row;
                                                                    }
                                                                    j++;
                                                                }
                                                                else
                                                                {
                                                                    row = tempRows[itemDate.Name.ToString().ToUpper().Trim()];
                                                                    row[pointData + 1] = value;
                                                                    tempRows[itemDate.Name.ToString().ToUpper().Trim()] = row;
                                                                }

                                                                // A row is passed to AddRow once slot NumValues - 1
                                                                // is non-null. With 3 points that slot belongs to
                                                                // point 1, so the check first passes there and
                                                                // passes again at point 2. The Rows.Count <
                                                                // Fields.Count guard stops further adds once there
                                                                // are as many rows as fields. With 1 point the slot
                                                                // is the label, so the row is added at once.
                                                                if (tempRows[itemDate.Name.ToString().ToUpper().Trim()][security.NumValues - 1] != null)
                                                                {
                                                                    if (_responseData.Rows == null)
                                                                    {
                                                                        _responseData.AddRow(tempRows[itemDate.Name.ToString().ToUpper().Trim()]);
                                                                    }

                                                                    else if (_responseData.Rows.Count < _responseData.Fields.Count)
                                                                    {
                                                                        _responseData.AddRow(tempRows[itemDate.Name.ToString().ToUpper().Trim()]);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Mirrors the branch above, keyed by the field's own
                                                            // uppercase Mnemonic and storing "N.A" in its slot.
                                                            values[k] = DBNull.Value;
                                                            object[] row = null;

                                                            if (!tempRows.ContainsKey(loadedField.Mnemonic.ToUpper().Trim()))
                                                            {
                                                                tempRows.Add(loadedField.Mnemonic.ToUpper().Trim(), new object[security.NumValues + 1]);
                                                                row = tempRows[loadedField.Mnemonic.ToUpper().Trim()];
                                                                //Get the display label of the given mnemonic
                                                                var findTemp = new Field(loadedField.Mnemonic.ToUpper().Trim(), "", loadedField.Overrideable, loadedField.Overridden);
                                                                int location = _responseData.Fields.IndexOf(findTemp);
                                                                if (location >= 0)
                                                                {
                                                                    row[0] = _responseData.Fields[location].DisplayLabel;
                                                                    row[pointData + 1] = "N.A";
                                                                    tempRows[loadedField.Mnemonic.ToUpper().Trim()] = row;
                                                                }
                                                                else
                                                                {
                                                                    row[0] = loadedField.Mnemonic.ToUpper().Trim();
                                                                    row[pointData + 1] = "N.A";
                                                                    tempRows[loadedField.Mnemonic.ToUpper().Trim()] = row;
                                                                }
                                                                j++;
                                                            }
                                                            else
                                                            {
                                                                row = tempRows[loadedField.Mnemonic.ToUpper().Trim()];
                                                                row[pointData + 1] = "N.A";
                                                                tempRows[loadedField.Mnemonic.ToUpper().Trim()] = row;
                                                            }
                                                            // Same add rule as above: slot NumValues - 1 filled
                                                            // and fewer rows than fields.
                                                            if (tempRows[loadedField.Mnemonic.ToUpper().Trim()][security.NumValues - 1] != null)
                                                            {
                                                                if (_responseData.Rows == null)
                                                                {
                                                                    _responseData.AddRow(tempRows[loadedField.Mnemonic.ToUpper().Trim()]);
                                                                }

                                                                else if (_responseData.Rows.Count < _responseData.Fields.Count)
                                                                {
                                                                    _responseData.AddRow(tempRows[loadedField.Mnemonic.ToUpper().Trim()]);
                                                                }
                                                            }

                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // A failure on one field is logged and its message
                                                        // put in values; the remaining fields of the point
                                                        // are still read.
                                                        LoggerFacade.SafeWrite(TraceLevel.Error, "API History response creation has failed.", ex);
                                                        values[k] = ex.Message;
                                                    }
                                                    finally
                                                    {
                                                        k++;
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    case "eidsData":
                                        break;
                                }
                            }
                        }
                    }
                }

                // Reversal runs once after every message is parsed, so headers and rows flip
                // together.
                if (_historicalArguments.ReverseChronological)
                {
                    this.ReverseChronological();
                }
                // Holds when some message had a field-exceptions element beside empty fieldData
                // and no message listed any exception. It adds two blank headers and, for each
                // field, a two-cell row with its label and "N.A".
                if (!hasFieldError & hasValidEID)
                {
                    _responseData.AddColumn(string.Empty);
                    _responseData.AddColumn(string.Empty);
                    for (int j = 0; j < _responseData.Fields.Count; j++)
                    {
                        _responseData.AddRow(new object[] { _responseData.Fields[j].DisplayLabel, "N.A" });
                    }
                }
                return _responseData;
            }
            catch (ResponseErrorException ex)
            {
                // Reached only for a response-level error; the prepared ErrorResponse is returned
                // in place of the data.
                LoggerFacade.SafeWrite(TraceLevel.Error, ex.Message, ex);
                return errorResponse;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and the caller gets null.
                LoggerFacade.SafeWrite(TraceLevel.Error, "History response creation has failed.", ex);
                return null;
            }
        }
        /// <summary>
        /// Takes one of three paths, starting with the resolver's formatter when it returns one.
        /// Otherwise it uses the formatter CreateRequest stored under the field's trimmed uppercase
        /// Mnemonic, but rewrites text reading exactly as MM/dd/yyyy or yyyy-MM-dd (invariant
        /// culture) as a short date in the current culture. Failing both, it returns the raw
        /// string.
        /// </summary>
        private string GetFormattedValue(Element item, Field loadedField)
        {
            string value = string.Empty;
            var formatter = _fieldsTypeResolver.Resolve(loadedField);

            if (formatter != null)
            {
                value = formatter.Format(item.GetValueAsString());
            }
            else if (_fieldsFormatMapper.TryGetValue(loadedField.Mnemonic.Trim().ToUpper(), out formatter))
            {
                // The initial value is overwritten by TryParseExact and only read after a
                // successful parse.
                var tempdate = DateTime.Now;
                //We check the type of populated value, if item is date then call date format else call normal format.
                if (DateTime.TryParseExact(item.GetValueAsString(), "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out tempdate)
                    || DateTime.TryParseExact(item.GetValueAsString(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tempdate))
                {
                    value = tempdate.ToShortDateString();
                }
                else
                {
                    value = formatter.Format(item.GetValueAsString());
                }
            }
            else
            {
                value = item.GetValueAsString();
            }

            return value;
        }
        /// <summary>
        /// Reverses date order while keeping position 0 in place, for the headers and for each row.
        /// E.g. headers ["", d1, d2, d3] become ["", d3, d2, d1], and a row [label, v1, v2, v3]
        /// becomes [label, v3, v2, v1]. It does nothing when Columns or Rows is null.
        /// </summary>
        public void ReverseChronological()
        {
            if (_responseData.Columns == null || _responseData.Rows == null)
            {
                return;
            }
            _responseData.Columns.Reverse(1, _responseData.Columns.Count - 1);
            List<object> tempList = new List<object>();

            for (int i = 0; i < _responseData.Rows.Count; i++)
            {
                // Each row is copied into a list, reversed from slot 1 and written back as a new
                // array.
                tempList = new List<object>(_responseData.Rows[i]);
                tempList.Reverse(1, tempList.Count - 1);
                _responseData.Rows[i] = tempList.ToArray();
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// Fixed names used to create the request and to match response messages.
        /// </summary>
        public string RequestName
        {
            get { return _requestName; }
        }

        public string ResponseName
        {
            get { return _responseName; }
        }

        public string ServiceUri
        {
            get { return _serviceUri; }
        }

        #endregion
    }
}
