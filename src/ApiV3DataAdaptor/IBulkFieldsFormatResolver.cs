/*
 * Chooses an IFieldFormatter for a Field at a given column index.
 */
using Bloomberg.Util;

namespace ApiV3DataAdaptor
{
    public interface IBulkFieldsFormatResolver
    {
        IFieldFormatter Resolve(Field field, int columnIndex);
    }
}
