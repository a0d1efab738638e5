namespace WpfControls.Enums
{
    /// <summary>
    /// Layout of the apartment printout.
    /// </summary>
    public enum WohnungdruckFormat
    {
        Wohnungsliste = 0,
        Wohnungskartei = 1
    }

    /// <summary>
    /// Which apartments the apartment printout covers.
    /// </summary>
    public enum WohnungdruckAuswahl
    {
        AlleWohnungen = 0,
        AktuellesGebäude = 1,
        AktuelleWohnung = 2
    }

    /// <summary>
    /// The building printouts; each member name is the name of its report.
    /// </summary>
    public enum PrintGebäudeEnum
    {
        Gebäudeliste = 0,
        Gebäudekartei = 1,
        Wohnungsliste = 2,
        Wohnungskartei = 3,
        Umlagekonten = 4,
        MieterlisteGebäude = 5,
        EigentümerlisteGebäude = 6
    }
}
