/*
 * Wraps one address and its two bank accounts as a flat row for the address report. Most
 * properties read through to the stored Adresse on every call, so later changes to that object
 * show up in the row. Some text properties turn null into an empty string, while others pass null
 * through. Status is the only settable property, and AdressenTask fills it after construction.
 */
namespace Lib.Reports.Adressen
{
    using System;

    using Lib.Parameters;

    public class Slave
    {
        /// <summary>
        /// Must not be null, because almost every property dereferences it.
        /// </summary>
        private readonly Lib.Model.Adresse _adresse;

        public Slave(Lib.Model.Adresse adresse, Lib.Model.Bankkonto bankkonto1, Lib.Model.Bankkonto bankkonto2)
        {
            // Both accounts are wrapped in the report-side Bankkonto type, which is distinct from
            // Lib.Model.Bankkonto. AdressenTask passes empty model objects, not null, when an
            // address has fewer than two accounts.
            this.Bankkonto1 = new Bankkonto(bankkonto1);
            this.Bankkonto2 = new Bankkonto(bankkonto2);

            this._adresse = adresse;
        }

        /// <summary>
        /// AdressenTask runs AdresseHelper.FillRollen on the addresses before it builds any rows.
        /// </summary>
        public string Rollen => this._adresse.RollenString;

        public string Status { get; set; }

        public string Anrede => this._adresse.Anrede ?? "";

        public string Nachname => this._adresse.Nachname ?? "";

        public string Vorname => this._adresse.Vorname ?? "";

        public Bankkonto Bankkonto1 { get; }

        public Bankkonto Bankkonto2 { get; }

        /// <summary>
        /// Unlike the business e-mail fields, these two values are passed through unchanged and may
        /// be null.
        /// </summary>
        public string Email1 => this._adresse.Email1;

        public string Email2 => this._adresse.Email2;

        public string EmailGeschäftlich1 => this._adresse.EmailGeschäftlich1 ?? "";

        public string EmailGeschäftlich2 => this._adresse.EmailGeschäftlich2 ?? "";

        public string Firma => this._adresse.Firma ?? "";

        public string Mobilfunk1 => this._adresse.Mobil1;

        public string Mobilfunk2 => this._adresse.Mobil2;

        public string Notiz => this._adresse.Notiz;

        public string Ort1 => this._adresse.Ort1;

        public string Land1 => this._adresse.Land1;

        public string Ort2 => this._adresse.Ort2;

        public string Land2 => this._adresse.Land2;

        public string Plz1 => this._adresse.Plz1;

        public string Plz2 => this._adresse.Plz2;

        public string Strasse1 => this._adresse.Strasse1;

        public string Strasse2 => this._adresse.Strasse2;

        public string Telefax1 => this._adresse.Telefax1;

        public string Telefax2 => this._adresse.Telefax2;

        public string Telefon1 => this._adresse.Telefon1;

        public string Telefon2 => this._adresse.Telefon2;

        public string TelefonFirma1 => this._adresse.TelefonGeschäftlich1;

        public string TelefonFirma2 => this._adresse.TelefonGeschäftlich2;

        public string Web1 => this._adresse.Web1;

        public string Web2 => this._adresse.Web2;

        public string Bezeichnung => this._adresse.Bezeichnung;

        public string FirstLetter
        {
            get
            {
                // Joins Firma, Nachname and Vorname, each already null-safe, and takes the first
                // character, so a company name takes precedence over a surname. For example, Firma
                // "" and Nachname "abc" give "a", and three empty values give "?".
                return !string.IsNullOrEmpty(this.Firma + this.Nachname + this.Vorname) ? (this.Firma + this.Nachname + this.Vorname).Substring(0, 1) : "?";
            }
        }

        public string AnredeFrei => this._adresse.AnredeFrei;

        public string BriefanredeFrei => this._adresse.BriefanredeFrei;

        public DateTime? EinwilligungGedrucktAm => this._adresse.EinwilligungGedrucktAm;

        public DateTime? EinwilligungUnterschriebenAm => this._adresse.EinwilligungUnterschriebenAm;

        public DateTime? VerschwiegenheitGedrucktAm => this._adresse.VerschwiegenheitGedrucktAm;

        public DateTime? VerschwiegenheitUnterschriebenAm => this._adresse.VerschwiegenheitUnterschriebenAm;

        public DateTime? AuskunftErteiltAm => this._adresse.AuskunftErteiltAm;

        /// <summary>
        /// Returns false for every address row.
        /// </summary>
        public bool IstLieferant => false;
    }
}
