/*
 * Pairs a field identifier with the value that overrides it for a request; both can be changed
 * after construction, and neither is checked for null.
 */
namespace ApiV3DataAdaptor
{
   public class RequestOverride
    {
       private string _fieldId;
       private string _overrideValue;

       public RequestOverride(string fieldId, string overrideValue)
       {
           _fieldId =fieldId ;
           _overrideValue = overrideValue;
       
       }
       public string OverrideValue
        {
            get{ return _overrideValue;}
            set{ _overrideValue = value;}
        }
       
       public string FieldId
        {
            get
            {
                return _fieldId;
            }
            set
            {
                _fieldId = value;
            }
        }
    }
}
