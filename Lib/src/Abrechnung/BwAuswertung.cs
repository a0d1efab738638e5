/*
 * Builds the business evaluation rows (Bwa) for one building from data held by the base class.
 * DoWork first completes that data: bookings for tenants, owners and accounts, VAT, keys and
 * measurements. It then calls DataOk and stops with false if the check fails. Otherwise it
 * prepares balances and builds rows from accounts, apartments and owner bookings, in that order.
 * Save writes the building back only when it has changed, and writes the accounts back every time.
 */
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;

namespace Lib.Abrechnung
{
    public class BwAuswertung : BaseAbrechnungVerbrauch
    {
        public BwAuswertung( [NotNull] Database database, [NotNull] Abrechnungsoptionen optionen )
            : base( database, optionen , ReportType.BetriebswirtschaftlicheAuswertung)
        {
        }

        public List<Bwa> Abrechnungsdaten { get; private set; }

        /// <summary>
        /// When DataOk returns false, Abrechnungsdaten is not set, so it keeps any earlier value.
        /// The result of KomplettiereData is not checked; the override always returns true.
        /// </summary>
        public override bool DoWork()
        {
            KomplettiereData();
            var result = DataOk();
            if (!result)
                return false;

            SaldenVorbereiten(true);
            Abrechnungsdaten = CreateAbrechnungsdata();
            return true;
        }

        public void Save()
        {
            if (Gebäude.EditState != EditState.Unchanged)
                new GebäudenManager( Database ).Update( Gebäude );

            new UmlagekontenManager( Database ).Update( Umlagekonten);
        }

        protected override bool KomplettiereData()
        {
            // The base data is completed first, and the bookings, VAT, keys and measurements are
            // attached to it afterwards.
            base.KomplettiereData();

            MieterManager.KomplettiereBuchungen(Mieters, Buchungen, MwstsAlle);
            EigentümerManager.KomplettiereBuchungen(Eigentümers, Buchungen );
            KomplettiereUmlagekontenMitBuchungen();
            UmlagekontenManager.KomplettiereMwst(Umlagekonten, MwstsAlle, Periode.Bis);

            UmlagekontoHelper.KomplettiereUmlageschlüsseln(Umlagekonten, Umlageschlüsseln);
            VerbrauchHelper.KomplettiereMessungen(Umlagekonten, Umlagekontobestände, Periode);
 
            return true;
        }

        private void KomplettiereUmlagekontenMitBuchungen()
        {
            // Accounts are split by fuel cost. Normal accounts get the already loaded Buchungen.
            // Fuel-cost accounts get bookings loaded anew for the building and period, with a
            // third argument of true, and that query only runs when at least one fuel-cost account
            // exists.
            var umlkNormal = Umlagekonten.FindAll(x => x != null && !x.IstBrennstoffkosten);
            UmlagekontenManager.KomplettiereBuchungen(umlkNormal, Buchungen, MwstsAlle);

            var umlkBrennstoff = Umlagekonten.FindAll(x => x != null && x.IstBrennstoffkosten);
            if (umlkBrennstoff.Count > 0)
            {
                var buchungen = new BuchungenManager(Database).SelectByGebäude(Gebäude.Id, Periode, true);
                UmlagekontenManager.KomplettiereBuchungen(umlkBrennstoff, buchungen, MwstsAlle);
            }
        }

        /// <summary>
        /// The rows are joined in a fixed order: account expenses, then apartment income, then
        /// owner bookings.
        /// </summary>
        private List<Bwa> CreateAbrechnungsdata()
        {
            var abrechnungsparameters = GetBwaFromUmlagekonten();
            abrechnungsparameters.AddRange(GetBwaFromWohnungen());
            abrechnungsparameters.AddRange(GetBwaEigentümer());

            return abrechnungsparameters;
        }

        [NotNull]
        private List<Bwa> GetBwaEigentümer()
        {
            var paramsters = new List<Bwa>();

            // Income payments of kind Hausgeld or Rücklage are summed, and a row is added only
            // when the sum is not exactly zero.
            var sum = Buchungen.FindAll(
                    x => x != null && x.IstZahlung && x.Buchungstyp == Buchungstyp.Einnahme && ( x.Einnahmeart == EinnahmeArt.Hausgeld || x.Einnahmeart == EinnahmeArt.Rücklage ) )
                .Sum(x => x.Betrag);
            if (!sum.Equals(0))
            {
                var para = new Bwa { GebäudeId = Gebäude.Id, Typ = (int) BwaTyp.VorauszahlungVerbrauch, KontoBezeichnung = "Hausgeld-/Rücklagen-Vorschüsse", Saldo = sum };
                paramsters.Add(para);
            }

            // Special bookings that are payments and not of kind Bank are split by sign. Positive
            // amounts become back-payment income, and negative ones become an expense row with the
            // sign flipped. Example: +80, -30 and +20 give 100 and 30; an amount of 0 lands in
            // neither.
            sum = Buchungen.FindAll(x => x != null && x.Buchungstyp == Buchungstyp.Sonderbuchung && x.IstZahlung && x.Einnahmeart != EinnahmeArt.Bank && x.Betrag > 0)
                .Sum(x => x.Betrag);
            if (!sum.Equals(0))
            {
                var para = new Bwa { GebäudeId = Gebäude.Id, Typ = (int) BwaTyp.AltforderungNachzahlung, KontoBezeichnung = "Nachzahlungen aus Vorjahr(en)", Saldo = sum };
                paramsters.Add(para);
            }

            sum = Buchungen.FindAll(x => x != null && x.Buchungstyp == Buchungstyp.Sonderbuchung && x.IstZahlung && x.Einnahmeart != EinnahmeArt.Bank && x.Betrag < 0)
                .Sum(x => x.Betrag);
            if (!sum.Equals(0))
            {
                var para = new Bwa { GebäudeId = Gebäude.Id, Typ = (int) BwaTyp.Aufwendungen, KontoBezeichnung = "Rückzahlungen aus Vorjahr(en)", Saldo = -sum };
                paramsters.Add(para);
            }

            return paramsters;
        }

        [NotNull]
        private List<Bwa> GetBwaFromUmlagekonten()
        {
            var paramsters = new List<Bwa>();

            // Accounts that belong to the heating system, or whose current-year balance is exactly
            // zero, are left out. Each remaining account gives one expense row.
            var umls = Umlagekonten.FindAll(x => x != null && !x.GehörtZuHeizanlage && !x.SaldoAktJahr.Equals(0));
            foreach (var umlagekonto in umls)
            {
                var para = new Bwa { GebäudeId = Gebäude.Id, Typ = (int) BwaTyp.Aufwendungen, Saldo = umlagekonto.SaldoAktJahr, KontoNr = umlagekonto.Nummer, KontoBezeichnung = umlagekonto.Bezeichnung };
                paramsters.Add(para);
            }

            return paramsters;
        }

        [NotNull]
        private List<Bwa> GetBwaFromWohnungen()
        {
            var paramsters = new List<Bwa>();

            // All floors are loaded once. An apartment whose EtageId finds no floor is labelled
            // "Undefinierte Etage".
            var etagen = new EtagenManager( Database ).Select();
            var vorausz = 0.0;
            foreach (var wohnung in Wohnungen)
            {
                var etage = etagen.Find( x => x != null && x.Id == wohnung.EtageId );
                var etagenNamen = etage == null ? "Undefinierte Etage" : etage.Bezeichnung;

                var mieters = Mieters.FindAll(x => x != null && x.WohnungId == wohnung.Id);
                var sum1 = GetBuchungssumme_(mieters, EinnahmeArt.Miete);
                var sum2 = GetBuchungssumme_(mieters, EinnahmeArt.Garage);
                var sum3 = GetBuchungssumme_(mieters, EinnahmeArt.Nebenkosten) + GetBuchungssumme_(mieters, EinnahmeArt.Heizkosten);

                // An apartment is skipped only when rent, garage and NK+HK are all zero. Otherwise
                // both the rent and garage rows are added, even if one of them is zero. NK+HK is
                // pooled across apartments into a single row. Example: rent 500, garage 0 and NK
                // 100 give rows of 500 and 0, and 100 goes to the pool.
                if (sum1.Equals(0) && sum2.Equals(0) && sum3.Equals(0))
                    continue;

                var para = new Bwa { GebäudeId = Gebäude.Id, Typ = (int) BwaTyp.ErtragMiete, KontoBezeichnung = etagenNamen, Saldo = sum1 };
                paramsters.Add(para);

                para = new Bwa { GebäudeId = Gebäude.Id, Typ = (int) BwaTyp.ErtragGarage, KontoBezeichnung = etagenNamen, Saldo = sum2 };
                paramsters.Add(para);

                vorausz += sum3;
            }

            if (!vorausz.Equals(0))
            {
                var para = new Bwa { GebäudeId = Gebäude.Id, Typ = (int) BwaTyp.VorauszahlungVerbrauch, KontoBezeichnung = "NK- und HK-Vorschüsse", Saldo = vorausz };
                paramsters.Add(para);
            }

            return paramsters;
        }

        /// <summary>
        /// Sums, over all given tenants, their income payments of one kind. Each tenant's Buchungen
        /// must not be null.
        /// </summary>
        private double GetBuchungssumme_([NotNull] List<Mieter> mieters, EinnahmeArt einnahmeart)
        {
            return mieters.Sum(mieter =>
                mieter.Buchungen.FindAll(x => x != null && x.IstZahlung && x.Buchungstyp == Buchungstyp.Einnahme && x.Einnahmeart == einnahmeart)
                    .Sum(buchung => buchung.Betrag));
        }
    }
}
