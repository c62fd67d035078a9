// Stand-in for Bloomberg API 3.0's small client types (Bloomberglp.Blpapi): Name, CorrelationID,
// SessionOptions, EventHandler, Schema.Datatype, Datetime and Subscription, with the members the library calls.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Bloomberglp.Blpapi
{
    /// <summary>
    /// Receives the events that a session raises on its own thread.
    /// </summary>
    public delegate void EventHandler(Event eventObj, Session session);

    /// <summary>
    /// The options of a session; the stand-in takes none.
    /// </summary>
    public class SessionOptions
    {
    }

    /// <summary>
    /// An element or message name; names are equal when their text is.
    /// </summary>
    public class Name
    {
        private readonly string _name;

        /// <summary>
        /// Creates the name.
        /// </summary>
        public Name(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Gets the name for the text.
        /// </summary>
        public static Name GetName(string name)
        {
            return new Name(name);
        }

        /// <summary>
        /// Gives the name's text.
        /// </summary>
        public override string ToString()
        {
            return _name;
        }

        /// <summary>
        /// Two names are equal when their text is.
        /// </summary>
        public override bool Equals(object obj)
        {
            Name other = obj as Name;
            return other != null && other._name == _name;
        }

        /// <summary>
        /// Hash of the name's text.
        /// </summary>
        public override int GetHashCode()
        {
            return _name.GetHashCode();
        }
    }

    /// <summary>
    /// Ties a request or subscription to its answers; equal when the objects held are equal.
    /// </summary>
    public class CorrelationID
    {
        private readonly object _object;

        /// <summary>
        /// Creates an id that holds the object.
        /// </summary>
        public CorrelationID(object value)
        {
            _object = value;
        }

        /// <summary>
        /// Gets the object held.
        /// </summary>
        public object Object
        {
            get { return _object; }
        }

        /// <summary>
        /// Two ids are equal when the objects held are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            CorrelationID other = obj as CorrelationID;
            return other != null && Equals(other._object, _object);
        }

        /// <summary>
        /// Hash of the object held.
        /// </summary>
        public override int GetHashCode()
        {
            return _object == null ? 0 : _object.GetHashCode();
        }
    }

    /// <summary>
    /// The schema's data types.
    /// </summary>
    public static class Schema
    {
        /// <summary>
        /// The type of an element's value.
        /// </summary>
        public enum Datatype
        {
            BOOL,
            INT32,
            FLOAT64,
            STRING,
            DATE,
            DATETIME,
            SEQUENCE
        }
    }

    /// <summary>
    /// A date and time value.
    /// </summary>
    public class Datetime
    {
        private static readonly string[] FORMATS = { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm", "yyyy-MM-ddTHH:mm:ss" };
        private readonly DateTime _value;

        /// <summary>
        /// Creates the value from a system date and time.
        /// </summary>
        public Datetime(DateTime value)
        {
            _value = value;
        }

        /// <summary>
        /// Gives the system date and time.
        /// </summary>
        public DateTime ToSystemDateTime()
        {
            return _value;
        }

        /// <summary>
        /// Gives the value as yyyy-MM-ddTHH:mm:ss.
        /// </summary>
        public override string ToString()
        {
            return _value.ToString(FORMATS[2], CultureInfo.InvariantCulture);
        }

        internal static bool TryParse(string text, out DateTime value)
        {
            return DateTime.TryParseExact(text, FORMATS, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
        }
    }

    /// <summary>
    /// A subscription to fields of a topic.
    /// </summary>
    public class Subscription
    {
        private readonly string _topic;
        private readonly IList<string> _fields;
        private readonly CorrelationID _correlationId;

        /// <summary>
        /// Creates the subscription; the options are carried and not applied.
        /// </summary>
        public Subscription(string topic, IList<string> fields, IList<string> options, CorrelationID correlationId)
        {
            _topic = topic;
            _fields = fields;
            _correlationId = correlationId;
        }

        internal string Topic
        {
            get { return _topic; }
        }

        internal IList<string> Fields
        {
            get { return _fields; }
        }

        internal CorrelationID CorrelationID
        {
            get { return _correlationId; }
        }
    }
}
