// Stand-in for Bloomberg API 3.0's Message, Event and EventQueue (Bloomberglp.Blpapi): what a session
// hands back, built by the stand-in Session from the request and the data file.
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Bloomberglp.Blpapi
{
    /// <summary>
    /// One message of an event.
    /// </summary>
    public class Message
    {
        private readonly Name _messageType;
        private readonly CorrelationID _correlationId;
        private readonly string _topicName;
        private readonly Element _body;

        internal Message(string messageType, CorrelationID correlationId, string topicName, JObject body)
        {
            _messageType = new Name(messageType);
            _correlationId = correlationId;
            _topicName = topicName;
            _body = Element.FromJson(messageType, body);
        }

        /// <summary>
        /// Gets the message's type.
        /// </summary>
        public Name MessageType
        {
            get { return _messageType; }
        }

        /// <summary>
        /// Gets the id of the request or subscription answered.
        /// </summary>
        public CorrelationID CorrelationID
        {
            get { return _correlationId; }
        }

        /// <summary>
        /// Gets the topic of a subscription's message.
        /// </summary>
        public string TopicName
        {
            get { return _topicName; }
        }

        /// <summary>
        /// Whether the message holds the named element.
        /// </summary>
        public bool HasElement(string name)
        {
            return _body.HasElement(name);
        }

        /// <summary>
        /// Whether the message holds the named element.
        /// </summary>
        public bool HasElement(Name name)
        {
            return _body.HasElement(name);
        }

        /// <summary>
        /// Gets the named element; throws when it is not there.
        /// </summary>
        public Element GetElement(string name)
        {
            return _body.GetElement(name);
        }

        /// <summary>
        /// Gets the named element; throws when it is not there.
        /// </summary>
        public Element GetElement(Name name)
        {
            return _body.GetElement(name);
        }

        /// <summary>
        /// Gets the named element's value as text.
        /// </summary>
        public string GetElementAsString(string name)
        {
            return _body.GetElementAsString(name);
        }
    }

    /// <summary>
    /// An event: its type and messages.
    /// </summary>
    public class Event
    {
        /// <summary>
        /// The kinds of event.
        /// </summary>
        public enum EventType
        {
            SESSION_STATUS,
            SERVICE_STATUS,
            SUBSCRIPTION_STATUS,
            SUBSCRIPTION_DATA,
            REQUEST_STATUS,
            PARTIAL_RESPONSE,
            RESPONSE
        }

        private readonly EventType _type;
        private readonly List<Message> _messages;

        internal Event(EventType type, params Message[] messages)
        {
            _type = type;
            _messages = new List<Message>(messages);
        }

        /// <summary>
        /// Gets the event's type.
        /// </summary>
        public EventType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Gets the event's messages.
        /// </summary>
        public IEnumerable<Message> GetMessages()
        {
            return _messages;
        }
    }

    /// <summary>
    /// The queue on which the answers to a request arrive.
    /// </summary>
    public class EventQueue
    {
        private readonly BlockingCollection<Event> _events = new BlockingCollection<Event>();

        /// <summary>
        /// Waits up to the given milliseconds for the next event; null when none came.
        /// </summary>
        public Event NextEvent(long timeout)
        {
            Event next;
            return _events.TryTake(out next, (int)System.Math.Min(timeout, int.MaxValue)) ? next : null;
        }

        /// <summary>
        /// Gives the next event at once; null when none is queued.
        /// </summary>
        public Event TryNextEvent()
        {
            Event next;
            return _events.TryTake(out next) ? next : null;
        }

        internal void Push(Event next)
        {
            _events.Add(next);
        }
    }

    /// <summary>
    /// An opened service, which creates its requests.
    /// </summary>
    public class Service
    {
        /// <summary>
        /// Creates a request of the named operation.
        /// </summary>
        public Request CreateRequest(string operation)
        {
            return new Request(operation);
        }
    }

    /// <summary>
    /// A request: a tree of elements under the operation's name.
    /// </summary>
    public class Request
    {
        private readonly string _operation;
        private readonly Element _root;

        internal Request(string operation)
        {
            _operation = operation;
            _root = new Element(new Name(operation), false);
        }

        internal string Operation
        {
            get { return _operation; }
        }

        internal Element Root
        {
            get { return _root; }
        }

        /// <summary>
        /// Gets the named element, making it when it is not there yet.
        /// </summary>
        public Element GetElement(string name)
        {
            return _root.GetElement(name);
        }

        /// <summary>
        /// Gets the named element, making it when it is not there yet.
        /// </summary>
        public Element GetElement(Name name)
        {
            return _root.GetElement(name);
        }

        /// <summary>
        /// Sets the value of the named element.
        /// </summary>
        public void Set(string name, object value)
        {
            _root.SetElement(name, value);
        }
    }
}
