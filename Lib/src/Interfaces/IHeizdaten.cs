using Lib.Enums;

namespace Lib.Interfaces
{
    //Wenn sich neue Eigenschaften aus ZählerHeizung hier ergeben sollten dann diese bitte nicht löschen.
    //Es handelt sich um ein Code Interface, ist also ein Vertrag für die Klasse Heizdaten sowie Wohnung und Gebäude
    public interface IHeizdaten
    {
        bool HeizkostenabrechnungSelber { get; }
        /// <summary>
        /// This property is typed WwVerteilungDb, not the WwVerteilungTyp enum whose name it
        /// shares.
        /// </summary>
        WwVerteilungDb WwVerteilungTyp { get; }
        double Heizwert { get; }
        double Brauchwassertemperatur { get; }


        string BezeichnungMitNummer { get; }

    }
}
