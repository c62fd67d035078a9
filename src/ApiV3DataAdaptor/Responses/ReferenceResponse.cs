using System;
using System.Data;

namespace ApiV3DataAdaptor
{
	/// <summary>
	/// Read-only pairing of a DataTable with the response data it was built from. The parameterless
	/// constructor leaves both Data and ResponseData null.
	/// </summary>
	[Serializable]
	public class ReferenceResponse
	{
		private DataTable _data;
		private HistoryResponseData _responseData;

		/// <summary>
		/// Initializes a new instance of the <see cref="ReferenceResponse"/> class.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="responseArguments">The response arguments.</param>
        public ReferenceResponse(DataTable data, HistoryResponseData responseArguments)
        {
            // Both references are kept as given; nothing is copied or checked for null.
            _data = data;
            _responseData = responseArguments;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="ReferenceResponse"/> class.
		/// </summary>
		public ReferenceResponse()
		{

		}
		
		/// <summary>
		/// Gets the <see cref="System.Data.DataTable"/> object for the response.
		/// </summary>
		/// <value>
		/// The data of the response.
		/// </value>
		public DataTable Data
        {
			get { return _data; }
        }

		/// <summary>
		/// Gets the response data that holds onto the information for the response.
		/// </summary>
		/// <value>
		/// The response data.
		/// </value>
		public HistoryResponseData ResponseData
        {
			get { return _responseData; }
        }
	}
}
