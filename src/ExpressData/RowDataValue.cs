namespace ExpressData
{
    /// <summary>
    /// The kind of a cell.
    /// </summary>
    public enum CellType
    {
        None,
        StringValue
    }

    /// <summary>
    /// One cell of a response's rows.
    /// </summary>
    public class RowDataValue
    {
        /// <summary>
        /// The cell's kind.
        /// </summary>
        public CellType CellType;

        /// <summary>
        /// The cell's value.
        /// </summary>
        public object Value;

        /// <summary>
        /// The cell's formula.
        /// </summary>
        public string Formula;

        /// <summary>
        /// The cell's row.
        /// </summary>
        public int RowIndex;

        /// <summary>
        /// The cell's column.
        /// </summary>
        public int ColumnIndex;

        /// <summary>
        /// Gives the value's text.
        /// </summary>
        public override string ToString()
        {
            return Value == null ? string.Empty : Value.ToString();
        }
    }
}
