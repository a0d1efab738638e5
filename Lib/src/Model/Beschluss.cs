/*
 * Holds one resolution record of a building as an editable, bindable model. Each settable property
 * writes its backing field and calls OnPropertyChanged only when the new value differs, so
 * assigning the same value again raises nothing. Strings are compared with ==, and nullable dates
 * with Nullable Equals, so null against null counts as unchanged. Besides the meeting data
 * (number, type, state, agenda item, wording, date), the record carries court fields: court
 * location, file number, parties, and the dates of judgement, service and entry. Instances sort by
 * Nummer alone.
 */
using System;
using System.Configuration;
using Lib.Enums;
using Lib.ViewModels;

namespace Lib.Model
{
    public class Beschluss : EditableViewModel, IComparable<Beschluss>
    {
        private int _gebäudeId;
        private int _nummer;
        /// <summary>
        /// Written as Enums.Beschluss because inside class Beschluss a bare
        /// Beschluss.Beschlusstypen would resolve to this class, not to the enum container in
        /// Lib.Enums.
        /// </summary>
        private Enums.Beschluss.Beschlusstypen _typ;
        private Enums.Beschluss.Zustände _zustand;
        /// <summary>
        /// Nullable agenda item number. The lifted == in the setter treats null and null as equal,
        /// so clearing an already empty value raises no notification.
        /// </summary>
        private int? _tagungsordnungspunkt;
        private string _kurzbeschreibung;
        private string _ort;
        private string _wortlaut;
        private string _bemerkung;
        private string _verwalter;
        private string _gerichtsort;
        private string _aktenzeichen;
        private string _parteien;
        private DateTime? _datum;
        private DateTime? _urteilVom;
        private DateTime? _zugestelltAm;
        private DateTime? _eintragungAm;

        public int GebäudeId
        {
            get => _gebäudeId;
            set
            {
                if (value == _gebäudeId) return;
                _gebäudeId = value;
                OnPropertyChanged();
            }
        }

        public int Nummer
        {
            get => _nummer;
            set
            {
                if (value == _nummer) return;
                _nummer = value;
                OnPropertyChanged();
            }
        }

        public Enums.Beschluss.Beschlusstypen Typ
        {
            get => _typ;
            set
            {
                if (value == _typ) return;
                _typ = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed on every read from the current Typ through the GetDescription extension. Typ's
        /// setter calls OnPropertyChanged without naming TypString.
        /// </summary>
        public string TypString => _typ.GetDescription();

        public Enums.Beschluss.Zustände Zustand
        {
            get => _zustand;
            set
            {
                if (value == _zustand) return;
                _zustand = value;
                OnPropertyChanged();
            }
        }

        public int? Tagungsordnungspunkt
        {
            get => _tagungsordnungspunkt;
            set
            {
                if (value == _tagungsordnungspunkt) return;
                _tagungsordnungspunkt = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This System.Configuration attribute declares a length of 1 to 255, so an empty
        /// description lies outside the declared range. The setter itself checks nothing and stores
        /// any string, including null.
        /// </summary>
        [StringValidator(MinLength = 1, MaxLength = 255)]
        public string Kurzbeschreibung
        {
            get => _kurzbeschreibung;
            set
            {
                if (value == _kurzbeschreibung) return;
                _kurzbeschreibung = value;
                OnPropertyChanged();
            }
        }

        [StringValidator(MaxLength = 255)]
        public string Ort
        {
            get => _ort;
            set
            {
                if (value == _ort) return;
                _ort = value;
                OnPropertyChanged();
            }
        }

        public string Wortlaut
        {
            get => _wortlaut;
            set
            {
                if (value == _wortlaut) return;
                _wortlaut = value;
                OnPropertyChanged();
            }
        }

        public string Bemerkung
        {
            get => _bemerkung;
            set
            {
                if (value == _bemerkung) return;
                _bemerkung = value;
                OnPropertyChanged();
            }
        }

        [StringValidator(MaxLength = 255)]
        public string Verwalter
        {
            get => _verwalter;
            set
            {
                if (value == _verwalter) return;
                _verwalter = value;
                OnPropertyChanged();
            }
        }

        [StringValidator(MaxLength = 255)]
        public string Gerichtsort
        {
            get => _gerichtsort;
            set
            {
                if (value == _gerichtsort) return;
                _gerichtsort = value;
                OnPropertyChanged();
            }
        }

        [StringValidator(MaxLength = 255)]
        public string Aktenzeichen
        {
            get => _aktenzeichen;
            set
            {
                if (value == _aktenzeichen) return;
                _aktenzeichen = value;
                OnPropertyChanged();
            }
        }

        [StringValidator(MaxLength = 255)]
        public string Parteien
        {
            get => _parteien;
            set
            {
                if (value == _parteien) return;
                _parteien = value;
                OnPropertyChanged();
            }
        }

        public DateTime? Datum
        {
            get => _datum;
            set
            {
                // Nullable<DateTime>.Equals also works when value is null: null against a stored
                // null returns true and skips the notification.
                if (value.Equals(_datum)) return;
                _datum = value;
                OnPropertyChanged();
            }
        }

        public DateTime? UrteilVom
        {
            get => _urteilVom;
            set
            {
                if (value.Equals(_urteilVom)) return;
                _urteilVom = value;
                OnPropertyChanged();
            }
        }

        public DateTime? ZugestelltAm
        {
            get => _zugestelltAm;
            set
            {
                if (value.Equals(_zugestelltAm)) return;
                _zugestelltAm = value;
                OnPropertyChanged();
            }
        }

        public DateTime? EintragungAm
        {
            get => _eintragungAm;
            set
            {
                if (value.Equals(_eintragungAm)) return;
                _eintragungAm = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Orders ascending by Nummer only, so two resolutions with the same number compare as 0
        /// even when their GebäudeId differs. other must not be null, because other.Nummer is read
        /// directly.
        /// </summary>
        public int CompareTo(Beschluss other)
        {
            return Nummer.CompareTo(other.Nummer);
        }
    }
}
