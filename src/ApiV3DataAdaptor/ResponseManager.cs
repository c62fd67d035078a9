/*
 * Keeps a map from each CorrelationID to the IApiV3Response built for it, so responses can be
 * stored and looked up by the ID of the request or subscription they belong to. Every method takes
 * the same lock, so callers on different threads never touch the dictionary at the same time. Add
 * and SetValue both insert or overwrite, and GetValue returns null for an unknown key.
 */
using Bloomberglp.Blpapi;
using System.Collections.Generic;

namespace ApiV3DataAdaptor
{
    public class ResponseManager
    {
        #region Private Properties

        /// <summary>
        /// Only ever read or written inside a lock on _locker.
        /// </summary>
        private readonly Dictionary<CorrelationID, IApiV3Response> _responseManager;

        /// <summary>
        /// One lock object shared by every method, so no read can interleave with a write or Clear.
        /// </summary>
        private object _locker = new object();

        #endregion

        #region Constructor

        public ResponseManager()
        {
            _responseManager = new Dictionary<CorrelationID, IApiV3Response>();
        }

        #endregion

        #region Add

        /// <summary>
        /// Overwrites an existing entry instead of throwing as Dictionary.Add would on a duplicate
        /// key, so it behaves the same as SetValue.
        /// </summary>
        public void Add(CorrelationID key, IApiV3Response value)
        {
            lock (_locker)
            {
                if (!_responseManager.ContainsKey(key))
                {
                    _responseManager.Add(key, value);
                }
                else
                {
                    _responseManager[key] = value;
                }
            }
        }
        #endregion

        #region Contains

        public bool ContainsKey(CorrelationID key)
        {
            lock (_locker)
            {
                return _responseManager.ContainsKey(key);
            }
        }
        #endregion

        #region GetValue

        /// <summary>
        /// Returns null both for a missing key and for a key stored with a null value.
        /// </summary>
        public IApiV3Response GetValue(CorrelationID key)
        {
            lock (_locker)
            {
                IApiV3Response response = null;
                if (_responseManager.TryGetValue(key, out response))
                {
                    return response;
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion

        #region SetValue

        public void SetValue(CorrelationID key, IApiV3Response value)
        {
            lock (_locker)
            {
                if (_responseManager.ContainsKey(key))
                {
                    _responseManager[key] = value;
                }
                else
                {
                    _responseManager.Add(key, value);
                }
            }
        }

        #endregion

        #region Clear

        public void Clear()
        {
            lock (_locker)
            {
                _responseManager.Clear();
            }
        }
        #endregion
    }
}
