/*
 * Splits a fuel stock into consumed and remaining quantity and amount, pricing the consumption
 * first-in-first-out over a list of purchases. The constructors build that list with the opening
 * stock first, dated at the period start and flagged AusAnfangsBuchung, followed by the non-null
 * bookings in the order given. They then hand the list and the remaining quantity to the public
 * Ini. Ini resets all results, drops unusable entries, and walks the purchases until the consumed
 * quantity is covered, adding one Verbräuche entry for each purchase it touches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Model;
using Lib.Parameters;
using Lib.ViewModels;

namespace Lib.Helpers
{
    public class BrennstoffBerechnung
    {
        /// <summary>
        /// Gesamte Menge Anfangs- + Zukauf-menge
        /// </summary>
        public double GesamtMenge { get; private set; }

        /// <summary>
        /// Gesamte Menge Anfangs- + Zukauf-betrag
        /// </summary>
        public double GesamtBetrag { get; private set; }

        /// <summary>
        /// Gekauft und verbraucht
        /// </summary>
        public double Verbrauchmenge { get; private set; }

        /// <summary>
        /// Gekaufter zum verbraucht betrag
        /// </summary>
        public double VerbrauchBetrag { get; private set; }

        /// <summary>
        /// Restmenge am Tag 'periodeBis'
        /// </summary>
        public double RestMenge { get; private set; }

        /// <summary>
        /// assoziierter Restbetrag
        /// </summary>
        public double RestBetrag { get; private set; }

        /// <summary>
        /// der eigentliche Anlass für diese Klasse: Liste der verbrauchten Käufe 
        /// Menge = verbrauchte menge, Betrag = verbrauchter betrag, Datum = datum des Kaufes
        /// </summary>
        public List<BrennstoffBestand> Verbräuche { get; private set; }

        /// <summary>
        /// Einkäufe für die Verteilung auf die User
        /// </summary>
        private List<BrennstoffBestand> Einkäufe { get; set; }

        /// <summary>
        /// Leaves every total at zero and Verbräuche null until Ini(einkäufe, restmenge) is called.
        /// </summary>
        public BrennstoffBerechnung()
        {
        }

        public BrennstoffBerechnung(double anfangsbetrag, double anfangsmenge, List<BuchungViewModel> zukäufe, double restmenge, DateTime periodeAnfang)
        {
            Ini(anfangsbetrag, anfangsmenge, zukäufe, restmenge, periodeAnfang);
        }

        public BrennstoffBerechnung(double anfangsbetrag, double anfangsmenge, List<Buchung> zukäufe, double restmenge, DateTime periodeAnfang)
        {
            var tmp = BuchungViewModel.GetList(zukäufe);
            Ini(anfangsbetrag, anfangsmenge, tmp, restmenge, periodeAnfang);
        }

        private void Ini(double anfangsbetrag, double anfangsmenge, List<BuchungViewModel> zukäufe, double restmenge, DateTime periodeAnfang)
        {
            var liste = new List<BrennstoffBestand>
            {
                new BrennstoffBestand{Betrag = anfangsbetrag, Menge = anfangsmenge, Datum = periodeAnfang, AusAnfangsBuchung = true}
            };
            if (zukäufe != null && zukäufe.Count > 0)
            {
                // The booking order is kept unchanged, so it decides which purchase is consumed
                // first after the opening stock.
                foreach (var buchung in zukäufe.Where(x => x != null))
                {
                    liste.Add(new BrennstoffBestand {Betrag = buchung.Betrag, Menge = buchung.Menge, Datum = buchung.Buchungsdatum});
                }
            }

            Ini(liste, restmenge);
        }

        public void Ini(List<BrennstoffBestand> einkäufe, double restmenge)
        {
            // Resets first, so a repeated call does not add to earlier Verbräuche; with a null or
            // empty list all totals stay at zero.
            Ini();
            if (einkäufe != null && einkäufe.Count > 0)
            {
                double summeBetrag = 0;

                // An opening stock with quantity or amount 0, or any entry with negative values,
                // is dropped here and takes no part in totals or pricing.
                Einkäufe = einkäufe.FindAll(x => x != null && x.Betrag > 0 && x.Menge > 0);
                RestMenge = restmenge < 0 ? 0 : restmenge;
                GesamtMenge = Einkäufe.Sum(x => x.Menge);
                GesamtBetrag = Einkäufe.Sum(x => x.Betrag);
                // Consumption is what was available minus what is left, never negative: with 3000
                // l available and restmenge 1500 it is 1500; with restmenge 3500 it is 0, and
                // RestBetrag then equals GesamtBetrag.
                Verbrauchmenge = GesamtMenge > RestMenge ? GesamtMenge - RestMenge : 0;
                if (Verbrauchmenge > 0)
                {
                    // ReSharper disable once PossibleInvalidOperationException
                    var rest = Verbrauchmenge;
                    foreach (var x in Einkäufe)
                    {
                        // Each purchase is priced at its own unit price. For an opening stock of
                        // 1000 l for 800 (0.80) and a purchase of 2000 l for 1800 (0.90),
                        // consuming 1500 l takes all 1000 l for 800 and 500 l for 450, so
                        // VerbrauchBetrag is 1250 and RestBetrag is 1350.
                        var preis = x.Betrag / x.Menge;
                        var tmpMenge = Math.Min(rest, x.Menge);
                        var betrag = tmpMenge*preis;
                        Verbräuche.Add(new BrennstoffBestand {Menge = tmpMenge, Betrag = betrag, Datum = x.Datum});
                        summeBetrag += betrag;
                        rest -= tmpMenge;
                        // Stops at the purchase that covers the last of the consumption; later
                        // purchases get no Verbräuche entry and count entirely toward RestBetrag.
                        if (rest <= 0)
                        {
                            break;
                        }
                    }
                    VerbrauchBetrag = summeBetrag;
                }
                RestBetrag = GesamtBetrag - VerbrauchBetrag;
            }
        }

        private void Ini()
        {
            GesamtMenge = 0;
            GesamtBetrag = 0;
            Verbrauchmenge = 0;
            VerbrauchBetrag = 0;
            RestMenge = 0;
            RestBetrag = 0;
            Verbräuche = new List<BrennstoffBestand>();
        }
    }
}
