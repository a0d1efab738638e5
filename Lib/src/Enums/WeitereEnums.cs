/*
 * Small enumerations for statement choice, archive content, automatic booking answers, questions,
 * message box results, rent increase kinds, tenant change, navigation moves, period filters,
 * person filters and backup kinds.
 */
using System;
using System.ComponentModel;

namespace Lib.Enums
{
    public enum AbrechnungstypAuswahl
    {
        Einzelabrechnung = 0,
        Kontrollabrechnung = 1,
        Mieterabrechnung = 2,
    }

    public enum ArchivType
    {
        Datenbanken = 0,
        Documente = 1,
        DatenbankenUndDokumente = 2,
    }

    public enum AutobuchungAntwort
    {
        Ja = 0,
        JaImmer = 1,
        Nein = 2,
        NeinImmer = 3,
    }

    public enum FrageTyp
    {
        KeineAbrechnungsperiode = 0,
        KeineAbrechnungsinfo = 1,
    }

    public enum MessageboxResult
    {
        /// <summary>
        /// Yes and No are 6 and 7, and 3 to 5 have no name, so casting such a value prints only the
        /// number.
        /// </summary>
        None = 0,
        Ok = 1,
        Cancel = 2,
        Yes = 6,
        No = 7,
    }

    public enum Mieterhöhungstyp
    {
        AufGesamtPreis = 1,
        UmProzent = 2,
        AufQmPreis = 3,
        UmQmPreis = 4,
        AufMietspiegel = 5,
        Maximal = 6,
    }

    public enum MieterwechselArt
    {
        Leerstand = 0,
        AlteAdresse = 1,
        AdresseAnlegen = 2,
    }

    public enum MoveType
    {
        First = 0,
        Previous = 1,
        Next = 2,
        Last = 3,
    }

    public enum PeriodeTypen
    {
        Alle = 0,
        AtkuellesWirtschaftjahr = 1,
        NachZeitraum = 2,
    }

    public enum PersonenFilter
    {
        /// <summary>
        /// keine (0) is the default filter, and only the other three carry display text.
        /// </summary>
        keine = 0,
        [Description("nur aktuelle und zukünftige Mieter/Eigentümer")]
        aktuellZukunft = 1,
        [Description("nur aktuelle Mieter/Eigentümer")]
        aktuell = 2,
        [Description("alle Mieter/Eigentümer")]
        alle = 3,
    }

    /// <summary>
    /// DatabaseAndDocuments 11 = Documents 8 | Database 2 | CurrentDatabase 1, so
    /// HasFlag(Documents) on it is true. None is 16, not 0, and is contained in no other member.
    /// </summary>
    [Flags]
    public enum SicherungTyp
    {
        CurrentDatabase = 1,
        Database = 2,
        DatabaseAndDocuments = 11,
        Documents = 8,
        None = 16,

        // Names under which the backup dialogs and the archive check use the same values.
        EinzelneDatenbank = CurrentDatabase,
        /// <summary>
        /// Each alias has the same value as its target, so only one name per value can appear as a
        /// case label.
        /// </summary>
        Datenbank = CurrentDatabase,
        AlleDatenbanken = Database,
        Databases = Database,
        AlleDatenbankenUndDokumente = DatabaseAndDocuments,
        DatenbankenUndDokumente = DatabaseAndDocuments,
        Dokumente = Documents,
    }
}
