using System;

namespace ApiV3DataAdaptor
{
    /// <summary>
    /// This exception is raised whenever the reponse matches the generic subclas.
    /// </summary>
    public class ResponseErrorException : Exception
    {
        /// <summary>
        /// OnResponse builds this from the error response's ToString text.
        /// </summary>
        public ResponseErrorException(String message) : base (message)
        {
        }

        public ResponseErrorException()
        {
        }

        public ResponseErrorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
