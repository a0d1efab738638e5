/*
 * Presents one imported address as a read-only row in a CSV import list, with a red or green
 * status and an error text that are set from outside. Every address field reads through to the
 * wrapped Adresse. Emptiness, equality, hashing and ordering all rest on GesamtString, so two rows
 * with the same combined text count as equal. GetList wraps a list of addresses one by one,
 * keeping their order.
 */
using System;
using System.Collections.Generic;
using Lib.Model;

namespace Lib.ViewModels.CsvImport.CsvImportAdressen {
    public class ImportAdresseViewModel : BaseViewModel {
        public ImportAdresseViewModel(Adresse adresse) {
            Original = adresse;
        }

        public Adresse Original { get; }

        public string AnredeFrei => Original.AnredeFrei;

        public string BriefanredeFrei => Original.BriefanredeFrei;

        public string Firma => Original.Firma;

        public string Vorname => Original.Vorname;

        public string Nachname => Original.Nachname;

        public string Strasse1 => Original.Strasse1;

        public string Plz1 => Original.Plz1;

        public string Ort1 => Original.Ort1;

        public string Land1 => Original.Land1;

        public string Telefon1 => Original.Telefon1;

        public string TelefonGeschäftlich1 => Original.TelefonGeschäftlich1;

        public string Mobil1 => Original.Mobil1;

        public string Telefax1 => Original.Telefax1;

        public string Email1 => Original.Email1;

        public string EmailGeschäftlich1 => Original.EmailGeschäftlich1;

        public string Web1 => Original.Web1;

        public string Steuernummer => Original.Steuernummer;

        public string Strasse2 => Original.Strasse2;

        public string Plz2 => Original.Plz2;

        public string Ort2 => Original.Ort2;

        public string Land2 => Original.Land2;

        public string Telefon2 => Original.Telefon2;

        public string Mobil2 => Original.Mobil2;

        public string Telefax2 => Original.Telefax2;

        public string Email2 => Original.Email2;

        public string Web2 => Original.Web2;

        public string TelefonGeschäftlich2 => Original.TelefonGeschäftlich2;

        public string EmailGeschäftlich2 => Original.EmailGeschäftlich2;

        /// <summary>
        /// Green is simply the inverse of IstRed, so a row stays green until something sets IstRed.
        /// </summary>
        public bool IstGrün => !IstRed;

        public bool IstRed { get; set; }

        public string Fehler { get; set; }

        public bool IstLeer() {
            return string.IsNullOrEmpty(GesamtString);
        }

        /// <summary>
        /// Null fields join as empty text, so a row whose listed fields are all null gives "" and
        /// IstLeer returns true. The fields ending in 2 are not part of this string, so they play
        /// no part in equality or ordering.
        /// </summary>
        public string GesamtString => AnredeFrei + BriefanredeFrei + Firma + Vorname + Nachname + Strasse1 + Plz1 + Ort1 + Land1 + Telefon1 + Mobil1 + Telefax1 + Email1 + Web1 + TelefonGeschäftlich1 + EmailGeschäftlich1 + Steuernummer;

        public int CompareTo(ImportAdresseViewModel other) {
            // Compares the combined strings culture-aware. A null other throws when its
            // GesamtString is read.
            return string.Compare(GesamtString, other.GesamtString, StringComparison.CurrentCulture);
        }

        public override bool Equals(object obj) {
            ImportAdresseViewModel a = obj as ImportAdresseViewModel;
            return a != null && GesamtString.Equals(a.GesamtString);
        }

        public override int GetHashCode() {
            return GesamtString.GetHashCode();
        }

        public static List<ImportAdresseViewModel> GetList(List<Adresse> adressen) {
            var list = new List<ImportAdresseViewModel>();
            foreach (var adresse in adressen) {
                list.Add(new ImportAdresseViewModel(adresse));
            }

            return list;
        }
    }
}
