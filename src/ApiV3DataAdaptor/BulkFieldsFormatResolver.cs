using Bloomberg.Util;
using System.Collections.Generic;

namespace ApiV3DataAdaptor
{
    /// <summary>
    /// Identifies the fields formatter for corresponding field.
    /// </summary>
    public class BulkFieldsFormatResolver : IBulkFieldsFormatResolver
    {
        /// <summary>
        /// Holds the field to formatter mappings.
        /// </summary>
        Dictionary<Field, Dictionary<int, IFieldFormatter>> _fieldToFormatterMapper;

        /// <summary>
        /// Default constructor for the resolver.
        /// </summary>
        public BulkFieldsFormatResolver()
        {
            // assign time field formatter for 2nd column of extended cash flow
            Dictionary<int, IFieldFormatter> map = new Dictionary<int, IFieldFormatter>();
            // Column indexes are zero-based, so 1 is the second column of EXTENDED_CASH_FLOW.
            map.Add(1, new TimeFieldFormatter());

            _fieldToFormatterMapper = new Dictionary<Field, Dictionary<int, IFieldFormatter>>();
            // Field equality uses only the trimmed, upper-cased mnemonic, so the label here plays
            // no part in lookups.
            _fieldToFormatterMapper.Add(new Field() {DisplayLabel = "EXTENDED_CASH_FLOW", Mnemonic = "EXTENDED_CASH_FLOW"}, map);
        }

        /// <summary>
        /// This method resolves the field formatter for given field.
        /// API data provider will call this method to get field formatter for the field to send the synthetic metadata.
        /// </summary>
        /// <param name="field"><see cref="Field"/></param>
        /// <param name="columnIndex">Column index</param>
        /// <returns><see cref="IFieldFormatter"/></returns>
        public IFieldFormatter Resolve(Field field, int columnIndex)
        {
            Dictionary<int, IFieldFormatter> map = null;
            // Null when the field has no column map. The TryGetValue below also leaves null when
            // the map lacks this column.
            if (!_fieldToFormatterMapper.TryGetValue(field, out map))
            {
                return null;
            }

            // if got a map for this field, find the column index mapping   
            IFieldFormatter formatter = null;
            map.TryGetValue(columnIndex, out formatter);
            
            return formatter;
        }
    }

	
}
