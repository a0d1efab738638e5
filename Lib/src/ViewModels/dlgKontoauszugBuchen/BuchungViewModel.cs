/*
 * Wraps one booking for display in the statement-booking dialog and resolves its target, building
 * and flat. GetCollection loads tenants, owners, allocation accounts, flats and buildings once and
 * passes these lists to GetModel for each non-null booking. GetModel chooses the target in a fixed
 * order and fills Ziel, Gebäude, Wohnung and IstBrennstoffkosten. Most other properties read
 * straight from the wrapped Buchung. Menge and Buchungstext also write back into it.
 */
using System.Linq;
using Lib.Annotations;

namespace Lib.ViewModels.dlgKontoauszugBuchen
{
    public class BuchungViewModel : BaseViewModel
    {
        /// <summary>
        /// The wrapped booking. Menge and Buchungstext write straight into it, so edits change the
        /// very object the caller passed in.
        /// </summary>
        [NotNull] private readonly global::Lib.Model.Buchung _buchung;
        private string _ziel;

        public BuchungViewModel([NotNull] global::Lib.Model.Buchung buchung)
        {
            _buchung = buchung;
        }

        public string Info => _buchung.Info;

        /// <summary>
        /// Gebäude and Wohnung are plain properties without change notification, and GetModel fills
        /// them once while the row is built.
        /// </summary>
        public string Gebäude { get; set; }

        public string Wohnung { get; set; }

        public string Ziel
        {
            get => _ziel;
            set
            {
                if (value == _ziel)
                    return;

                _ziel = value;
                OnPropertyChanged(nameof(Ziel));
            }
        }

        public System.DateTime Buchungsdatum => _buchung.Buchungsdatum;

        public System.DateTime Erfassungsdatum => _buchung.Erfassungsdatum;

        public double Betrag => _buchung.Betrag;

        public double Menge
        {
            get => _buchung.Menge;
            set
            {
                // Uses Equals rather than == so that setting NaN over NaN counts as no change and
                // raises no notification.
                if (value.Equals(_buchung.Menge))
                    return;

                _buchung.Menge = value;
                OnPropertyChanged(nameof(Menge));
            }
        }

        public string Buchungstext
        {
            get => _buchung.Buchungstext;
            set
            {
                if (value == _buchung.Buchungstext)
                    return;

                _buchung.Buchungstext = value;
                OnPropertyChanged(nameof(Buchungstext));
            }
        }

        /// <summary>
        /// Einnahme gives the text with its Einnahmeart, and Sonderbuchung defers to the booking
        /// dialog's Sonderbuchung logic. Every other type is shown as Ausgabe.
        /// </summary>
        private string GetArt()
        {
            if (_buchung.Buchungstyp == global::Lib.Enums.Buchungstyp.Einnahme)
            {
                return $"Einnahme: {_buchung.Einnahmeart}";
            }
            else if (_buchung.Buchungstyp == global::Lib.Enums.Buchungstyp.Sonderbuchung)
            {
                return global::Lib.ViewModels.frmBooking.Sonderbuchung.GetArt(_buchung);
            }
            return "Ausgabe";
        }

        /// <summary>
        /// Computed on each read and never announced through OnPropertyChanged.
        /// </summary>
        public string Buchungsart => GetArt();

        public string Regel => _buchung.Buchungsregel;

        public bool IstBrennstoffkosten { get; set; }

        /// <summary>
        /// Each lookup list is loaded once and reused for every booking rather than queried per
        /// booking. Null entries in buchungen are skipped, so the result can be shorter than the
        /// input.
        /// </summary>
        public static System.Collections.Generic.List<BuchungViewModel> GetCollection(global::Lib.DB.Database database, [NotNull] System.Collections.Generic.List<global::Lib.Model.Buchung> buchungen)
        {
            var list = new System.Collections.Generic.List<BuchungViewModel>();

            var mieter = new global::Lib.Manager.MieterManager(database).SelectKomplett();
            var eigentümers = new global::Lib.Manager.EigentümerManager(database).SelectKomplett();
            var umlagekonten = new global::Lib.Manager.UmlagekontenManager(database).Select();
            var wohnungs = new global::Lib.Manager.WohnungenManager(database).Select();
            var gebäuden = new global::Lib.Manager.GebäudenManager(database).Select();

            foreach (var buchung in buchungen.Where(x => x != null))
            {
                list.Add(GetModel(mieter, eigentümers, umlagekonten, gebäuden, wohnungs, buchung));
            }

            return list;
        }

        /// <summary>
        /// The target is chosen by the first match in the order IstEigentümer, MieterId,
        /// UmlagekontoId, so a booking with IstEigentümer set is never resolved through its
        /// MieterId. When the referenced record is not in the list, Ziel stays null.
        /// </summary>
        private static BuchungViewModel GetModel([NotNull] System.Collections.Generic.List<global::Lib.Model.Mieter> mieters, [NotNull] System.Collections.Generic.List<global::Lib.Model.Eigentümer> eigentümers, [NotNull] System.Collections.Generic.List<global::Lib.Model.Umlagekonto> umlagekonten, [NotNull] System.Collections.Generic.List<global::Lib.Model.Gebäude> gebäuden, [NotNull] System.Collections.Generic.List<global::Lib.Model.Wohnung> wohnungen, [NotNull] global::Lib.Model.Buchung buchung)
        {
            var model = new BuchungViewModel(buchung);

            global::Lib.Model.Wohnung wohnung = null;

            if (buchung.IstEigentümer)
            {
                var eig = eigentümers.Find(x => x != null && x.Id == buchung.EigentümerId);
                if (eig != null)
                {
                    model.Ziel = "Eigentümer: " + eig.Bezeichnung;
                    // Only owner and tenant targets yield a flat. Account targets leave Wohnung
                    // empty.
                    wohnung = wohnungen.Find(x => x?.Id == eig.WohnungId);
                }
            }
            else if (buchung.MieterId != null)
            {
                var mieter = mieters.Find(x => x != null && x.Id == buchung.MieterId);
                if (mieter != null)
                {
                    model.Ziel = "Mieter: " + mieter.Bezeichnung;
                    wohnung = wohnungen.Find(x => x?.Id == mieter.WohnungId);
                }
            }
            else if (buchung.UmlagekontoId != null)
            {
                var uk = umlagekonten.Find(x => x != null && x.Id == buchung.UmlagekontoId);
                if (uk != null)
                {
                    model.Ziel = "Konto: " + uk.BezeichnungMitNummer;
                    // This flag drives MengeAnzeigen in KontoauszugbuchenViewModel.
                    model.IstBrennstoffkosten = uk.LagerfähigAll;
                }
            }

            var gebäude = gebäuden.Find(x => x != null && x.Id == buchung.GebäudeId);
            // An unmatched GebäudeId shows as unbekannt, and a missing flat shows as an empty
            // string.
            model.Gebäude = gebäude == null ? "unbekannt" : gebäude.Nummer;
            model.Wohnung = wohnung == null ? "" : wohnung.Nummer;

            return model;
        }
    }
}
