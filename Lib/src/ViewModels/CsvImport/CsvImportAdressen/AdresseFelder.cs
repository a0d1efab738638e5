/*
 * Address fields with implicit values 0 to 27 by position, so inserting or reordering members
 * changes every later value. Description gives German text where it differs from the member name;
 * Firma, Vorname and Steuernummer have none.
 */
using System.ComponentModel;


namespace Lib.ViewModels.CsvImport.CsvImportAdressen
{
    public enum AdresseFelder
    {
        /// <summary>
        /// Value 0, the default for an unset field.
        /// </summary>
        [Description("Anrede")]
        AnredeFrei,

        Firma,

        [Description("Name")]
        Nachname,

        Vorname,

        [Description("Briefanrede")]
        BriefanredeFrei,

        [Description("Straße")]
        Strasse1,

        [Description("PLZ")]
        Plz1,

        [Description("Ort")]
        Ort1,

        [Description("Land")]
        Land1,

        [Description("Telefon privat")]
        Telefon1,

        [Description("Telefon geschäftlich")]
        TelefonGeschäftlich1,

        [Description("Handy")]
        Mobil1,

        [Description("Telefax")]
        Telefax1,

        [Description("Email privat")]
        Email1,
        
        [Description("Email geschäftlich")]
        EmailGeschäftlich1,

        [Description("Internet")]
        Web1,

        /// <summary>
        /// Second address block: Strasse2 to Web2 mirror Strasse1 to Web1, with labels ending in 2.
        /// </summary>
        [Description("Straße 2")]
        Strasse2,

        [Description("PLZ 2")]
        Plz2,

        [Description("Ort 2")]
        Ort2,

        [Description("Land 2")]
        Land2,

        [Description("Telefon privat 2")]
        Telefon2,

        [Description("Telefon geschäftlich 2")]
        TelefonGeschläftlich2,

        [Description("Handy 2")]
        Mobil2,

        [Description("Telefax 2")]
        Telefax2,

        [Description("Email privat 2")]
        Email2,

        [Description("Email geschäftlich 2")]
        EmailGeschäftlich2,

        [Description("Internet 2")]
        Web2,

        /// <summary>
        /// Last member, value 27.
        /// </summary>
        Steuernummer,
    }
}
