/*
 * Accumulates a subscription result. Securities and fields are fixed at construction, while rows,
 * columns and errors are added one at a time into lists created on first use, so each stays null
 * until its first add. DataMatrix is a separate grid set from outside. Equality and hashing depend
 * only on State, compared as lowercased, trimmed text.
 */
using System.Collections.Generic;
using ExpressData;

namespace ApiV3DataAdaptor
{
	/// <summary>
	///     A type that contains the data for a subscription response.
	/// </summary>
	public class SubscriptionResponseData: IApiV3Response
	{
        /// <summary>
        /// readonly fixes only the list references; their contents can still change through the
        /// getters.
        /// </summary>
        private readonly List<SecurityAdaptor> _securities;
        private readonly List<Field> _fields;
        private List<object[]> _rows;
        private List<string> _columns;
        private List<string> _errors;
        /// <summary>
        /// Held alongside Rows; nothing in this class keeps the two in step.
        /// </summary>
        private object[,] _dataMatrix;
        private bool _hasErrors;
        private object _state;
        private string _requestId;

		/// <summary>
		/// Converts each TField into a Field via LoadFields. fields must not be null because its
		/// Count is read.
		/// </summary>
		public SubscriptionResponseData(List<SecurityAdaptor> securities, List<TField> fields, object state)
		{
            _securities = securities;
			_fields = LoadFields(fields);
            _state = state;
		}

		public SubscriptionResponseData(List<SecurityAdaptor> securities, List<Field> fields, object state)
        {
            _securities = securities;
            _fields = fields;
            _state = state;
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
            
            // Names are stored as given, null included.
            _columns.Add(columnName);
        }

        public void AddErrors(string error)
        {
            // The first error sets the flag and creates the list. HasErrors is therefore true
            // exactly when at least one error was added, and Errors stays null until then.
            if (!_hasErrors)
            {
                _hasErrors = true;
                _errors = new List<string>();
            }
            _errors.Add(error);
        }

		public void ClearColumns()
		{
			if (_columns != null)
			{
				// Blanks each name in place instead of removing it, so the column count is kept.
				// For example, ["A","B"] becomes two empty strings.
				for (int i = 0; i < _columns.Count; i++)
				{
					_columns[i] = string.Empty;
				}
			}
		}

		private List<Field> LoadFields(List<TField> fields)
		{
			// Pre-sized to the input count; each Field copies DynamicMnemonic,
			// DynamicDisplayLabel, overrideable and overridden, in the same order as the input.
			List<Field> resultFields = new List<Field>(fields.Count);
			Field field = null;
			for (int i = 0; i < fields.Count; i++)
			{
				field = new Field(fields[i].DynamicMnemonic, fields[i].DynamicDisplayLabel, fields[i].overrideable, fields[i].overridden);
				resultFields.Add(field);
			}

			return resultFields;
		}

        public List<Field> Fields
        {
            get
            {
                return _fields;
            }
        }

        public List<SecurityAdaptor> Securities
        {
            get
            {
                return _securities;
            }
        }

        public List<string> Columns
        {
            get
            {
                return _columns;
            }
        }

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

        public List<string> Errors
        {
            get
            {
                return _errors;
            }
        }

        public bool HasErrors
        {
            get
            {
                return _hasErrors;
            }
        }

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

        public object[,] DataMatrix 
        {
        	get { return _dataMatrix; }
        	set { _dataMatrix = value; }
        }

        public string RequestId
        {
            get { return _requestId; }
            set { _requestId = value; }
        }

        public override bool Equals(object obj)
        {
            IApiV3Response responseArgs = (IApiV3Response) obj;
            // Two null States compare equal. Otherwise both ToString values are lowercased and
            // trimmed first, so " Sub1" equals "sub1". Rows and columns are not compared.
            if (_state == null) return (responseArgs.State == null)?true:false;
            if (responseArgs.State == null) return false;
            return _state.ToString().ToLower().Trim().Equals(responseArgs.State.ToString().ToLower().Trim());
        }

		public override int GetHashCode()
		{
			// Uses the same normalised State text as Equals so equal instances hash alike; a null
			// State hashes to -1.
			if (_state == null) return -1;
			return _state.ToString().ToLower().Trim().GetHashCode();
		}
	}
}
