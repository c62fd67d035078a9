/*
 * Event data for OnApiV3ErrorResponse. It carries the error text, an optional exception and, for
 * error responses only, the response that failed.
 */
using System;

namespace ApiV3DataAdaptor
{
    public class OnApiV3ErrorResponseEventArg : EventArgs
    {
        private string _message;

        private Exception _exception;

        private IApiV3Response _response;

        /// <summary>
        /// Used for session, service and request failures that have no response object, so Response
        /// stays null.
        /// </summary>
        public OnApiV3ErrorResponseEventArg(string message, Exception exception)
        {
            _message = message;
            _exception = exception;
            _response = null;
        }

        public OnApiV3ErrorResponseEventArg(string message, Exception exception, IApiV3Response response)
        {
            _message = message;
            _exception = exception;
            _response = response;
        }

        public string Message
        {
            get { return _message; }
        }

        public Exception Exception
        {
            get { return _exception; }
        }

        public IApiV3Response Response
        {
            get { return _response; }
        }
    }
}
