using System.Collections.Concurrent;
using System.Collections.Generic;
using Bloomberglp.Blpapi;

namespace ApiV3DataAdaptor
{
   public class RequestsManager
    {
        private readonly Dictionary<CorrelationID, IApiV3Request> _reqeustManager;
        private object _locker = new object();
        public RequestsManager()
        {
            _reqeustManager = new Dictionary<CorrelationID, IApiV3Request>();
        }

        public void Add(CorrelationID key, IApiV3Request value)
        {
            lock (_locker)
            {
                if (!_reqeustManager.ContainsKey(key))
                {
                    _reqeustManager.Add(key, value);
                }
            }
        }

        public bool ContainsKey(CorrelationID key)
        {
            lock (_locker)
            {
                return _reqeustManager.ContainsKey(key);
            }
        }

        public IApiV3Request GetValue(CorrelationID key)
        {
            lock (_locker)
            {

                IApiV3Request value = null;

                if (_reqeustManager.TryGetValue(key, out value))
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
                if (_reqeustManager.ContainsKey(key))
                {
                    _reqeustManager[key] = value;
                }
                else
                {

                    _reqeustManager.Add(key, value);
                }
            }
        }

        public void Clear()
        {
            lock (_locker)
            {
                _reqeustManager.Clear();
            }
        }

        public void CreateRequest(Session session, IRequestArguments arguments, Bloomberglp.Blpapi.CorrelationID cId)
        {
            lock (_locker)
            {
                _reqeustManager[cId].CreateRequest(session, arguments, cId);
            }
        }

        public int Count
        {
            get
            {
                return _reqeustManager.Count;
            }
        }

        public List<CorrelationID> CorrelationIDs
        {
            get
            {
                lock (_locker)
                {
                    return new List<CorrelationID>(_reqeustManager.Keys);
                }
            }
        }

        public List<IApiV3Request> Requests
        {
            get
            {
                lock (_locker)
                {
                    return new List<IApiV3Request>(_reqeustManager.Values);
                }
            }
        }
    }
}
