namespace Bloomberg.Util
{
    /// <summary>
    /// Formats a field's value for display.
    /// </summary>
    public interface IFieldFormatter
    {
        /// <summary>
        /// Formats the value.
        /// </summary>
        /// <param name="value">The value as the API gives it.</param>
        /// <returns>The value to display.</returns>
        string Format(string value);
    }
}
