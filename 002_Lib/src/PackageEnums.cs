namespace Lib
{
    /// <summary>
    /// Unknown 0 is the default. Values 1 to 2 and 3 to 6 form two product families.
    /// </summary>
    public enum Flavour
    {
        Unknown = 0,
        Jaltador = 1,
        JaltadorPlus = 2,
        
        QuickImmoDemo = 3,
        QuickImmoStart = 4,
        QuickImmo = 5,
        QuickImmoPlus = 6,
    }
}

namespace Lib.Enums
{
    /// <summary>
    /// Egal is the last value, 4.
    /// </summary>
    public enum PlusOnly
    {
        ReportDesigner = 0,
        VermieterPraxis = 1,
        DigitaleExtras = 2,
        Wohnungsanzahl = 3,
        Egal = 4
    }
}
