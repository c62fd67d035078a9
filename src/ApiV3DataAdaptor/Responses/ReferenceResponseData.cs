using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using Bloomberg.Util;
using ExpressData;

namespace ApiV3DataAdaptor
{
    /// <summary>
    /// A type that contains the data for a Reference response
    /// </summary>
	[Serializable]
    [XmlInclude(typeof(RowDataValue))]
    public class ReferenceResponseData:IApiV3Response
    {
        /// <summary>
        /// Rows, columns and errors stay null until the first Add call, so an empty response
        /// exposes null lists, not empty ones.
        /// </summary>
        private List<SecurityAdaptor> _securities;
        private List<Field> _fields;
        private List<object[]> _rows;
        private List<string> _columns;
        private List<string> _errors;
        private bool _hasErrors;
        private object _state;
        private string _requestId;

        public ReferenceResponseData()
        {
        }

		/// <summary>
		/// Creates a ResponseData instance with the specified securities, fields and response state.
		/// </summary>
		/// <param name="securities">The securities.</param>
		/// <param name="fields">The fields.</param>
		/// <param name="state">The response state.</param>
		public ReferenceResponseData(List<SecurityAdaptor> securities, List<Field> fields, object state)
        {
            // The lists are stored by reference, not copied. Later changes by the caller show
            // through Securities and Fields.
            _securities = securities;
            _fields = fields;
			_state = state;
        }

		/// <summary>
		/// Creates a ResponseData instance with the specified securities, fields and response state.
		/// </summary>
		/// <param name="securities">The securities.</param>
		/// <param name="fields">The fields.</param>
		/// <param name="state">The response state.</param>
		public ReferenceResponseData(List<SecurityAdaptor> securities, List<TField> fields, object state)
		{
			_securities = securities;
			_fields = LoadFields(fields);
			_state = state;
		}

		/// <summary>
		/// Adds the specified row to the response
		/// </summary>
		/// <param name="row">The row.</param>
        public void AddRow(object[] row)
        {
            if (_rows == null)
            {
                _rows = new List<object[]>(); 
            }

            _rows.Add(row);
        }

		/// <summary>
		/// Adds the column name to the collection of columns.
		/// </summary>
		/// <param name="columnName">Name of the column.</param>
        public void AddColumn(string columnName)
        {
            if (_columns == null)
            {
                _columns = new List<string>();
            }
            
            // Null names become empty strings, so TrimColumnsAndRows can call Trim on every column
            // without meeting null.
            if (columnName == null)
            {
                _columns.Add(string.Empty);
                return;
            }
            _columns.Add(columnName);
        }

		/// <summary>
		/// Adds an error to the response
		/// </summary>
		/// <param name="error">The error.</param>
        public void AddErrors(string error)
        {
            // The first error sets HasErrors and creates the list. Errors has no setter, so it
            // stays null exactly when HasErrors is false.
            if (!_hasErrors)
            {
                _hasErrors = true;
                _errors = new List<string>();
            }
            _errors.Add(error);
        }

		/// <summary>
		/// Clears out the columns in the instance of the response data.
		/// </summary>
		public void ClearColumns()
		{
			if (_columns != null)
			{
				// Names are blanked, not removed, so column positions keep lining up with the
				// cells of each row.
				for (int i = 0; i < _columns.Count; i++)
				{
					_columns[i] = string.Empty;
				}
			}
		}

		/// <summary>
		/// Trims the excess empty columns and rows from a response that occur because of field expansion.
		/// </summary>
		public void TrimColumnsAndRows()
		{
			// Example: five column names and a widest row of three cells leave three names. If
			// those three are all blank or whitespace, they become empty strings. Rows themselves
			// are not changed here.
			try
			{
				// The widest row sets how many names are kept. Names past it have no cell in any
				// row.
				int maxColumns = Rows.Max(cells => cells.Count());
				if (maxColumns < Columns.Count)
				{
					Columns.RemoveRange(maxColumns, Columns.Count - maxColumns);
				}

				// Whitespace-only names count as empty. When every name is empty, ClearColumns
				// blanks them but keeps their count.
				bool sectionIsEmpty = Columns.All(column => string.IsNullOrEmpty(column.Trim()));
				if (sectionIsEmpty)
				{
					ClearColumns();
				}
			}
			catch (System.ArgumentNullException){} // One of the lists might be null - ignore and proceed
			catch (System.NullReferenceException){} // A row or column might be null - ignore and proceed
		}

		/// <summary>
		/// Loads the fields for the response.
		/// </summary>
		/// <param name="fields">The fields.</param>
		/// <returns></returns>
        private List<Field> LoadFields(List<TField> fields)
        {
			// Copies each TField into a Field in the same order. A null list throws.
			List<Field> resultFields = new List<Field>(fields.Count);
			Field field = null;
			for (int i = 0; i < fields.Count; i++)
			{
				field = new Field(fields[i].DynamicMnemonic, fields[i].DynamicDisplayLabel, fields[i].overrideable, fields[i].overridden);
				resultFields.Add(field);
			}

			return resultFields;
        }

		/// <summary>
		/// Gets the fields in the response.
		/// </summary>
		[XmlArray]
        [XmlArrayItem(ElementName="Field")]
        public List<Field> Fields
        {
            get
            {
                return _fields;
            }
            set
            {
                _fields = value;
            }
        }

		/// <summary>
		/// Gets the securities (topics) in the response.
		/// </summary>
		[XmlArray]
        [XmlArrayItem]
        public List<SecurityAdaptor> Securities
        {
            get
            {
                return _securities;
            }
            set
            {
                _securities = value;
            }
        }

		/// <summary>
		/// Gets the columns in the response.
		/// </summary>
		[XmlArray]
        [XmlArrayItem]
        public List<string> Columns
        {
            get
            {
                return _columns;
            }
            set
            {
                _columns = value;
            }
        }

		/// <summary>
		/// Gets the rows in the response.
		/// </summary>
		[XmlArray]
        [XmlArrayItem]
        public List<object[]> Rows
        {
            get
            {
                return _rows;
            }
            set
            {
                _rows = value;
            }
        }

		/// <summary>
		/// Gets the errors for the response.
		/// </summary>
		[XmlArray]
        [XmlArrayItem]
		public List<string> Errors
        {
            get
            {
                return _errors;
            }
        }

		/// <summary>
		/// Has errors flag that indicates whether this response has errors.
		/// </summary>
		public bool HasErrors
        {
            get
            {
                return _hasErrors;
            }
        }

		/// <summary>
		/// Gets or sets the state of the response.
		/// </summary>
		public object State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }

		/// <summary>
		/// Gets or sets the request identifier of the response.
		/// </summary>
		/// <value>
		/// The request identifier.
		/// </value>
        public string RequestId
        {
            get { return _requestId; }
            set { _requestId = value; }
        }

        /// <summary>
        /// Equality rests on State alone, compared as lower-cased, trimmed ToString text. Rows,
        /// columns and errors are ignored, and two null states are equal. obj must implement
        /// IApiV3Response, or the cast throws.
        /// </summary>
        public override bool Equals(object obj)
        {
            IApiV3Response responseArgs = (IApiV3Response) obj;
		    if (_state == null) return (responseArgs.State == null)?true:false;
		    if (responseArgs.State == null) return false;
		    return _state.ToString().ToLower().Trim().Equals(responseArgs.State.ToString().ToLower().Trim());
        }

		/// <summary>
		/// Hashes the same normalized State text as Equals, so equal responses hash alike. Every
		/// null-state response hashes to -1.
		/// </summary>
		public override int GetHashCode()
		{
			if (_state == null) return -1;
			return _state.ToString().ToLower().Trim().GetHashCode();
		}
	}
}
