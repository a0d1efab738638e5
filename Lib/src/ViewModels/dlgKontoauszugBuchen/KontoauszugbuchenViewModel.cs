/*
 * Turns the given bookings into BuchungViewModel rows and decides whether the quantity is shown.
 * MengeAnzeigen becomes true as soon as one row belongs to an allocation account flagged
 * LagerfähigAll.
 */
using Lib.Annotations;

namespace Lib.ViewModels.dlgKontoauszugBuchen
{
    public class KontoauszugbuchenViewModel : BaseViewModel
    {
        private System.Collections.Generic.List<BuchungViewModel> _buchungen;
        private bool _mengeAnzeigen;

        public KontoauszugbuchenViewModel(global::Lib.DB.Database database, [NotNull] System.Collections.Generic.List<global::Lib.Model.Buchung> buchungen)
        {
            Buchungen = BuchungViewModel.GetCollection(database, buchungen);
        }

        public System.Collections.Generic.List<BuchungViewModel> Buchungen
        {
            get => _buchungen;
            set
            {
                if (Equals(value, _buchungen))
                    return;

                _buchungen = value;
                OnPropertyChanged(nameof(Buchungen));

                // Recomputed whenever a new list is assigned. For example, three rows with one
                // fuel-cost row give true, and an empty or null list gives false.
                SetMengeAnzeigen();
            }
        }

        public bool MengeAnzeigen
        {
            get => _mengeAnzeigen;
            private set
            {
                if (value == _mengeAnzeigen)
                    return;

                _mengeAnzeigen = value;
                OnPropertyChanged(nameof(MengeAnzeigen));
            }
        }

        private void SetMengeAnzeigen()
        {
            var anzeigen = false;

            if (_buchungen != null)
            {
                anzeigen = _buchungen.Exists(x => x != null && x.IstBrennstoffkosten);
            }

            MengeAnzeigen = anzeigen;
        }
    }
}
