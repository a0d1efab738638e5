/*
 * Address selection kinds, numbered 0 to 2 by declaration order.
 */
namespace Lib.Enums
{
    public enum AdressenauswahlTyp{
        Einwilligung,        
        Verschwiegenheit,        
        Auskunft,        
    }
}
