// Stand-in for the Bloomberg terminal behind the Session: the JSON data file named by BLPAPI_STANDIN_DATA,
// from which the answer to each request and subscription is computed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bloomberglp.Blpapi
{
    internal class Terminal
    {
        private const string STUDY_TOPIC = "//blp/tasvc/ticker/";
        private readonly JObject _data;

        private Terminal(JObject data)
        {
            _data = data;
        }

        /// <summary>
        /// Reads the data file; null when the path is unset or the file cannot be read.
        /// </summary>
        internal static Terminal Load(string path)
        {
            try
            {
                using (JsonTextReader reader = new JsonTextReader(File.OpenText(path)) { DateParseHandling = DateParseHandling.None })
                {
                    return new Terminal(JObject.Load(reader));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Every message of the answer is built at once, and Session.SendRequest pushes them all as
        /// a single RESPONSE event, whereas the real service can spread a multi-security historical
        /// answer over PARTIAL_RESPONSE events before the final RESPONSE.
        /// </summary>
        internal Message[] Answer(Request request, CorrelationID id)
        {
            Element root = request.Root;
            switch (request.Operation)
            {
                case "ReferenceDataRequest":
                    JArray securityData = new JArray(root.GetElement("securities").Strings().Select((name, index) => ReferenceData(root, name, index)));
                    return new[] { new Message("ReferenceDataResponse", id, null, new JObject { { "securityData", securityData } }) };
                case "HistoricalDataRequest":
                    return root.GetElement("securities").Strings().Select((name, index) => new Message("HistoricalDataResponse", id, null, new JObject { { "securityData", HistoricalData(root, name, index) } })).ToArray();
                case "studyRequest":
                    return new[] { new Message("studyResponse", id, null, StudyData(root)) };
                case "PingRequest":
                    return new[] { new Message("PingResponse", id, null, new JObject()) };
                default:
                    throw new NotSupportedException(request.Operation);
            }
        }

        /// <summary>
        /// Returns at most a SubscriptionStarted status and one MarketDataEvents snapshot, which
        /// for a study topic is the last point of the first field's study; a real Bloomberg
        /// subscription keeps sending data events until it is cancelled.
        /// </summary>
        internal Event[] Subscribe(Subscription subscription)
        {
            string topic = subscription.Topic;
            bool isStudy = topic.StartsWith(STUDY_TOPIC);
            JObject security = Get(_data, isStudy ? topic.Substring(STUDY_TOPIC.Length) : topic) as JObject;
            if (security == null)
            {
                JObject reason = new JObject { { "description", "Unknown security: " + topic } };
                return new[] { new Event(Event.EventType.SUBSCRIPTION_STATUS, new Message("SubscriptionFailure", subscription.CorrelationID, topic, new JObject { { "reason", reason } })) };
            }

            JObject values = Pick(Get(security, "fields"), subscription.Fields);
            if (isStudy)
            {
                JArray points = Get(Get(security, "studies"), subscription.Fields[0]) as JArray;
                values = (points == null ? null : points.Last as JObject) ?? new JObject();
            }
            return new[]
            {
                new Event(Event.EventType.SUBSCRIPTION_STATUS, new Message("SubscriptionStarted", subscription.CorrelationID, topic, new JObject())),
                new Event(Event.EventType.SUBSCRIPTION_DATA, new Message("MarketDataEvents", subscription.CorrelationID, topic, values))
            };
        }

        private JObject ReferenceData(Element request, string name, int index)
        {
            JObject security = Get(_data, name) as JObject;
            List<string> fields = request.GetElement("fields").Strings().ToList();
            JObject fieldData = Pick(Get(security, "fields"), fields);
            JArray exceptions = new JArray(fields.Where(field => security != null && !fieldData.ContainsKey(field)).Select(FieldException));
            return WithError(security, name, new JObject { { "security", name }, { "sequenceNumber", index }, { "fieldData", fieldData }, { "fieldExceptions", exceptions } });
        }

        private JObject HistoricalData(Element request, string name, int index)
        {
            JObject security = Get(_data, name) as JObject;
            List<string> fields = request.GetElement("fields").Strings().ToList();
            List<JObject> history = (Get(security, "history") ?? new JArray()).OfType<JObject>().ToList();
            JArray exceptions = new JArray(fields.Where(field => security != null && history.All(point => Get(point, field) == null)).Select(FieldException));
            JArray points = new JArray(history.Where(point => InRange(point, Day(request, "startDate"), Day(request, "endDate"))).Select(point => Pick(point, new[] { "date" }.Concat(fields))));
            return WithError(security, name, new JObject { { "security", name }, { "sequenceNumber", index }, { "fieldExceptions", exceptions }, { "fieldData", points } });
        }

        private JObject StudyData(Element request)
        {
            Element priceSource = request.GetElement("priceSource");
            string name = priceSource.GetElementAsString("securityName");
            string study = request.GetElement("studyAttributes").Elements.First().Name.ToString();
            JObject security = Get(_data, name) as JObject;
            JArray points = Get(Get(security, "studies"), study) as JArray;
            if (points == null)
            {
                string problem = security == null ? "Unknown security " : "Unknown study " + study + " for ";
                JObject error = new JObject { { "code", -1 }, { "category", "BAD_ARGS" }, { "subcategory", security == null ? "INVALID_SECURITY" : "INVALID_STUDY" }, { "message", problem + name } };
                return new JObject { { "studyError", error } };
            }

            Element range = priceSource.GetElement("dataRange");
            DateTime? start, end;
            if (range.HasElement("historical"))
            {
                start = Day(range.GetElement("historical"), "startDate");
                end = Day(range.GetElement("historical"), "endDate");
            }
            else
            {
                start = range.GetElement("intraday").GetElement("startDate").GetValueAsDate().ToSystemDateTime();
                end = range.GetElement("intraday").GetElement("endDate").GetValueAsDate().ToSystemDateTime();
            }
            return new JObject { { "studyData", new JArray(points.OfType<JObject>().Where(point => InRange(point, start, end))) } };
        }

        /// <summary>
        /// Adds the securityError of a security that the file lacks.
        /// </summary>
        private static JObject WithError(JObject security, string name, JObject entry)
        {
            if (security == null)
            {
                entry.Add("securityError", Error("Unknown/Invalid security: " + name));
            }
            return entry;
        }

        /// <summary>
        /// The values that the holder has of those named, under the names asked for.
        /// </summary>
        private static JObject Pick(JToken holder, IEnumerable<string> names)
        {
            JObject picked = new JObject();
            foreach (string name in names.Where(name => Get(holder, name) != null))
            {
                picked[name] = Get(holder, name);
            }
            return picked;
        }

        private static JObject Error(string message)
        {
            return new JObject { { "message", message } };
        }

        private static JObject FieldException(string field)
        {
            return new JObject { { "fieldId", field }, { "errorInfo", Error("Field not valid: " + field) } };
        }

        private static JToken Get(JToken holder, string name)
        {
            JObject values = holder as JObject;
            return values == null ? null : values.GetValue(name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The yyyyMMdd date of a request's element; null (an open end) when empty or relative.
        /// </summary>
        private static DateTime? Day(Element request, string name)
        {
            DateTime day;
            string text = request.HasElement(name) ? request.GetElementAsString(name) : null;
            return DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day) ? day : (DateTime?)null;
        }

        private static bool InRange(JObject point, DateTime? start, DateTime? end)
        {
            DateTime date;
            Datetime.TryParse((string)Get(point, "date"), out date);
            return (start == null || date >= start) && (end == null || date <= end);
        }
    }
}
