/*
 * Models a stored document as an editable record with a path, a label and links to an address,
 * building or apartment. Path, label and category raise change notifications. Its helpers classify
 * the file by its extension, pick the parent kind from whichever link is set, and make an
 * unchanged copy that keeps its Id.
 */
using System;
using Lib.Annotations;
using Lib.Constants;
using Lib.Enums;
using Lib.ViewModels;

namespace Lib.Model
{
    [Serializable]
    public class Dokument : EditableViewModel, IComparable<Dokument>
    {
        private string _bezeichnung;
        private string _pfad;
        private int? _dokumentKategorieId;

        /// <summary>
        /// These ids do not raise change notifications. GetParentTyp checks them in the order
        /// building, address, apartment, so the first one that is set wins.
        /// </summary>
        public int? AdresseId { get; set; }
        public int? GebäudeId { get; set; }
        public int? WohnungId { get; set; }

        public int? DokumentKategorieId
        {
            get => _dokumentKategorieId;
            set
            {
                if (value == _dokumentKategorieId) return;
                _dokumentKategorieId = value;
                OnPropertyChanged();
            }
        }

        public string Bezeichnung
        {
            get => _bezeichnung;
            set
            {
                if (value == _bezeichnung)
                    return;
                _bezeichnung = value;
                OnPropertyChanged();
            }
        }

        public string Pfad
        {
            get => _pfad;
            set
            {
                if (value == _pfad)
                    return;
                _pfad = value;
                OnPropertyChanged();
            }
        }

        public bool IsPicture()
        {
            // Paths of four characters or fewer are rejected, so a bare ".png" is not a picture.
            if (Pfad == null || Pfad.Length <= 4)
                return false;
            // Compares the upper-cased last four characters, so the test ignores case and "a.jpeg"
            // matches through "JPEG".
            var datei = Pfad.ToUpper().Substring(Pfad.Length - 4, 4);
            return datei == ".JPG" || datei == ".PNG" || datei == "JPEG" || datei == ".GIF" || datei == ".BMP";
        }

        public InfoTyp? ParentTyp => GetParentTyp();

        private InfoTyp? GetParentTyp()
        {
            if (GebäudeId != null)
                return InfoTyp.Gebäude;
            if (AdresseId != null)
                return InfoTyp.Adresse;
            if (WohnungId != null)
                return InfoTyp.Wohnung;
            return null;
        }

        /// <summary>
        /// A null category gives false, because a lifted comparison with null is false.
        /// </summary>
        public bool IstSonstige => _dokumentKategorieId >= DokumentKategorieIds.Sonstige; 

        [NotNull]
        public Dokument GetCopyUnchanged()
        {
            // Unlike Buchung.GetNewCopy, the copy keeps the source's Id. It is marked Unchanged
            // before Constructed is called.
            var result = ShallowCopy();
            result.EditState = EditState.Unchanged;
            result.Constructed();
            return result;
        }

        [NotNull]
        public Dokument ShallowCopy()
        {
            return (Dokument)MemberwiseClone();
        }

        public int CompareTo([NotNull] Dokument other)
        {
            return string.Compare(Bezeichnung, other.Bezeichnung, StringComparison.CurrentCulture);
        }

        public override string ToString()
        {
            // Returns an empty string instead of null when no label is set.
            return Bezeichnung ?? "";
        }
    }
}
