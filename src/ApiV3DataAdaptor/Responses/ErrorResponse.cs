/*
 * Represents a failed request as an IApiV3Response whose HasErrors is always true. Its four
 * descriptive strings come from the constructor and read back as Unknown when null or empty. Rows
 * and Columns return placeholders until something is added. Errors is built lazily from ToString.
 * Fields and Securities are always null.
 */
using System.Collections.Generic;

namespace ApiV3DataAdaptor
{
	public class ErrorResponse: IApiV3Response
	{
		/// <summary>
		/// Each of the four text getters returns this when its backing value is null or empty.
		/// </summary>
		private const string UNKNOWN = "Unknown";
		private List<string> _errors;
		private object _state;
		private readonly string _code;
		private readonly string _category;
		private readonly string _subcategory;
		private readonly string _message;
		private List<string> _columns;
		private List<object[]> _rows;
        private string _requestId;

		public ErrorResponse(string code, string category, string subcategory, string message)
		{
			_code = code;
			_category = category;
			_subcategory = subcategory;
			_message = message;
		}

		public string Code
		{
			get
			{
				return string.IsNullOrEmpty(_code) ? UNKNOWN : _code;
			}
		}

		public string Category
		{
			get
			{
				return string.IsNullOrEmpty(_category) ? UNKNOWN : _category;
			}
		}

		public string Subcategory
		{
			get
			{
				return string.IsNullOrEmpty(_subcategory) ? UNKNOWN : _subcategory;
			}
		}

		public string Message
		{
			get
			{
				return string.IsNullOrEmpty(_message) ? UNKNOWN : _message;
			}
		}

		public override string ToString()
		{
			return string.Format("ApiV3DataAdaptor returned an Error Response with Code: {0} Category: {1} Subcategory: {2} and Message {3}", Code, Category, Subcategory, Message);
		}

		public void AddRow(object[] row)
		{
			if (_rows == null)
			{
				_rows = new List<object[]>();
			}

			_rows.Add(row);
		}

		public void AddColumn(string columnName)
		{
			if (_columns == null)
			{
				_columns = new List<string>();
			}

			_columns.Add(columnName);
		}

		public void AddErrors(string error)
		{
		}

		public void ClearColumns()
		{
			if (_columns != null)
			{
				_columns.Clear();
			}
		}

		public List<Field> Fields
		{
			get
			{
				return null;
			}
		}

		public List<SecurityAdaptor> Securities
		{
			get
			{
				return null;
			}
		}

		public List<string> Columns
		{
			get
			{
				// With no columns added, returns a new list holding one empty name, which is the
				// same width as the one-cell placeholder row from Rows.
				if (_columns == null)
				{
					return new List<string>() { string.Empty };
				}

			return _columns;
			}
		}

		public List<object[]> Rows
		{
			get
			{
				// With no rows added, this builds a new placeholder list on every call and never
				// stores it, so a later AddRow starts from an empty list.
				if (_rows == null)
				{
					List<object[]> lst = new List<object[]>();
					lst.Add(new object[] { "Error - Data Not Available" });
					return lst;
				}

				return _rows;
			}
		}

		public List<string> Errors
		{
			get
			{
				// Built once on first read from ToString, so it carries the Unknown substitutions.
				// Later reads return the same list, even if values change.
				if (_errors == null)
				{
					_errors = new List<string>() { ToString() };
				}

				return _errors;
			}
		}

		public bool HasErrors
		{
			get
			{
				return true;
			}
		}

		public object State
		{
			get { return _state; }
			set { _state = value; }
		}

        public string RequestId
        {
            get { return _requestId; }
            set { _requestId = value; }
        }
    }
}
