using System.ComponentModel;

namespace Lib.Enums
{
    /// <summary>
    /// Typen von Einnahmen (muss als Index-Wert in der Datenbank-Tabelle Description gespeichert werden können
    /// </summary>
    public enum EinnahmeArt
    {
        /// <summary>
        /// The doc comment says these are stored as an index, so keep the numbers. Sonstiges is -1,
        /// rents are 0 to 3, owner items 10 to 11, payments 20 to 24, special levy kinds 25 to 28.
        /// </summary>
        Sonstiges = -1,
        Miete = 0,
        Nebenkosten = 1,
        Heizkosten = 2,
        [Description("Garagenmiete")]
        Garage = 3,
        Hausgeld = 10,
        Rücklage = 11,
        Zahlung = 20,
        Mahngebühr = 21,
        Sonderzahlung = 22,
        Sonderumlage = 23,
        Bank = 24,
        [Description("Sonderumlage Warmwasser")]
        SonderumlageWarmwasser = 25,
        [Description("Sonderumlage Heizung")]
        SonderumlageHeizung = 26,
        [Description("Sonderumlage Sonstiges")]
        SonderumlageSonstiges = 27,
        [Description("Sonderumlage Erhaltungsrücklage")]
        SonderumlageErhaltungsrücklage = 28
    }
    
    /// <summary>
    /// Starts at 1. No member has the value 0.
    /// </summary>
    public enum Empfängerkreis
    {
        Kontakt = 1,
        Eigentümer = 2,
        Mieter = 3,        
    }

    /// <summary>
    /// Alle takes 0, so Kontakt 1, Eigentümer 2 and Mieter 3 get the same numbers as in
    /// Empfängerkreis.
    /// </summary>
    public enum EmpfängerkreisAlle
    {
        [Description("<Alle>")] 
        Alle,
        Kontakt,
        Eigentümer,
        Mieter,
    }

    public enum GebäudekontoTyp
    {
        Rücklage = 0,
        Gebäude = 1
    }
}
