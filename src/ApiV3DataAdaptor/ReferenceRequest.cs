/*
 * Builds a Bloomberg reference-data request from the caller's securities, fields and overrides,
 * then turns the matching response events into a table held in one ReferenceResponseData.
 * CreateRequest must run first. It resets that table with one row per field, with the label in
 * column 0 and "N.A" in column 1. It also fills a per-field formatter map that CreateResponse and
 * GetFormattedValue read later. CreateResponse writes each security's values into that field's
 * row, at the column named after the security or else at column 1. Array-valued (bulk) fields go
 * through processBulkData, which formats each cell; when only one field was requested, the bulk
 * rows replace the whole table.
 */
using System;
using System.Collections.Generic;
using Bloomberg.Util;
using Bloomberglp.Blpapi;
using System.Diagnostics;
using System.Data;
using System.Text;
using System.Linq;
using ExpressData;

namespace ApiV3DataAdaptor
{
    /// <summary>
    /// Keeps state between CreateRequest and CreateResponse: each CreateRequest call replaces the
    /// table and flags, so every later response is read against the most recent request.
    /// </summary>
    public class ReferenceRequest : IApiV3Request
    {
        private static readonly Name SECURITY_DATA = new Name("securityData");
        private static readonly Name FIELD_ID = new Name("fieldId");
        private static readonly Name FIELD_EXCEPTIONS = new Name("fieldExceptions");
        private static readonly Name ERROR_INFO = new Name("errorInfo");
        private static readonly Name SECURITY_ERROR = new Name("securityError");
        private static readonly Name MESSAGE = new Name("message");
        /// <summary>
        /// Placeholder text written into cells that have no value.
        /// </summary>
        private static readonly string NA = "N.A";
        /// <summary>
        /// Bulk cell strings equal to this text, to its comma-decimal spelling below, or to
        /// int.MinValue's text are shown as NA rather than as numbers; the two spellings cover
        /// cultures writing the decimal separator as '.' or ','.
        /// </summary>
        private static readonly string MIN_NEGATIVE_VALUE = "-2.42453626619898E-14";
        private static readonly string LOCAL_MIN_NEGATIVE_VALUE = "-2,42453626619898E-14";
        /// <summary>
        /// Counts every securityData item seen, including items later skipped for an out-of-range
        /// sequence number; CreateRequest does not reset it.
        /// </summary>
        private int _numberOfReturnedSecurities;
        private DataSet _bulkData;
        private string _serviceUri = "//blp/refdata";
        private string _requestName = "ReferenceDataRequest";
        private string _responseName = "ReferenceDataResponse";
        private ReferenceResponseData _responseData;
        /// <summary>
        /// Keyed by trimmed, upper-cased mnemonic; DateTime fields without a widget format are
        /// absent, so their values fall through to the resolvers in GetFormattedValue.
        /// </summary>
        private Dictionary<string, IFieldFormatter> _fieldsFormatMapper;
        private IFieldsFormatResolver _fieldsTypeResolver;
        private IBulkFieldsFormatResolver _bulkFieldsTypeResolver;
        private bool _isAggregate;
        private bool _ignoreSecurityErrors;
        /// <summary>
        /// Set once the single-field bulk case has wiped the default rows and columns; while set,
        /// missing fields no longer write NA and the wipe is not repeated, so later securities'
        /// bulk rows are appended. CreateRequest clears it.
        /// </summary>
        private bool _hasBulkRows;
        public ReferenceRequest()
        {
            _fieldsFormatMapper = new Dictionary<string, IFieldFormatter>();
            _fieldsTypeResolver = new ReferenceFieldsFormatResolver();
            _bulkFieldsTypeResolver = new BulkFieldsFormatResolver();
        }

        /// <summary>
        /// Returns null, after logging, when there are no securities, no fields or when anything
        /// throws. arguments must be a ReferenceRequestArguments whose Columns has at least two
        /// entries, since every field row writes index 1. Security names are sent upper-cased and
        /// field mnemonics trimmed.
        /// </summary>
        public Request CreateRequest(Session session, IRequestArguments arguments, CorrelationID cId)
        {
            ReferenceRequestArguments requestArguments = arguments as ReferenceRequestArguments;
            _isAggregate = requestArguments.IsAggregate;
            _ignoreSecurityErrors = requestArguments.IgnoreSecurityErrors;
            try
            {

                List<RequestOverride> overridesList = requestArguments.Overrides;
                // The table is replaced before the empty checks below, so even a call that returns
                // null discards the previous response data.
                _responseData = new ReferenceResponseData(arguments.Securities, arguments.Fields, arguments.State);
                _hasBulkRows = false;

                Service service = session.GetService(_serviceUri);
                Request request = service.CreateRequest(_requestName);

                Element securities = request.GetElement("securities");
                Element fields = request.GetElement("fields");
                Element overrides = request.GetElement("overrides");
                request.Set("returnEids", true);

                if (arguments.Securities == null || arguments.Securities.Count == 0)
                {
                    return null;
                }

                for (int i = 0; i < arguments.Securities.Count; ++i)
                {
                    securities.AppendValue(arguments.Securities[i].Name.ToUpper());
                }

                if (arguments.Fields == null || arguments.Fields.Count == 0)
                {
                    return null;
                }

                object[] row = null;
                for (int j = 0; j < arguments.Fields.Count; j++)
                {
                    fields.AppendValue(arguments.Fields[j].DynamicMnemonic.Trim());

                    // One row per field, in request order and sized to the column list;
                    // CreateResponse finds a field's row by the field's index in Fields, so this
                    // order must match.
                    row = new object[requestArguments.Columns.Count];
                    row[0] = arguments.Fields[j].DynamicDisplayLabel;
                    row[1] = NA;
                    _responseData.AddRow(row);

                    // Non-date fields always get a formatter from FormatProvider; date fields get
                    // one only when a widget format is given. A repeated mnemonic overwrites the
                    // earlier entry, so the last field with that mnemonic decides the format.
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

                if (requestArguments.Columns != null)
                {
                    for (int i = 0; i < requestArguments.Columns.Count; ++i)
                    {
                        // Column names are upper-cased so CreateResponse can find a security's
                        // column by upper-casing the security string it receives; null names stay
                        // null.
                        _responseData.AddColumn(requestArguments.Columns[i] != null ? requestArguments.Columns[i].ToUpper() : requestArguments.Columns[i]);
                    }
                }

                // Each override becomes one fieldId/value element in the request's overrides
                // array.
                if (arguments.Fields != null && arguments.Fields.Count > 0)
                {
                    for (int i = 0; i < overridesList.Count; ++i)
                    {
                        Element overrideElement = overrides.AppendElement();
                        overrideElement.SetElement(FIELD_ID, overridesList[i].FieldId);
                        overrideElement.SetElement("value", overridesList[i].OverrideValue);
                    }
                }

                return request;
            }
            catch (Exception ex)
            {
                LoggerFacade.SafeWrite(TraceLevel.Error, "API reference request creation has failed.", ex);
                return null;
            }
        }

        /// <summary>
        /// Reads every message of the event but acts only on ReferenceDataResponse messages. A
        /// responseError yields an ErrorResponse carrying the request state. A security error that
        /// is not ignored returns the table at once with that message added, leaving later items
        /// and messages unread. Otherwise it returns the shared table, or null if CreateRequest
        /// never built one or anything else throws.
        /// </summary>
        public IApiV3Response CreateResponse(Event eventObj, Session session)
        {
            ErrorResponse errorResponse = null;
            try
            {
                if (_responseData == null) return null;

                foreach (Message msg in eventObj.GetMessages())
                {
                    Guid correlationId = (Guid)msg.CorrelationID.Object;

                    if (msg.MessageType.Equals(Name.GetName("ReferenceDataResponse")))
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


                        Element securities = msg.GetElement(SECURITY_DATA);
                        int numValues = securities.NumValues;

                        object[] data = null;
                        for (int i = 0; i < numValues; i++)
                        {
                            bool hasSecError = false;
                            Element item = securities.GetValueAsElement(i);
                            Element fieldData = item.GetElement("fieldData");
                            data = new object[_responseData.Columns.Count];
                            // Counted before the range check, so skipped items are included.
                            _numberOfReturnedSecurities++;
                            int sequenceNumber = item.GetElementAsInt32("sequenceNumber");
                            // sequenceNumber indexes the requested securities; an item pointing
                            // past the list is skipped, e.g. with 3 securities, sequence number 3
                            // is ignored.
                            if (_responseData.Securities.Count <= sequenceNumber)
                            {
                                continue;
                            }

                            // Each field exception adds only its message to Errors; the affected
                            // cell is then handled by the missing-field branch below.
                            if (item.HasElement(FIELD_EXCEPTIONS))
                            {
                                Element fieldExceptions = item.GetElement(FIELD_EXCEPTIONS);
                                for (int j = 0; j < fieldExceptions.NumValues; j++)
                                {
                                    Element fieldException = fieldExceptions.GetValueAsElement(j);
                                    string field = fieldException.GetElementAsString(FIELD_ID);
                                    string message = fieldException.GetElement(ERROR_INFO).GetElementAsString(MESSAGE);
                                    _responseData.AddErrors(message);
                                }
                            }

                            // With IgnoreSecurityErrors set, the message is dropped and
                            // hasSecError makes the missing-field branch write null rather than NA
                            // for this security.
                            if (item.HasElement(SECURITY_ERROR))
                            {
                                hasSecError = true;
                                if (!_ignoreSecurityErrors && item.HasElement(SECURITY_ERROR))
                                {
                                    string errorMessage = item.GetElement(SECURITY_ERROR).GetElementAsString(MESSAGE);
                                    _responseData.AddErrors(errorMessage);
                                    return _responseData;
                                }
                            }

                            foreach (Field field in _responseData.Fields)
                            {
                                string value = string.Empty;
                                List<object[]> bulkValue = null;
                                List<string> bulkHeaders = null;
                                // Finds this security's column by comparing its upper-cased name
                                // with the upper-cased column names; -1 sends values to column 1.
                                // E.g. columns [LABEL, VALUE, ABC] and security "abc" give index
                                // 2.
                                int securityIndex = _responseData.Columns.IndexOf(item.GetElementAsString("security") != null ? item.GetElementAsString("security").ToUpper() : item.GetElementAsString("security"));
                                if (fieldData.HasElement(field.Mnemonic.Trim()))
                                {
                                    Element fieldValue = fieldData.GetElement(field.Mnemonic.Trim());

                                    if (fieldValue.IsArray)
                                    {
                                        value = "Bulk Data...";
                                        bulkHeaders = new List<string>();

                                        bulkValue = processBulkData(field, item.GetElementAsString("security"), fieldValue, out bulkHeaders);
                                    }
                                    else
                                    {
                                        value = GetFormattedValue(field, fieldValue, -1);
                                    }

                                    int fieldIndex = _responseData.Fields.IndexOf(field);
                                    // Rows were created one per field, so fieldIndex picks that
                                    // field's row; after the single-field bulk wipe there are no
                                    // such rows and the freshly allocated data array is used
                                    // instead.
                                    data = _responseData.Rows.Count > fieldIndex ? _responseData.Rows[fieldIndex] : data;

                                    if (fieldIndex >= 0)
                                    {
                                        bool assignValue = true;
                                        if (bulkValue != null)
                                        {
                                            // With exactly one field, the bulk rows become the
                                            // table. The first time, the default field row and
                                            // requested columns are cleared, the bulk headers
                                            // become columns, and each security's rows are
                                            // appended. With several fields, the whole row list is
                                            // stored in column 1 of the field's row.
                                            if (_responseData.Fields.Count == 1)
                                            {
                                                if (!_hasBulkRows)
                                                {
                                                    _responseData.Rows.Clear();
                                                    _responseData.Columns.Clear();
                                                    _hasBulkRows = true;
                                                }
                                                // Headers are added only while there are no columns,
                                                // so later securities reuse the first security's
                                                // headers.
                                                if (bulkValue.Count > 0 && bulkValue[0] != null && _responseData.Columns.Count == 0)
                                                {
                                                    for (int ij = 0; ij < bulkHeaders.Count; ij++)
                                                    {
                                                        _responseData.AddColumn(bulkHeaders[ij]);
                                                    }
                                                }
                                                _responseData.Rows.AddRange(bulkValue);
                                                assignValue = false;
                                            }
                                            else
                                            {
                                                data[1] = bulkValue;
                                            }
                                        }
                                        else if (securityIndex >= 0)
                                        {
                                            data[securityIndex] = value;
                                        }
                                        else
                                        {
                                            data[1] = value;
                                        }

                                        if (assignValue)
                                        {
                                            _responseData.Rows[fieldIndex] = data;
                                        }

                                    }
                                }
                                else
                                {
                                    int fieldIndex = _responseData.Fields.IndexOf(field);

                                    // A field absent from fieldData keeps its row but gets NA, or
                                    // null when a security error was ignored; this is skipped in
                                    // bulk mode because the field rows no longer exist.
                                    if (fieldIndex >= 0 && _responseData.Rows.Count > fieldIndex && !_hasBulkRows)
                                    {
                                        data = _responseData.Rows[fieldIndex];

                                        value = hasSecError ? null : NA;

                                        if (securityIndex >= 0)
                                        {
                                            data[securityIndex] = value;
                                        }
                                        else
                                        {
                                            data[1] = value;
                                        }

                                        _responseData.Rows[fieldIndex] = data;

                                    }
                                }
                            }
                        }
                    }
                }

                return _responseData;
            }
            catch (ResponseErrorException ex)
            {
                LoggerFacade.SafeWrite(TraceLevel.Error, ex.Message, ex);
                return errorResponse;
            }
            catch (Exception ex)
            {
                LoggerFacade.SafeWrite(TraceLevel.Error, "reference response creation has failed.", ex);
                return null;
            }
        }

        /// <summary>
        /// Picks a formatter in order: the request's mapped formatter unless the element is a DATE,
        /// then the bulk resolver for a bulk column (columnIndex &gt;= 0) or the field resolver,
        /// and finally the raw string. DATE values that DateTime.TryParse accepts are reformatted
        /// as short dates. columnIndex -1 marks a single-value field.
        /// </summary>
        private string GetFormattedValue(Field field, Element item, int columnIndex)
        {
            string value = string.Empty;

            IFieldFormatter fFormatter = null;
            if (_fieldsFormatMapper.TryGetValue(field.Mnemonic.Trim().ToUpper(), out fFormatter) && item.Datatype != Bloomberglp.Blpapi.Schema.Datatype.DATE)
            {
                value = fFormatter.Format(item.GetValueAsString());
            }
            else
            {
                if (columnIndex >= 0)
                {
                    fFormatter = _bulkFieldsTypeResolver.Resolve(field, columnIndex);
                }
                else
                {
                    fFormatter = _fieldsTypeResolver.Resolve(field);
                }

                if (fFormatter != null)
                {
                    value = fFormatter.Format(item.GetValueAsString());
                }
                else
                {
                    if (item.Datatype == Bloomberglp.Blpapi.Schema.Datatype.DATE)
                    {
                        DateTime result = DateTime.Now;
                        if (DateTime.TryParse(item.GetValueAsString(), out result))
                        {
                            value = GetFormattedDate(result);
                        }
                        else
                        {
                            value = item.GetValueAsString();
                        }
                    }
                    else
                    {
                        value = item.GetValueAsString();
                    }
                }

            }

            return value;
        }

        /// <summary>
        /// Turns an array element into rows of RowDataValue cells: one row per array entry and one
        /// cell per sub-element. The header names, taken from the first entry's sub-element names,
        /// are returned in bulkColumn. When IsAggregate is set, all cells are joined into one
        /// string in a single row and only the first header is kept.
        /// </summary>
        private List<object[]> processBulkData(Field field, string security, Element data, out List<string> bulkColumn)
        {
            StringBuilder stringBuilder = null;
            List<object[]> rows = new List<object[]>();
            bulkColumn = new List<string>();
            if (_bulkData == null)
            {
                _bulkData = new DataSet();
            }

            if (_isAggregate)
            {
                stringBuilder = new StringBuilder();
            }

            if (data.NumValues > 0)
            {
                Element column = data.GetValueAsElement(0);
                int rowCount = 0;
                for (int i = 0; i < data.NumValues; i++)
                {
                    Element item = data.GetValueAsElement(i);
                    object[] rowData = new object[item.NumElements];
                    int j = 0;
                    RowDataValue rowDataValue = null;

                    foreach (Element element in item.Elements)
                    {
                        // Headers come from the first entry only, so an entry with extra
                        // sub-elements adds cells that have no header.
                        if (i == 0 && element.Name != null && !string.IsNullOrEmpty(element.Name.ToString()))
                        {
                            bulkColumn.Add(element.Name.ToString());
                        }

                        rowDataValue = new RowDataValue();
                        // Empty values become "Not Available" in the first column and NA
                        // elsewhere. The sentinel strings also become NA. Anything else is
                        // formatted with its column index so the bulk resolver can choose a
                        // per-column format.
                        if (string.IsNullOrEmpty(element.GetValueAsString()))
                        {
                            if (j == 0)
                            {
                                rowData[j] = "Not Available";
                            }
                            else
                            {
                                rowData[j] = NA;
                            }
                        }
                        else
                        {
                            if (int.MinValue.ToString() == element.GetValueAsString() || MIN_NEGATIVE_VALUE == element.GetValueAsString() || LOCAL_MIN_NEGATIVE_VALUE == element.GetValueAsString())
                            {
                                rowData[j] = NA;
                            }
                            else
                            {
                                rowData[j] = GetFormattedValue(field, element, j);
                            }
                        }

                        rowDataValue.CellType = CellType.None;
                        rowDataValue.Value = rowData[j];
                        // Formula keeps the text of the value; RowIndex and ColumnIndex are
                        // positions within this bulk array, not within the table.
                        rowDataValue.Formula = rowData[j].ToString();
                        rowDataValue.RowIndex = i;
                        rowDataValue.ColumnIndex = j;
                        rowData[j] = rowDataValue;
                        j++;
                    }

                    rows.Add(rowData);
                    rowCount++;
                }
            }

            // An empty array still yields one NA cell under a blank header when errors are already
            // recorded; these include earlier securities' errors and this item's field exceptions.
            if (_responseData.Errors != null && _responseData.Errors.Count > 0 && data.NumValues == 0)
            {
                bulkColumn.Add("");
                rows.Add(new object[] { new RowDataValue() { Value = NA, CellType = CellType.None, Formula = NA, RowIndex = 0, ColumnIndex = 0 } });
            }

            if (_isAggregate)
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    for (int j = 0; j < rows[i].Length; j++)
                    {
                        // Concatenates each cell's ToString text with no separator, e.g. two rows
                        // of two cells give one string of four parts.
                        stringBuilder.Append(rows[i][j].ToString());
                    }
                }

                rows.Clear();
                rows.Add(new object[] { stringBuilder.ToString() });
                if (bulkColumn.Count > 1)
                {
                    bulkColumn.RemoveRange(1, bulkColumn.Count - 1);
                }
            }

            return rows;
        }

        /// <summary>
        /// Round-trips the date through its current-culture text and back before taking the short
        /// date string; if that conversion throws, the input's short date is returned.
        /// </summary>
        private string GetFormattedDate(DateTime date)
        {
            try
            {
                DateTime dtResult = Convert.ToDateTime(date.ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo));
                return dtResult.ToShortDateString();
            }
            catch
            {
                return date.ToShortDateString();
            }
        }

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
    }
}
