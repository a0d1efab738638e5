/*
 * Collects figures for one building. GetHauptBankkonto resolves the building's main bank account
 * through its building-type account links. GebäudeStatistik loads apartments, apartment costs and
 * tenants in its constructor. Its size and count properties re-sum the current apartment values on
 * every read. The money totals and occupancy counts are filled only by DoWork, which must run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.Tasks
{
    public class GebäudeHelper
    {
        /// <summary>
        /// Takes the first building-type link flagged Hauptkonto. When none is found, keinNull
        /// returns an empty Bankkonto instead of null.
        /// </summary>
        public static Bankkonto GetHauptBankkonto(Database database, int gebäudeId, bool keinNull = false)
        {
            var gebäudekontos = new GebäudekontenManager(database).SelectByGebäude(gebäudeId, GebäudekontoTyp.Gebäude);
            var gebäudekonto = gebäudekontos.Find(x => x is { Hauptkonto: true });
            if (gebäudekonto != null)
                return new BankkontenManager(database).Select(gebäudekonto.BankkontoId);
            return keinNull ? new Bankkonto() : null;
        }
    }

    public class GebäudeStatistik
    {
        public GebäudeStatistik(Database database, int gebäudeId)
        {
            Wohnungen = new WohnungenManager(database).SelectByGebäude(gebäudeId, true);
            Wohnungskosten = new WohnungskostenManager(database).SelectByGebäude(gebäudeId);
            Mieters = new MieterManager(database).SelectByGebäude(gebäudeId);
        }

        [NotNull]
        public List<Wohnung> Wohnungen { get; set; }
        [NotNull]
        public List<Wohnungskosten> Wohnungskosten { get; set; }
        [NotNull]
        public List<Mieter> Mieters { get; set; }
        public int AnzahlWohnungen => Wohnungen.Count;

        public double AnzahlAufzüge => Wohnungen.Sum(x => x.GetAufzugAktuell());

        public double Beheizt => Wohnungen.Sum(x => x.GetFlächeBeheiztAktuell());

        public double Fläche => Wohnungen.Sum(x => x.GetFlächeAktuell());

        public double AnzahlHkvZähler => Wohnungen.Sum(x => x.GetAnzahlHkvZählerAktuell());

        public double Miteigentumsanteil => Wohnungen.Sum(x => x.GetMiteigentumsanteilAktuell());

        public double UmbauterRaum => Wohnungen.Sum(x => x.GetUmbauterRaumAktuell());

        public double AnzahlWasserzähler => Wohnungen.Sum(x => x.GetAnzahlWasserzählerAktuell());

        public double Zimmer => Wohnungen.Sum(x => x.GetAnzahlZimmerAktuell());

        public double Miete { get; private set; }

        public double Garage { get; private set; }

        public double Nebenkosten { get; private set; }

        public double Heizkosten { get; private set; }

        public double Hausgeld { get; private set; }

        public double Rücklage { get; private set; }

        public int AnzahlVermietet { get; private set; }

        public int AnzahlLeer { get; private set; }

        /// <summary>
        /// Share of vacant records among the tenant records active today. Example: 1 vacant and 3
        /// rented give 100.0*1/4 = 25. Before DoWork, or with no active records, both counts are 0
        /// and the double division yields NaN.
        /// </summary>
        public double ProzentLeer => 100.0 * AnzahlLeer/(AnzahlLeer + AnzahlVermietet);

        public double ProzentVermietet => 100.0 * AnzahlVermietet/(AnzahlLeer + AnzahlVermietet);

        /// <summary>
        /// Adds today's amounts per apartment with +=, so a second call doubles the totals. The
        /// occupancy counts, by contrast, are reassigned.
        /// </summary>
        public void DoWork()
        {
            foreach (var w in Wohnungen)
            {
               Miete += WohnungskostenHelper.GetWohnungskosten(Wohnungskosten, w.Id, DateTime.Today, EinnahmeArt.Miete);
               Garage += WohnungskostenHelper.GetWohnungskosten(Wohnungskosten, w.Id, DateTime.Today, EinnahmeArt.Garage);
               Nebenkosten += WohnungskostenHelper.GetWohnungskosten(Wohnungskosten, w.Id, DateTime.Today, EinnahmeArt.Nebenkosten);
               Heizkosten += WohnungskostenHelper.GetWohnungskosten(Wohnungskosten, w.Id, DateTime.Today, EinnahmeArt.Heizkosten);
               Hausgeld += WohnungskostenHelper.GetWohnungskosten(Wohnungskosten, w.Id, DateTime.Today, EinnahmeArt.Hausgeld);
               Rücklage += WohnungskostenHelper.GetRücklageKosten(Wohnungskosten, w.Id, DateTime.Today);
            }

            // Tenant records active today, inclusive at both ends. Records flagged Leerstand count
            // as vacant and the rest as rented, so the counts are per record, not per apartment.
            var vermieteteMieter = Mieters.FindAll(x =>x != null && x.Von <= DateTime.Today && x.Bis >= DateTime.Today);
            AnzahlLeer = vermieteteMieter.FindAll(x => x != null && x.Leerstand).Count;
            AnzahlVermietet = vermieteteMieter.Count - AnzahlLeer;
        }
    }
}
