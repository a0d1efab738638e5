/*
 * Read-only report view of a model address, built around one required Model.Adresse that every
 * property reads on each access. Most primary contact fields turn null into an empty string, while
 * the secondary and business fields, the note and the consent dates pass the model value through
 * unchanged and may be null. Instances sort by ascending Id.
 */
#nullable enable
namespace Lib.Reports
{
    using System;
    using Lib.Annotations;    
    using Model;

    [Serializable]
    public class Adresse : IComparable<Adresse>
    {
        [NotNull]
        private readonly Model.Adresse _adresse;

        /// <summary>
        /// Fails fast with an ApplicationException on a null address, so every property can read
        /// the model without its own null check.
        /// </summary>
        public Adresse(Model.Adresse adresse)
        {
            _adresse = adresse ?? throw new ApplicationException("Adresse darf nicht null sein!");
        }

        public int Id => _adresse.Id;

        public string Anrede => _adresse.Anrede ?? "";

        /// <summary>
        /// Unlike Anrede, this and the two Briefanrede properties return the model's free-text
        /// values without replacing null.
        /// </summary>
        public string AnredeReport => _adresse.AnredeFrei;

        public string Briefanrede => _adresse.BriefanredeFrei;

        /// <summary>
        /// Same value as Briefanrede.
        /// </summary>
        public string BriefanredeReport => Briefanrede;

        public string Email1 => _adresse.Email1 ?? "";

        /// <summary>
        /// Reads the same model field as Telefax1, but turns null into an empty string.
        /// </summary>
        public string Fax1 => _adresse.Telefax1 ?? "";

        public string Firma => _adresse.Firma ?? "";

        public string Mobil1 => _adresse.Mobil1 ?? "";

        public string Nachname => _adresse.Nachname ?? "";

        public string Ort1 => _adresse.Ort1 ?? "";

        public string Land1 => _adresse.Land1 ?? "";

        public string Plz1 => _adresse.Plz1 ?? "";

        public string Strasse1 => _adresse.Strasse1 ?? "";

        public string Telefon1 => _adresse.Telefon1 ?? "";

        public string TelefonGeschäftlich1 => _adresse.TelefonGeschäftlich1 ?? "";

        public string Vorname => _adresse.Vorname ?? "";

        public string Bezeichnung => _adresse.Bezeichnung ?? "";

        public string Telefax1 => _adresse.Telefax1;

        public string Web1 => _adresse.Web1;

        public string EmailGeschäftlich1 => _adresse.EmailGeschäftlich1;

        public string Strasse2 => _adresse.Strasse2;

        public string Plz2 => _adresse.Plz2;

        public string Ort2 => _adresse.Ort2;

        public string Land2 => _adresse.Land2;

        public string Telefon2 => _adresse.Telefon2;

        public string Mobil2 => _adresse.Mobil2;

        public string Telefax2 => _adresse.Telefax2;

        public string Email2 => _adresse.Email2;

        public string Web2 => _adresse.Web2;

        public string TelefonGeschäftlich2 => _adresse.TelefonGeschäftlich2;

        public string EmailGeschäftlich2 => _adresse.EmailGeschäftlich2;

        public string Notiz => _adresse.Notiz;

        public DateTime? EinwilligungGedrucktAm => _adresse.EinwilligungGedrucktAm;

        public DateTime? EinwilligungUnterschriebenAm => _adresse.EinwilligungUnterschriebenAm;

        public DateTime? VerschwiegenheitGedrucktAm => _adresse.VerschwiegenheitGedrucktAm;

        public DateTime? VerschwiegenheitUnterschriebenAm => _adresse.VerschwiegenheitUnterschriebenAm;

        public DateTime? AuskunftErteiltAm => _adresse.AuskunftErteiltAm;

        /// <summary>
        /// Always false for this type.
        /// </summary>
        public bool IstLieferant => false;

        /// <summary>
        /// Orders by Id only, so two wrappers with the same Id compare as equal. The argument must
        /// not be null, because its Id is read directly.
        /// </summary>
        public int CompareTo([NotNull] Adresse other) => Id.CompareTo(other.Id);

        public override string ToString() => Bezeichnung ?? "";
    }
}
