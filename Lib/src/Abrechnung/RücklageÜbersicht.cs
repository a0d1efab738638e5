/*
 * Builds the reserve overview for one building and period as a flat list of RücklageReport rows.
 * The constructor collects, before any work runs, the bookings on the building's reserve bank
 * accounts that were entered before the period start. It also keeps only the building's
 * apportionment accounts that are flagged as reserve. DoWork must be called before Daten is read.
 * It validates the data, attaches bookings and saldos to the accounts, then builds one row per
 * account saldo, followed by an opening balance row and an owner payments row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.Abrechnung
{
    public class RücklageÜbersicht : BaseAbrechnung
    {
        /// <summary>
        /// Null until DoWork succeeds. It then holds the account rows followed by the opening
        /// balance and payment rows.
        /// </summary>
        public List<RücklageReport> Daten { get; private set; }

        #region Constructor

        [NotNull]
        public List<Buchung> RücklagesaldoBuchungen { get; set; }

        public RücklageÜbersicht([NotNull]Database database, [NotNull]Abrechnungsoptionen optionen)
            : base(database, optionen, ReportType.RücklagenÜbersicht)
        {
            // Runs after the base constructor, so Database, Gebäude and Periode are already
            // available. A missing Periode throws inside this call.
            RücklagesaldoBuchungen = GetRücklagensaldoBuchungen();
            List<Umlagekonto> alleRücklagenkonten = new UmlagekontenManager(Database).SelectByGebäude(Gebäude.Id);
            // Only accounts with IstRücklage are kept, so every later step works on reserve
            // accounts alone.
            Umlagekonten = alleRücklagenkonten.FindAll(x => x != null && x.IstRücklage);
        }
        #endregion

        public override bool DoWork()
        {
            // A period of type Heizkosten is rejected with an exception rather than with a false
            // return.
            if (PeriodeType == AbrechnungsperiodeType.Heizkosten)
            {
                throw new ApplicationException("Rücklageübersicht wird nicht für reine Heizkostenabrechnungsperiode erstellt!");
            }
            if (!DataOk())
            {
                // A false result means no rows were built and Daten keeps its previous value.
                return false;
            }
            // Must run before CreateDaten, because CreateDaten reads the accounts' SaldoAktJahr,
            // which depends on the bookings and saldos set up here.
            KomplettiereData();
            Daten = CreateDaten();
            return true;
        }

        protected override bool DataOk()
        {
            // The extra examinations run only when the base checks pass. The value returned is the
            // base result either way.
            var ok = base.DataOk();
            if (ok)
            {
                ExamineLoadedLists();
                ExamineTypelessBookings(Buchungen);
            }
            return ok;
        }

        #region Daten

        private List<RücklageReport> CreateDaten()
        {
            // Account rows come first, then the opening balance and payment rows.
            var res = CreateDatenVonUmlagekonten();
            res.AddRange(CreateDatenVonRücklagekonten());
            return res;
        }

        [NotNull]
        private List<RücklageReport> CreateDatenVonUmlagekonten()
        {
            var res = new List<RücklageReport>();
            foreach (var konto in Umlagekonten)
            {
                // An account whose saldo is zero within 0.001 produces no row.
                if (Math.Abs(konto.SaldoAktJahr) > 0.001)
                {
                    // Betrag is always positive and the sign moves into Typ. A saldo of -250.50
                    // gives Betrag 250.50 with Typ 1, and a saldo of 80 gives Betrag 80 with Typ
                    // 2.
                    var d = new RücklageReport
                    {
                        Betrag = Math.Abs(konto.SaldoAktJahr),
                        Typ = konto.SaldoAktJahr<0.0 ? 1 : 2,
                        Bezeichnung = konto.Bezeichnung,
                        Von = Periode.Von,
                        Bis = Periode.Bis
                    };
                    res.Add(d);
                }
            }
            return res;
        }

        [NotNull]
        private List<RücklageReport> CreateDatenVonRücklagekonten()
        {
            var res = new List<RücklageReport>();

            // The opening balance is the saldo of all bookings on the reserve bank accounts that
            // were entered before the period start.
            var saldo = BuchungenManager.GetSaldo(RücklagesaldoBuchungen);
            // Typ 0 marks the opening balance row. It is added even when the saldo is zero.
            var d = new RücklageReport
            {
                Betrag = saldo,
                Typ = 0,
                Bezeichnung = "Anfangsbestand",
                Von = Periode.Von,
                Bis = Periode.Bis
            };
            res.Add(d);

            // Sums only income payments with Einnahmeart Rücklage that carry an owner id. Bookings
            // without an owner are left out.
            var summe = Buchungen.FindAll(x => x != null && x.Buchungstyp == Buchungstyp.Einnahme && x.IstZahlung && x.Einnahmeart == EinnahmeArt.Rücklage && x.EigentümerId.HasValue).Sum(x => x.Betrag);
            if (Math.Abs(summe) > 0.001)
            {
                d = new RücklageReport
                {
                    Betrag = summe,
                    Typ = 1,
                    Bezeichnung = "Einzahlungen von Eigentümern",
                    Von = Periode.Von,
                    Bis = Periode.Bis
                };
                res.Add(d);
            }

            return res;
        }

        #endregion

        #region komplettiereData

        protected override bool KomplettiereData()
        {
            base.KomplettiereData();
            // The order matters: bookings are attached to the accounts first, then VAT periods are
            // set, and only then are the saldos computed.
            UmlagekontenManager.KomplettiereBuchungen(Umlagekonten, Buchungen);
            Helpers.MwstPeriodenHelper.SetMwstPerioden(Umlagekonten, MwstsPeriode, false);
            Helpers.MwstPeriodenHelper.SetSaldos(Umlagekonten);
            // Returns true whatever the base call returned.
            return true;
        }
        #endregion

        #region GetAllebuchungen

        [NotNull]
        private List<Buchung> GetRücklagensaldoBuchungen()
        {
            var res = new List<Buchung>();
            // Selects only the building's accounts of type Rücklage.
            var gkList = new GebäudekontenManager(Database).SelectByGebäude(Gebäude.Id, GebäudekontoTyp.Rücklage, true);
            //Scheinbar ist doch nicht nur die letzte Buchung relevant, sondern alle Buchungen des Bankkontos davor, d.h. wir können das einfach einbeziehen
            if (Periode == null)
            {
                // The period start is required as the cutoff date in the filter below.
                throw new NullReferenceException("Periode");
            }
            if (gkList.Count > 0)
            {
                List<Buchung> alleBuchungen = new BuchungenManager(Database).SelectByGebäude(Gebäude.Id, true);
                foreach (var gebäudekonto in gkList.Where(x => x != null))
                {
                    var einBankkontoBuchungen = alleBuchungen.FindAll(x =>
                    {
                        // Bookings are matched by bank account id, so a building account without a
                        // bank account contributes nothing.
                        if (gebäudekonto.Bankkonto != null && x != null && x.BankkontoId == gebäudekonto.Bankkonto.Id)
                        {
                            // The comparison is strictly before Periode.Von. A booking entered on
                            // the first day of the period belongs to the period, not to the
                            // opening balance.
                            return x.Erfassungsdatum < Periode!.Von;
                        }
                        return false;
                    });
                    res.AddRange(einBankkontoBuchungen);
                }
            }
            return res;
        }

        #endregion
    }
}
