using System.Globalization;
using Bloomberg.Util;

namespace ExpressData
{
    /// <summary>
    /// Gives the formatter for a field.
    /// </summary>
    public static class FormatProvider
    {
        /// <summary>
        /// Gets the formatter for the field's type and format; never null.
        /// </summary>
        public static IFieldFormatter GetFieldFormat(TFieldFieldType fieldType, string formatForWidget)
        {
            return new NumberFieldFormatter(formatForWidget);
        }
    }

    /// <summary>
    /// Formats a number with a format string; anything else comes back unchanged.
    /// </summary>
    public class NumberFieldFormatter : IFieldFormatter
    {
        private readonly string _format;

        /// <summary>
        /// Creates the formatter for the format string.
        /// </summary>
        public NumberFieldFormatter(string format)
        {
            _format = format;
        }

        /// <summary>
        /// Formats the value in the current culture when it is a number and a format is given.
        /// </summary>
        public string Format(string value)
        {
            double number;
            if (string.IsNullOrEmpty(_format) || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return value;
            }
            return number.ToString(_format, CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// Formats a percentage field's value with two decimals.
    /// </summary>
    public class PercentageFieldTypeFormatter : NumberFieldFormatter
    {
        /// <summary>
        /// Creates the formatter.
        /// </summary>
        public PercentageFieldTypeFormatter() : base("0.00")
        {
        }
    }
}
