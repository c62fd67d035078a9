// Stand-in for Bloomberg API 3.0's Session (Bloomberglp.Blpapi): in place of a terminal it answers from
// the JSON data file named by BLPAPI_STANDIN_DATA (see Terminal), and raises its events on a thread of its own.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Bloomberglp.Blpapi
{
    /// <summary>
    /// A session with the stand-in terminal.
    /// </summary>
    public class Session
    {
        private static readonly string[] SERVICES = { "//blp/refdata", "//blp/mktdata", "//blp/tasvc" };
        private readonly EventHandler _handler;
        private readonly BlockingCollection<Event> _events = new BlockingCollection<Event>();
        private readonly HashSet<CorrelationID> _cancelled = new HashSet<CorrelationID>();
        private Terminal _terminal;

        /// <summary>
        /// Creates the session; its events go to the handler.
        /// </summary>
        public Session(SessionOptions options, EventHandler handler)
        {
            _handler = handler;
        }

        /// <summary>
        /// Starts the session; false when the data file is unset or cannot be read.
        /// </summary>
        public bool Start()
        {
            _terminal = Terminal.Load(Environment.GetEnvironmentVariable("BLPAPI_STANDIN_DATA"));
            if (_terminal == null)
            {
                return false;
            }
            new Thread(Dispatch) { IsBackground = true }.Start();
            Raise(new Event(Event.EventType.SESSION_STATUS, new Message("SessionStarted", null, null, new JObject())));
            return true;
        }

        /// <summary>
        /// Ends the session.
        /// </summary>
        public void Stop()
        {
            _events.CompleteAdding();
        }

        /// <summary>
        /// Opens the service; true for refdata, mktdata and tasvc.
        /// </summary>
        public bool OpenService(string serviceUri)
        {
            if (!SERVICES.Contains(serviceUri))
            {
                return false;
            }
            Raise(new Event(Event.EventType.SERVICE_STATUS, new Message("ServiceOpened", null, null, new JObject { { "serviceName", serviceUri } })));
            return true;
        }

        /// <summary>
        /// Gets the service.
        /// </summary>
        public Service GetService(string serviceUri)
        {
            return new Service();
        }

        /// <summary>
        /// Sends the request; its answer arrives on the queue as one RESPONSE event.
        /// </summary>
        public void SendRequest(Request request, EventQueue eventQueue, CorrelationID correlationId)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            eventQueue.Push(new Event(Event.EventType.RESPONSE, _terminal.Answer(request, correlationId)));
        }

        /// <summary>
        /// Sends the request with a label; the label is carried and not applied.
        /// </summary>
        public void SendRequest(Request request, EventQueue eventQueue, CorrelationID correlationId, string requestLabel)
        {
            SendRequest(request, eventQueue, correlationId);
        }

        /// <summary>
        /// Subscribes; the status and data of each subscription reach the handler in order.
        /// </summary>
        public void Subscribe(IList<Subscription> subscriptions)
        {
            foreach (Subscription subscription in subscriptions)
            {
                foreach (Event answer in _terminal.Subscribe(subscription))
                {
                    Raise(answer);
                }
            }
        }

        /// <summary>
        /// Stops what is still to come for the id.
        /// </summary>
        public void Cancel(CorrelationID correlationId)
        {
            lock (_cancelled)
            {
                _cancelled.Add(correlationId);
            }
        }

        private void Raise(Event next)
        {
            _events.Add(next);
        }

        private void Dispatch()
        {
            foreach (Event next in _events.GetConsumingEnumerable())
            {
                lock (_cancelled)
                {
                    if (next.GetMessages().Any(message => message.CorrelationID != null && _cancelled.Contains(message.CorrelationID)))
                    {
                        continue;
                    }
                }
                _handler(next, this);
            }
        }
    }
}
