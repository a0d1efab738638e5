/*
 * Collects sender data for a report: its own bank account plus contact fields, and formats them
 * into a left and a right letterhead block. An account is required at construction. The fields are
 * then filled from an address by AdresseZuweisen, from an administrator record by
 * VerwalterZuweisen, or set one by one. KopfLinks and KopfRechts are rebuilt from the current
 * field values on every read, so they reflect whatever was assigned last.
 */
using System;
using System.Text;
using Lib.Model;

namespace Lib.Reports {
    [Serializable]
    public class Absender {
        private readonly Bankkonto _bankkonto;

        /// <summary>
        /// A null account is rejected with an ApplicationException. Otherwise a new Bankkonto is
        /// created from it, so the report keeps a separate object from the one passed in.
        /// </summary>
        public Absender(Lib.Model.Bankkonto bankkonto) {
            if (bankkonto == null) {
                throw new ApplicationException("Absender-Bankkonto darf nicht null sein!");
            }

            _bankkonto = new Bankkonto(bankkonto);
        }

        public void AdresseZuweisen(Lib.Model.Adresse adresse) {
            Firma         = adresse.Firma;
            Email         = adresse.Email1;
            Mobilfunk     = adresse.Mobil1;
            Nachname      = adresse.Nachname;
            Ort           = adresse.Ort1;
            Land          = adresse.Land1;
            Plz           = adresse.Plz1;
            Strasse       = adresse.Strasse1;
            Telefax       = adresse.Telefax1;
            Telefon       = adresse.Telefon1;
            Vorname       = adresse.Vorname;
            Steuernummer  = adresse.Steuernummer;
        }

        /// <summary>
        /// Land is not assigned here, so it keeps whatever value it had before the call.
        /// </summary>
        public void VerwalterZuweisen(Lib.Model.Verwalter verwalter) {
            Steuernummer  = verwalter.Steuernummer;
            Firma         = verwalter.Firma;
            Email         = verwalter.Email;
            Mobilfunk     = verwalter.Mobilfunk;
            Nachname      = verwalter.Nachname;
            Ort           = verwalter.Ort;
            Plz           = verwalter.Plz;
            Strasse       = verwalter.Strasse;
            Telefax       = verwalter.Telefax;
            Telefon       = verwalter.Telefon;
            Vorname       = verwalter.Vorname;
        }
    
        /// <summary>
        /// Steuernummer has a private setter, so outside this class it changes only through the two
        /// assignment methods.
        /// </summary>
        public string           Steuernummer { get; private set; }
        public string           Firma        { get; set; }
        public string           Nachname     { get; set; }
        public string           Vorname      { get; set; }
        public string           Strasse      { get; set; }
        public string           Plz          { get; set; }
        public string           Ort          { get; set; }
        public string           Land         { get; set; }
        public string           Telefon      { get; set; }
        public string           Telefax      { get; set; }
        public string           Email        { get; set; }
        public string           Mobilfunk    { get; set; }
        public Bankkonto        Bankkonto    { get { return _bankkonto; } }
        /// <summary>
        /// Null parts join as empty text. With Firma null, Vorname "Anna" and Nachname "Berg", the
        /// block is a line break followed by "Anna Berg".
        /// </summary>
        public string           KopfLinks    { get { return Firma+Environment.NewLine+Vorname+" "+Nachname ; } }
        public string           KopfRechts   { get { return GetKopfRechts(); } }

        private string GetKopfRechts() {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(Strasse)) {
                sb.AppendLine(Strasse);
            }

            // The postcode and town line is always written. When both are empty, it holds a single
            // space.
            sb.AppendLine(Plz + " " + Ort);
            if (!string.IsNullOrEmpty(Land)) {
                sb.AppendLine(Land);
            }

            if (!string.IsNullOrEmpty(Telefon)) {
                // The spacing inside each label literal is part of the output text.
                sb.AppendLine("Tel.:          " + Telefon);
            }

            if (!string.IsNullOrEmpty(Telefax)) {
                sb.AppendLine("Fax.:         " + Telefax);
            }

            if (!string.IsNullOrEmpty(Email)) {
                sb.AppendLine("E-Mail.:     " + Email);
            }

            if (!string.IsNullOrEmpty(Mobilfunk)) {
                sb.AppendLine("Mobiltel.:  " + Mobilfunk);
            }

            return sb.ToString();
        }
    }
}
