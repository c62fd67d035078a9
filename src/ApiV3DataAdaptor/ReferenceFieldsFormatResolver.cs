using System.Collections.Generic;
using Bloomberg.Util;

namespace ApiV3DataAdaptor
{
    /// <summary>
    /// Identifies the fields formatter for corresponding field.
    /// </summary>
    public class ReferenceFieldsFormatResolver : IFieldsFormatResolver
    {
        /// <summary>
        /// Holds the field to formatter mappings.
        /// </summary>
        Dictionary<Field, IFieldFormatter> _fieldToFormatterMapper;


        /// <summary>
        /// Default constructor for the resolver.
        /// </summary>
        public ReferenceFieldsFormatResolver()
        {
            _fieldToFormatterMapper = new Dictionary<Field, IFieldFormatter>();

            // Matching is by mnemonic alone, through Field.Equals. Only TIME is mapped here.
            _fieldToFormatterMapper.Add(new Field() {DisplayLabel = "TIME", Mnemonic = "TIME" }, new TimeFieldFormatter());
        }
        /// <summary>
        /// This method resolves the field formatter for given field.
        /// API data provider will call this method to get field formatter for the field to send the synthetic metadata.
        /// </summary>
        /// <param name="field"><see cref="Field"/></param>
        /// <returns><see cref="IFieldFormatter"/></returns>
        public IFieldFormatter Resolve(Field field)
        {
            IFieldFormatter fieldFormatter = null;

            // Unmapped fields give null.
            if (!_fieldToFormatterMapper.TryGetValue(field, out fieldFormatter))
            {
                return null;
            }

            return fieldFormatter;
        }

    }
}
