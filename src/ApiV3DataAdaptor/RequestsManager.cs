/*
 * Keeps in-flight requests keyed by their correlation ID, with one lock serialising access so
 * callers on different threads can register, look up, replace and start requests. An ID must be
 * registered through Add or SetValue before CreateRequest is called for it.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Bloomberglp.Blpapi;

namespace ApiV3DataAdaptor
{
   public class RequestsManager
    {
        private readonly Dictionary<CorrelationID, IApiV3Request> _requestManager;
        private object _locker = new object();
        public RequestsManager()
        {
            _requestManager = new Dictionary<CorrelationID, IApiV3Request>();
        }

        /// <summary>
        /// Keeps the first request registered for an ID and ignores a second Add with the same ID;
        /// SetValue replaces the entry instead.
        /// </summary>
        public void Add(CorrelationID key, IApiV3Request value)
        {
            lock (_locker)
            {
                if (!_requestManager.ContainsKey(key))
                {
                    _requestManager.Add(key, value);
                }
            }
        }

        public bool ContainsKey(CorrelationID key)
        {
            lock (_locker)
            {
                return _requestManager.ContainsKey(key);
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the ID is unknown.
        /// </summary>
        public IApiV3Request GetValue(CorrelationID key)
        {
            lock (_locker)
            {

                IApiV3Request value = null;

                if (_requestManager.TryGetValue(key, out value))
                {
                    return value;
                }
                else
                {
                    return null;
                }
            }
        }

        public void SetValue(CorrelationID key, IApiV3Request value)
        {
            lock (_locker)
            {
                if (_requestManager.ContainsKey(key))
                {
                    _requestManager[key] = value;
                }
                else
                {

                    _requestManager.Add(key, value);
                }
            }
        }

        public void Clear()
        {
            lock (_locker)
            {
                _requestManager.Clear();
            }
        }

        /// <summary>
        /// Looks the request up by indexer, so an unregistered ID throws KeyNotFoundException. The
        /// lock is held while the request builds, so other manager calls wait until it returns.
        /// </summary>
        public void CreateRequest(Session session, IRequestArguments arguments, Bloomberglp.Blpapi.CorrelationID cId)
        {
            lock (_locker)
            {
                _requestManager[cId].CreateRequest(session, arguments, cId);
            }
        }

        public int Count
        {
            get
            {
                return _requestManager.Count;
            }
        }

        /// <summary>
        /// Returns a copy of the keys taken under the lock, so callers can iterate it while the
        /// table changes.
        /// </summary>
        public List<CorrelationID> CorrelationIDs
        {
            get
            {
                lock (_locker)
                {
                    return new List<CorrelationID>(_requestManager.Keys);
                }
            }
        }

        public List<IApiV3Request> Requests
        {
            get
            {
                lock (_locker)
                {
                    return new List<IApiV3Request>(_requestManager.Values);
                }
            }
        }
    }
}
