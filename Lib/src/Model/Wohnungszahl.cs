/*
 * Records a count for a flat that holds from the date Ab on. Its type decides whether the value is
 * a general count or an elevator flag. Anzahl and Aufzugsnutzung set each other, and the equality
 * guards in both setters end the chain after one round. Entries sort by their start date.
 */
using System;
using Lib.Enums;
using Lib.ViewModels;

 namespace Lib.Model
{
    [Serializable]
    public class Wohnungszahl : EditableViewModel, IComparable<Wohnungszahl>
    {
        private DateTime _ab;
        private WohnungszahlTyp _typ;
        private double _anzahl;
        private bool _aufzugsnutzung;

        public int WohnungId { get; set; }

        public WohnungszahlTyp Typ
        {
            get => _typ;
            set
            {
                if (value == _typ) return;
                _typ = value;
                OnPropertyChanged();
            }
        }

        public double Anzahl
        {
            get => _anzahl;
            set
            {
                if (value.Equals(_anzahl)) return;
                _anzahl = value;
                OnPropertyChanged();
                // Any positive count marks elevator use. For a non-elevator type, setting 2.5 only
                // sets Aufzugsnutzung to true and leaves Anzahl at 2.5.
                Aufzugsnutzung = Anzahl > 0.0;
            }
        }

        public bool Aufzugsnutzung
        {
            get => _aufzugsnutzung;
            set
            {
                if (value == _aufzugsnutzung) return;
                _aufzugsnutzung = value;
                OnPropertyChanged();
                // For the elevator type the count is forced to 1 or 0. Example: setting Anzahl to
                // 3 sets Aufzugsnutzung to true, which sets Anzahl to 1. That call finds
                // Aufzugsnutzung already true and stops, leaving Anzahl at 1.
                if (Typ == WohnungszahlTyp.Aufzug)
                {
                    Anzahl = Aufzugsnutzung ? 1 : 0;
                }
            }
        }

        public string AufzugVorhanden => Anzahl > 0 ? "ja" : "nein";

        public DateTime Ab
        {
            get => _ab;
            set
            {
                if (value.Equals(_ab)) return;
                _ab = value;
                OnPropertyChanged();
            }
        }

        public string Bezeichnung => $"{Anzahl} (seit {Ab:d})";

        public string BezeichnungAufzug => $"{AufzugVorhanden} (seit {Ab:d})";

        /// <inheritdoc />
        public int CompareTo(Wohnungszahl other)
        {
            return Ab.CompareTo(other.Ab);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return Bezeichnung;
        }
    }
}
