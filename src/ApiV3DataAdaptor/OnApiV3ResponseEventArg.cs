using System;

namespace ApiV3DataAdaptor
{
    /// <summary>
    /// Wrapper class that wraps the single API3.0 response object.
    /// </summary>
    public class OnApiV3ResponseEventArg : EventArgs
    {
        /// <summary>
        /// Private variable to hold the API3.0 response object.
        /// </summary>
        private IApiV3Response _response;

        /// <summary>
        /// Constructor for the wrapper class.
        /// </summary>
        /// <param name="response">API3.0 response object <see cref="IApiV3Response"/>.</param>
        public OnApiV3ResponseEventArg(IApiV3Response response)
        {
            // May be null when a request started with BeginSendRequest failed or timed out.
            _response = response;
        }

        /// <summary>
        /// Gets the API3.0 response object.
        /// </summary>
        public IApiV3Response Response
        {
            get { return _response; }
        }
    }
}
