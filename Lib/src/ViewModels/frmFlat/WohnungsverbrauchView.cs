/*
 * Pairs an apartment's consumption value (WohnungVerbrauch) with its allocation key
 * (Umlageschlüssel) so both can be edited in one bound row. Edits to the name go into the shared
 * Umlageschlüssel object, and edits to the consumption go into the wrapped WohnungVerbrauch. Each
 * raises PropertyChanged only when the value actually changes.
 */
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.frmFlat
{
    public class WohnungsverbrauchView : BaseViewModel
    {
        public WohnungsverbrauchView([NotNull] WohnungVerbrauch wohnungVerbrauch, [NotNull] Umlageschlüssel umlageschlüssel)
        {
            Umlageschlüssel = umlageschlüssel;
            _wohnungVerbrauch = wohnungVerbrauch;
            // The name is stored once at construction, so after the user renames the key the first
            // value can still be compared against Bezeichnung.
            OrigBezeichnung = umlageschlüssel.Bezeichnung;
        }

        [NotNull] private readonly WohnungVerbrauch _wohnungVerbrauch;

        public string OrigBezeichnung { get; }

        [NotNull]
        public WohnungVerbrauch Original => _wohnungVerbrauch;

        [NotNull]
        public Umlageschlüssel Umlageschlüssel { get; }

        public string Bezeichnung
        {
            get => Umlageschlüssel.Bezeichnung;
            set
            {
                if (value == Umlageschlüssel.Bezeichnung) return;

                // Writes into the Umlageschlüssel instance itself, so anything else holding that
                // same object sees the new name.
                Umlageschlüssel.Bezeichnung = value;
                OnPropertyChanged(nameof(Bezeichnung));
            }
        }

        public double Verbrauch
        {
            get => _wohnungVerbrauch.Verbrauch;
            set
            {
                if (value.Equals(_wohnungVerbrauch.Verbrauch)) return;

                _wohnungVerbrauch.Verbrauch = value;
                OnPropertyChanged(nameof(Verbrauch));
            }
        }
    }
}
