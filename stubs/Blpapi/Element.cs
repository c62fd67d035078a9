// Stand-in for Bloomberg API 3.0's Element (Bloomberglp.Blpapi): a plain tree that holds a value,
// a sequence of named elements, or an array of values or elements.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Bloomberglp.Blpapi
{
    /// <summary>
    /// An element of a request or of a received message.
    /// </summary>
    public class Element
    {
        private readonly Name _name;
        private readonly bool _received;
        private object _value;
        private List<Element> _elements;
        private List<Element> _values;

        internal Element(Name name, bool received)
        {
            _name = name;
            _received = received;
        }

        /// <summary>
        /// Gets the element's name.
        /// </summary>
        public Name Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Whether the element is an array.
        /// </summary>
        public bool IsArray
        {
            get { return _values != null; }
        }

        /// <summary>
        /// Whether the element holds nothing.
        /// </summary>
        public bool IsNull
        {
            get { return _value == null && _elements == null && _values == null; }
        }

        /// <summary>
        /// The count of an array; 1 for a set value or a sequence; 0 when unset.
        /// </summary>
        public int NumValues
        {
            get { return IsArray ? _values.Count : (IsNull ? 0 : 1); }
        }

        /// <summary>
        /// The count of a sequence's elements.
        /// </summary>
        public int NumElements
        {
            get { return _elements == null ? 0 : _elements.Count; }
        }

        /// <summary>
        /// The elements of a sequence.
        /// </summary>
        public IEnumerable<Element> Elements
        {
            get { return _elements ?? new List<Element>(); }
        }

        /// <summary>
        /// The type of the value, taken from what it holds.
        /// </summary>
        public Schema.Datatype Datatype
        {
            get
            {
                DateTime date;
                string text = _value as string;
                if (_elements != null)
                {
                    return Schema.Datatype.SEQUENCE;
                }
                if (_value is bool)
                {
                    return Schema.Datatype.BOOL;
                }
                if (_value is int)
                {
                    return Schema.Datatype.INT32;
                }
                if (_value is double)
                {
                    return Schema.Datatype.FLOAT64;
                }
                if (_value is Datetime)
                {
                    return Schema.Datatype.DATETIME;
                }
                if (text != null && Datetime.TryParse(text, out date))
                {
                    return text.Contains("T") ? Schema.Datatype.DATETIME : Schema.Datatype.DATE;
                }
                return Schema.Datatype.STRING;
            }
        }

        /// <summary>
        /// Gets the array entry at the index.
        /// </summary>
        public Element this[int index]
        {
            get { return GetValueAsElement(index); }
        }

        /// <summary>
        /// Gets the array entry at the index.
        /// </summary>
        public Element GetValueAsElement(int index)
        {
            return _values[index];
        }

        /// <summary>
        /// Whether the sequence holds the named element.
        /// </summary>
        public bool HasElement(string name)
        {
            return Find(name) != null;
        }

        /// <summary>
        /// Whether the sequence holds the named element.
        /// </summary>
        public bool HasElement(Name name)
        {
            return HasElement(name.ToString());
        }

        /// <summary>
        /// Gets the named element: made while a request is built, missing on a received message.
        /// </summary>
        public Element GetElement(string name)
        {
            Element element = Find(name);
            if (element == null)
            {
                if (_received)
                {
                    throw new KeyNotFoundException(_name + " has no element " + name);
                }
                element = new Element(new Name(name), false);
                _elements = _elements ?? new List<Element>();
                _elements.Add(element);
            }
            return element;
        }

        /// <summary>
        /// Gets the named element.
        /// </summary>
        public Element GetElement(Name name)
        {
            return GetElement(name.ToString());
        }

        /// <summary>
        /// Gets the named element's value as text.
        /// </summary>
        public string GetElementAsString(string name)
        {
            return GetElement(name).GetValueAsString();
        }

        /// <summary>
        /// Gets the named element's value as text.
        /// </summary>
        public string GetElementAsString(Name name)
        {
            return GetElement(name).GetValueAsString();
        }

        /// <summary>
        /// Gets the named element's value as a number.
        /// </summary>
        public int GetElementAsInt32(string name)
        {
            return Convert.ToInt32(GetElement(name)._value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public object GetValue()
        {
            return _value;
        }

        /// <summary>
        /// Gets the value as text: a number in the invariant culture, a date as yyyy-MM-dd.
        /// </summary>
        public string GetValueAsString()
        {
            return Convert.ToString(_value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the value as a date and time.
        /// </summary>
        public Datetime GetValueAsDate()
        {
            DateTime date;
            if (_value is Datetime)
            {
                return (Datetime)_value;
            }
            if (!Datetime.TryParse(GetValueAsString(), out date))
            {
                throw new InvalidCastException(_name + " holds no date");
            }
            return new Datetime(date);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        public void SetValue(string value)
        {
            _value = value;
        }

        /// <summary>
        /// Sets the value of the named element.
        /// </summary>
        public void SetElement(string name, object value)
        {
            GetElement(name)._value = value;
        }

        /// <summary>
        /// Sets the value of the named element.
        /// </summary>
        public void SetElement(Name name, object value)
        {
            SetElement(name.ToString(), value);
        }

        /// <summary>
        /// Appends a value to the array.
        /// </summary>
        public void AppendValue(string value)
        {
            AppendElement()._value = value;
        }

        /// <summary>
        /// Appends an element to the array.
        /// </summary>
        public Element AppendElement()
        {
            Element element = new Element(_name, false);
            _values = _values ?? new List<Element>();
            _values.Add(element);
            return element;
        }

        internal IEnumerable<string> Strings()
        {
            return (_values ?? new List<Element>()).Select(value => value.GetValueAsString());
        }

        internal static Element FromJson(string name, JToken token)
        {
            Element element = new Element(new Name(name), true);
            if (token is JObject)
            {
                element._elements = ((JObject)token).Properties().Select(property => FromJson(property.Name, property.Value)).ToList();
            }
            else if (token is JArray)
            {
                element._values = token.Select(value => FromJson(name, value)).ToList();
            }
            else
            {
                object value = ((JValue)token).Value;
                element._value = value is long ? Convert.ToInt32(value) : value;
            }
            return element;
        }

        private Element Find(string name)
        {
            return _elements == null ? null : _elements.FirstOrDefault(element => element._name.ToString() == name);
        }
    }
}
