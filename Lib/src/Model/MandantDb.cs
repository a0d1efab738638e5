/*
 * Mandant entry pairing a display name with a database file path, sorted by name through a
 * NaturalComparer.
 */
using System;
using System.IO;
using Lib.ViewModels;

namespace Lib.Model {
    public class MandantDb : EditableViewModel, IComparable<MandantDb> {

        public MandantDb()  =>  _comparer = new NaturalComparer();

        // Holds the same value as the base Id, which BaseManager sets after an insert.
        public new int Id {
            get => base.Id;
            set { if (value == base.Id) return; base.Id = value; OnPropertyChanged(); }
        }

        public string Bezeichnung {
            get => _bezeichnung;
            set { if (value == _bezeichnung) return; _bezeichnung = value; OnPropertyChanged(); }
        }

        public string Pfad {
            get => _pfad;
            set { if (value == _pfad) return; _pfad = value; OnPropertyChanged(); }
        }

        public string Datenbank {
            // Checks the disk on every read: an empty or null path gives an empty string,
            // otherwise File.Exists picks Gefunden or Nicht gefunden. The result is never cached,
            // and nothing is notified when the file appears or disappears.
            get {
                if (string.IsNullOrEmpty(Pfad))
                    return "";
                return File.Exists(Pfad) ? "Gefunden" : "Nicht gefunden";
            }
        }

        /// <summary>
        /// True only for an entry named exactly Neu... that has no path; any path or any other name
        /// gives false.
        /// </summary>
        public bool IstNeu => Bezeichnung == "Neu..." && string.IsNullOrEmpty(Pfad);


        /// <summary>
        /// A null other throws NullReferenceException.
        /// </summary>
        public int CompareTo(MandantDb other) => _comparer.Compare(Bezeichnung, other.Bezeichnung);
        public override string ToString() => Bezeichnung ?? "";


        #region Write-back Fields
        private string _bezeichnung;
        private string _pfad;
        private readonly NaturalComparer _comparer;
        #endregion
    }
}
