/*
 * Chooses an IFieldFormatter for a Field, with no column index.
 */
using Bloomberg.Util;

namespace ApiV3DataAdaptor
{
    public interface IFieldsFormatResolver
    {
        IFieldFormatter Resolve(Field field);
    }
}
