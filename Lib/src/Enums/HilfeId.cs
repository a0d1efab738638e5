/*
 * Maps screens and dialogs to numeric help ids set explicitly. Members are grouped by area, not
 * sorted by value, so their order carries no meaning. Several names share one value, and
 * comparisons, casts and ToString treat those names as one. A new member needs a number not yet
 * taken, unless it is meant as an alias.
 */
namespace Lib.Enums
{
    /// <summary>
    /// Hilfe-Ids
    /// </summary>
    public enum HilfeId
    {
        // --- Hilfe nicht vorhanden
        Nichts = 1110,

        // --- im Haupt-Assistenten sind andere Ids anzuwenden ---
        Adressen = 1050,
        /// <summary>
        /// These three sit together but are not consecutive, and Archiv's 2852 lies between
        /// AssistentImportQi 2851 and Lizenz 2853 further down.
        /// </summary>
        GebäudenWohnungen = 1060,
        Buchen = 1080,
        Archiv = 2852,

        /// <summary>
        /// StartProgrammoberfläche has the same value 1110 as Nichts, so
        /// HilfeId.StartProgrammoberfläche == HilfeId.Nichts is true and ToString may print either
        /// name.
        /// </summary>
        StartProgrammoberfläche = 1110,
        StartCockpit = 1111,
        Mandate = 1112,
        CockpitKontakt = 1113,
        CockpitAktuelles = 1114,
        CockpitArbeitshilfen = 1115,
        CockpitDashboard = 1116,

        OptionenBankkonten = 1250,
        OptionenAllgemein = 1270,
        /// <summary>
        /// OptionenMahnwesen and OptionenMieterabrechnung also equal 1110, which gives four names
        /// for one value. A switch cannot hold separate case labels for them, since duplicate case
        /// values do not compile.
        /// </summary>
        OptionenMahnwesen = 1110,
        OptionenMieterabrechnung = 1110,
        OptionenWohnungen = 1600,
        Verwalter = 1180,

        /// <summary>
        /// These two lie far apart in value despite being declared together.
        /// </summary>
        AssistentMieterhöhung = 2220,
        AssistentUmlagekonto = 1240,

        // --- Adressen ---
        AdresseAdresse = 1320,
        /// <summary>
        /// AdresseDatenschutz 1321, declared further down, sits numerically next to AdresseAdresse
        /// 1320, and AdressenDrucken 1310 is the lowest value of this group.
        /// </summary>
        AdresseBankverbindungen = 1330,
        AdresseInfos = 1340,
        AdresseDokumente = 1350,
        AdresseObjekte = 1360,
        AdressenDrucken = 1310,

        // --- Gebäude ---
        Gebäude = 1400,
        GebäudeUmlagekonten = 1410,
        GebäudeHeizanlage = 1420,
        GebäudeInfos = 1430,
        GebäudeDokumente = 1440,
        GebäudeStatistik = 1450,

        /// <summary>
        /// UmlagekontoNeu 1490 and GebäudeDrucken 1380 fall outside the 1400 to 1450 run of the
        /// building tabs.
        /// </summary>
        UmlagekontoNeu = 1490,
        GebäudeDrucken = 1380,

        // --  Wohnungen --
        Eigentümer = 1550,
        /// <summary>
        /// Mieter 1540 is below Eigentümer 1550 though declared after it.
        /// </summary>
        Mieter = 1540,
        PersonenZahlen = 1610,
        KautiionVerwalten = 1620,

        WohnungKosten = 1560,
        WohnungInfos = 1570,
        WohnungSchlüssel = 1580,
        WohnungDokumente = 1590,
        
        /// <summary>
        /// WohnungDrucken 2230 sits numerically just after AssistentMieterhöhung 2220, not near the
        /// other apartment ids.
        /// </summary>
        WohnungDrucken = 2230,

        // --  Buchen --
        BuchenAusgaben = 1640,
        BuchenEinnahmen = 1650,
        BuchenAutomatik = 1660,
        BuchenOffeneposten = 1680,

        // --  Mahnungen --
        MahnStufen = 1730,
        MahnFälligkeit = 1740,
        MahnErstellung = 1750,

        // --  Zahlungverkehr --
        Zahlungen = 1760,
        ZahlungenRechnungen = 1770,
        ZahlungenNeueRechnung = 1800,
        ZahlungenLastschriften = 1780,
        ZahlungenBanking = 1790,

        // -- Datenschutz --
        AdresseDatenschutz = 1321,

        /// <summary>
        /// GebäudeVermögen 2940 is declared among the privacy ids but numerically follows the 293x
        /// Serienbriefe run.
        /// </summary>
        GebäudeVermögen = 2940,

        // --- buchen: Einnahmen, Ausgaben
        BuchenSonderumlagen = 1672,
        /// <summary>
        /// The 1670 to 1674 run falls between BuchenAutomatik 1660 and BuchenOffeneposten 1680 in
        /// value, and is declared out of numeric order.
        /// </summary>
        BuchenSonderumlageAssistent = 1674,
        BuchenRückzahlungen = 1670,
        BuchenMahngebühren = 1671,
        BuchenBank = 1673,

        BuchenVorschrift = 2360,
        ZahlungenBankauszüge = 2330,
        ZahlungenKontoauszug = 2370,

        // --- Auswertungen / Abrechnungen ---
        AuswertungOptionen = 1900,

        // -- Infoforum --
        Wirtschaftsplan = 2020,
        ReportVerwaltung = 2050,

        // -- Extra's --
        ImportOutlook = 2160,
        ExportOutlook = 2170,
        Serienbriefe = 2190,

        // -- Backup/Restore
        BackupCreate = 2710,
        BackupRestore = 2720,

        // -- Quicklinks --
        Shnellsuche = 2760,

        // --- Hilfe-Quellen die bei den verschiedenen Popups angegeben wurden ---
        AssistentImportQi = 2851,
        Lizenz = 2853,

        /// <summary>
        /// Beschlusswerte 2910 is declared between 2930 and 2931. Enum.GetValues lists members by
        /// value, so it comes before MandantenAuswahl 2920 there.
        /// </summary>
        SerienbriefeBasis = 2930,
        Beschlusswerte = 2910,
        MandantenAuswahl = 2920,
        MandantenNeu = 2921,
        SerienbriefeNeu = 2931,
        SerienbriefeDuplizieren = 2932,
        SerienbriefeDrucken = 2933,

        /// <summary>
        /// The meter ids 3000 to 3003 and the cost allocation ids 3010 to 3015 each run without
        /// gaps.
        /// </summary>
        Zählern = 3000,
        Zähler = 3001,
        Zählerstand = 3002,
        ZählerDrucken = 3003,

        Kostenumlagen = 3010,
        Kostenumlage = 3011,
        KostenumlageAnteil = 3012,
        KostenumlageSchlüsseln = 3013,
        KostenumlageSchlüssel = 3014,
        KostenumlageDrucken = 3015,

        GebäudeAusblenden = 3020,
        VertragsperiodenÄndern = 3021,
        VertragsperiodeÄndern = 3022,

        BuchungenAusgabenDrucken = 3023,
        OptionenOpAusgleich = 3030,
        Anreden = 3031,
        Etagen = 3032,
        UmlagekontoKategorien = 3033,

        BeschlussSammlung = 3040,
        AdressenEinwilligung = 3051,
        AdressenVerschwiegenheit = 3052,
        AdressenAuskunft = 3053,
        RechtAufVergessen = 3054,

        // -- Abrechnung
        AbrOptEinzelabrechnung = 3061,
        AbrOptMieterabrechnung = 3062,
        AbrOptHnd = 3063,
        AbrOptHeizkostenabrechnung = 3064,
        AbrOptGesamtabrechnung = 3065,
        AbrOptVermögensbericht = 3066,
        AbrOptJahresabschluss = 3067,
        AbrOptBwa = 3068,
        AbrOptRückagenübersicht = 3069,
        AbrOptHeizkostenaufstellung = 3070,
        /// <summary>
        /// AbrOptAbrechnungsinformation jumps to 3113, inside the 3111 to 3117 run of the
        /// Buchungen/Vorlagen group below.
        /// </summary>
        AbrOptAbrechnungsinformation = 3113,

        // -- fehlende Hilfeseiten --
        AddSchlüssel = 3060,
        /// <summary>
        /// AddSchlüssel 3060 is one below AbrOptEinzelabrechnung 3061 and does not continue the
        /// 308x run that follows.
        /// </summary>
        AdressenSuchen = 3081,
        AlleFensterSchliessen = 3082,
        Bankkonto = 3083,
        Datensicherungerinnerung = 3084,
        DokumentBearbeiten = 3085,
        DtaOptionen = 3086,
        LizenzEingabe = 3087,
        Mieterhöhungsassistent = 3089,
        Mieterhöhungsparameter = 3090,
        PrintBankkonto = 3091,
        PrintSepaMandateList = 3092,
        PrintSepaMandateWohnung = 3093,
        UmlagekontenVermögensbericht = 3094,
        /// <summary>
        /// WohnungAuswahl is declared out of order, and its 3088 fills the step between
        /// LizenzEingabe 3087 and Mieterhöhungsassistent 3089.
        /// </summary>
        WohnungAuswahl = 3088,
        VertragwechselEigentümer = 3096,
        VertragwechselMieter = 3097,

        // --- Archiv: Stammdaten ---
        Bankkonten = 3100,
        SepaMandate = 3101,
        Umlagekonten = 3102,
        StammdatenExplorer = 3103,
        AbrechnungsperiodenPflegen = 3106,
        Zahlungsarten = 3107,
        Dokumentenkategorien = 3108,
        Brennstoffe = 3109,
        Verbrauchseinheiten = 3110,

        // -- Buchungen/Vorlagen
        Abrechnungsinformationen = 3111,
        PeriodenVerbräuche = 3112,
        BuchungsvorlagenVerwalten = 3114,
        BuchungsvorlageBearbeiten = 3115,
        BuchungsvorlagenBuchen = 3116,
        AusgabenUmbuchen = 3117,

        // -- Bankkonten
        CsvImportKontoAuszüge = 3118,

        // -- Terminplaner
        TerminplanerListe = 3120,
        TerminplanerDetails = 3121,
        TerminplanerEinstellungen = 3122,
        /// <summary>
        /// Buchungsziele and Co2Dialog continue the 312x run started by the Terminplaner ids.
        /// </summary>
        Buchungsziele= 3123,
        Co2Dialog = 3124,

        CsvImportAdressen = 3125,

        Vorgänge = 3126,
        Vorgang = 3127,
        Vorgangsarten = 3128,
        Aktivitätsarten = 3129,
        Rollen = 3130,
        
        /// <summary>
        /// GebäudeKontakte 3131 is the highest value, so the first number above all existing ids is
        /// 3132.
        /// </summary>
        GebäudeKontakte = 3131 ,
    }
}
