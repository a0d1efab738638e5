/*
 * For one Umlagekonto tied to a Gebäude, loads its opening stock and the quantity bought within
 * the building's billing period, and can write a new opening-stock booking. All figures are
 * computed once in the constructor. Without a GebäudeId, or when no building is found, they stay
 * false and 0 and the building stays null.
 */
using System;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;

namespace Lib.Helpers
{
    public class UmlagebestandHelper
    {
        private readonly Database _database;
        [NotNull]
        private readonly Umlagekonto _umlagekonto;
        private readonly Gebäude _gebäude;

        public UmlagebestandHelper(Database database, [NotNull] Umlagekonto umlagekonto)
        {
            _database = database;
            _umlagekonto = umlagekonto;
            if (umlagekonto.GebäudeId.HasValue)
            {
                _gebäude = new GebäudenManager(_database).Select(umlagekonto.GebäudeId.Value, false);
                if (_gebäude != null)
                {
                    var periode = GetPeriode();
                    var buchungen = new BuchungenManager(_database).SelectByKontoUndPeriode(BuchungskontoType.Umlagekonto, umlagekonto.Id, periode);
                    // Only Ausgabe bookings are kept, minus balance-carryover bookings dated on
                    // the period's last day.
                    buchungen = buchungen.FindAll(x => x != null && x.Buchungstyp == Buchungstyp.Ausgabe && (!x.IstSaldenübertrag || x.Buchungsdatum != periode.Bis));

                    // The opening stock is the first automatic opening booking dated on the
                    // period's first day; if there is none, both values are 0.
                    var anfangsbestand = buchungen.Find(x => x != null && x.IstAutomaticAnfangsstand && x.Buchungsdatum == periode.Von);

                    AnfangsbestandVorhanden = (anfangsbestand != null);

                    Anfangsbestand = anfangsbestand?.Menge ?? 0;
                    Anfangspreis = anfangsbestand?.Betrag ?? 0;

                    // Zukauf sums every remaining booking except automatic opening bookings on the
                    // first day, so the opening quantity is not counted twice.
                    var scomBuchungen = buchungen.FindAll(x => x != null && (!x.IstAutomaticAnfangsstand || x.Buchungsdatum != periode.Von));
                    Zukauf = scomBuchungen.Sum(x => x.Menge);
                }
            }
        }

        /// <summary>
        /// Dereferences _gebäude, so it throws when the constructor found no building.
        /// IstNebenkosten false selects the Heizkosten period.
        /// </summary>
        public Periode GetPeriode()
        {
            return !_umlagekonto.IstNebenkosten ? _gebäude.AbrechnungsperiodeHeizkosten.Periode : _gebäude.AbrechnungsperiodeNebenkosten.Periode;
        }

        public Database Database => _database;

        public void CreateAnfangsbestandBuchung(double menge, double preis)
        {
            var periode = GetPeriode();
            // The booking is dated on the period's first day and recorded today, with Betrag and
            // Gesamtbetrag both set to preis.
            var buchung = new Buchung
            {
                GebäudeId = _gebäude.Id,
                Beleg = "SALDO",
                IstForderung = false,
                Betrag = preis,
                Gesamtbetrag = preis,
                Buchungstyp = Buchungstyp.Ausgabe,
                Einnahmeart = EinnahmeArt.Sonstiges,
                Buchungsdatum = periode.Von,
                Erfassungsdatum = DateTime.Today,
                UmlagekontoId = _umlagekonto.Id,
                Buchungstext = Buchung.AutomaticAnfangsstandText,
                Menge = menge
            };

            var buchungenManager = new BuchungenManager(_database);
            // Saved through BuchungenManager.Update; this helper's Anfangsbestand and related
            // properties are not refreshed.
            buchungenManager.Update(buchung);
        }

        public Gebäude Gebäude => _gebäude;
        public bool AnfangsbestandVorhanden { get; }
        public double Anfangsbestand { get; }
        public double Anfangspreis { get; }
        public double Zukauf { get; }
    }
}
