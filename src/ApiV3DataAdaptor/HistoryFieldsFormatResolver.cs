/*
 * Supplies per-field formatters for history data. The resolver keeps a table from Field to
 * formatter and returns the formatter registered for a requested field, or null when there is
 * none. Only LATEST_PERIOD_END_DT_FULL_RECORD is registered, and its formatter returns the text
 * unchanged.
 */
using Bloomberg.Util;
using ExpressData;
using System.Collections.Generic;
using System.Globalization;

using System;

using Bloomberglp.Blpapi;
using System.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiV3DataAdaptor
{
    public class HistoryFieldsFormatResolver : IFieldsFormatResolver
    {
        /// <summary>
        /// A lookup succeeds only for a Field that equals a registered key under Field's own
        /// equality and hash code.
        /// </summary>
        private Dictionary<Field, IFieldFormatter> _fieldToFormatterMapper;

        public HistoryFieldsFormatResolver()
        {
            _fieldToFormatterMapper = new Dictionary<Field, Bloomberg.Util.IFieldFormatter>();

            _fieldToFormatterMapper.Add(new Field()
            {
                DisplayLabel = "LATEST_PERIOD_END_DT_FULL_RECORD",
                Mnemonic = "LATEST_PERIOD_END_DT_FULL_RECORD"
            }, new HistoryDateFieldFormatter());
        }

        public IFieldFormatter Resolve(Field field)
        {
            IFieldFormatter formatter = null;

            if (!_fieldToFormatterMapper.TryGetValue(field, out formatter))
            {
                return null;
            }

            return formatter;
        }
    }

    public class TimeFieldFormatter : Bloomberg.Util.IFieldFormatter
    {
        /// <summary>
        /// Parses strictly as MM/dd/yyyy in the invariant culture and renders the date in the
        /// current culture's short date form; text that does not match is returned as given.
        /// </summary>
        public string Format(string value)
        {
            DateTime timeValue = DateTime.Now;

            if (DateTime.TryParseExact(value, "MM/dd/yyyy",CultureInfo.InvariantCulture, DateTimeStyles.None, out timeValue))
            {
                return timeValue.ToShortDateString();
            }
            else
            {
                return value;
            }
        }
    }
    public class HistoryDateFieldFormatter : Bloomberg.Util.IFieldFormatter
    {
        public string Format(string value)
        {
            return value;
        }
    }
}
