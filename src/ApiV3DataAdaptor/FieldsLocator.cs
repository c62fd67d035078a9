/*
 * Plain holders with public fields only: a TField list with a column count, and one cell's column,
 * row and text.
 */
using ExpressData;
using System.Collections.Generic;

namespace ApiV3DataAdaptor
{
    public class FieldsLocator
    {
        #region Fields
        public List<TField> Fields;
        public int Columns;
        #endregion
    }

    public class CellTopic
    {
        #region fields
        public int col;
        public int row;
        public string value;
        #endregion
    }
}
