/*
 * Produces a building's Wirtschaftsplan as a list of Abrechnungsdaten records for tenancy and
 * ownership contracts. DoWork runs a fixed order. First, VorbereiteZumKalkulierenOk links the
 * loaded data, copies plan values into SaldoAktJahr, validates, and builds the KostenVerteiler.
 * Then Calculate runs the distributor. Finally, records are assembled from its per-flat shares
 * together with marker rows carrying fixed Typ codes. Save writes the building and the accounts
 * back through their managers, and validation problems mostly surface as ApplicationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Extensions;
using Lib.Manager;
using Lib.Abrechnung.Net;
using Lib.DB;
using Lib.Annotations;
using Lib.Helpers;
using Lib.Enums;
using Lib.Model;
using Lib.Parameters;
using Umlagekonto = Lib.Model.Umlagekonto;
using Wohnung = Lib.Model.Wohnung;

namespace Lib.Abrechnung
{
    public class Wirtschaftsplan : BaseAbrechnungVerbrauch
    {
        /// <summary>
        /// Addresses are loaded here so that KomplettiereData can later join them to tenants and
        /// owners.
        /// </summary>
        public Wirtschaftsplan([NotNull] Database database, [NotNull] Abrechnungsoptionen optionen) : base(database, optionen, ReportType.Wirtschaftsplan)
        {
            Adressen = new AdressenManager(Database).Select();
            MieterAdressen = new MieteradressenManager(Database).Select();
            EigentümerAdressen = new EigentümeradressenManager(Database).Select();
        }

        /// <summary>
        /// Stays null until VorbereiteZumKalkulierenOk runs. Calculate and the record building both
        /// rely on it.
        /// </summary>
        public KostenVerteiler KostenVerteiler { get; private set; }
        public List<Abrechnungsdaten> Abrechnungsdaten { get; private set; }
        [NotNull] public List<Adresse> Adressen { get; set; }
        [NotNull] public List<MieterAdresse> MieterAdressen { get; set; }
        [NotNull] public List<EigentümerAdresse> EigentümerAdressen { get; set; }

        public override bool DoWork()
        {
            // Returning false here skips the calculation and leaves Abrechnungsdaten as it was.
            if (!VorbereiteZumKalkulierenOk())
            {
                return false;
            }

            Calculate();
            Abrechnungsdaten = AbrechnungsdatenErzeugen();

            return true;
        }

        /// <summary>
        /// Writes back only the current Gebäude and the account list. The built Abrechnungsdaten
        /// are not stored here.
        /// </summary>
        public void Save()
        {
            var gebäudeManager = new GebäudenManager(Database);
            gebäudeManager.Update(Gebäude);

            var umlagekontenManager = new UmlagekontenManager(Database);
            umlagekontenManager.Update(Umlagekonten);
        }

        private List<Abrechnungsdaten> AbrechnungsdatenErzeugen()
        {
            var abrechnungsdaten = new List<Abrechnungsdaten>();
            abrechnungsdaten.AddRange(CreateDummy80());
            abrechnungsdaten.AddRange(CreateUmlagekontenUndRücklageEinträge());
            // CreateDummy20 inspects the rows built so far, so it has to run after the account
            // rows.
            abrechnungsdaten.AddRange(CreateDummy20(abrechnungsdaten));
            abrechnungsdaten.AddRange(CreateDummy30Und40());
            return abrechnungsdaten;
        }

        [NotNull]
        private List<Abrechnungsdaten> CreateDummy30Und40()
        {
            var result = new List<Abrechnungsdaten>();
            // Each tenant gets one Typ 30 row and one Typ 40 row, in that order, with no amounts
            // set.
            foreach (var mieter in Mieters)
            {
                result.Add(CreateEinDummy(mieter, 30));
                result.Add(CreateEinDummy(mieter, 40));
            }

            return result;
        }

        /// <summary>
        /// Marker rows carry only the period and the contract and flat ids, so every amount keeps
        /// its Abrechnungsdaten default.
        /// </summary>
        private Abrechnungsdaten CreateEinDummy([NotNull] Mieter mieter, int typ)
        {
            return new Abrechnungsdaten()
            {
            AbrStart = Periode.Von,
            AbrEnde = Periode.Bis,
            Abrechnungsperiode = (int) PeriodeType,
            VertragId = mieter.Id,
            WohnungId = mieter.WohnungId,
            Typ = typ
            };
        }

        [NotNull]
        private List<Abrechnungsdaten> CreateDummy20([NotNull] List<Abrechnungsdaten> abrechnungsdaten)
        {
            var result = new List<Abrechnungsdaten>();
            foreach (var mieter in Mieters)
            {
                // A tenant is skipped only when a Typ 20 row for its contract has key shares
                // summing to more than 0.001 in absolute value. For example, shares of 0.5 and
                // -0.5 add up to 0, so that tenant still gets a marker.
                if (abrechnungsdaten.FindAll(x => x != null && x.VertragId == mieter.Id && x.Typ == 20 && (Math.Abs(x.AntKostSchl1 + x.AntKostSchl2) > 0.001)).Count == 0)
                    result.Add(CreateEinDummy(mieter, 20));
            }

            return result;
        }

        [NotNull]
        private List<Abrechnungsdaten> CreateDummy80()
        {
            var result = new List<Abrechnungsdaten>();
            foreach (var mieter in Mieters)
            {
                // Typ 80 marks tenants whose flat has at least one owner. The row uses the
                // tenant's contract id, not the owner's.
                if (Eigentümers.Find(x => x != null && x.WohnungId == mieter.WohnungId) != null)
                    result.Add(CreateEinDummy(mieter, 80));
            }

            return result;
        }

        /// <summary>
        /// Builds an extra Typ 60 row for a reserve account. It carries the amount in GesKostSchl1
        /// and the account name in Alternativbezeichnung.
        /// </summary>
        private Abrechnungsdaten CreateFestgeldkonto([NotNull] IVertrag vertrag, double gesamtBetrag, string kontoBezeichnung)
        {
            return new Abrechnungsdaten()
            {
                AbrStart = Periode.Von,
                AbrEnde = Periode.Bis,
                Abrechnungsperiode = (int)PeriodeType,
                VertragId = vertrag.Id,
                WohnungId = vertrag.WohnungId,
                Alternativbezeichnung = kontoBezeichnung,
                GesKostSchl1 = gesamtBetrag,
                Typ = 60
            };
        }

        [NotNull]
        private List<Abrechnungsdaten> CreateUmlagekontenUndRücklageEinträge()
        {
            var result = new List<Abrechnungsdaten>();
            // Accounts whose plan balance lies within 0.001 of zero get no rows, and neither do
            // heating-plant accounts.
            var umlagekonten = Umlagekonten.FindAll(x => x != null && Math.Abs(x.SaldoAktJahr) > 0.001 && !x.GehörtZuHeizanlage);
            foreach (var wohnung in Wohnungen)
            {
                // Rows are made per owner, not per tenant. A flat with two owners and three
                // accounts yields six rows, and a flat without owners yields none.
                foreach (var eigentümer in Eigentümers.FindAll(x => x != null && x.WohnungId == wohnung.Id))
                {
                    foreach (var umlagekonto in umlagekonten)
                    {
                        // Shares come from the prepared KostenVerteiler, using the owner's flat,
                        // the owner's period and the account id.
                        var costs = KostenVerteiler.GetAnteilKosten(eigentümer.WohnungId, eigentümer.Periode, umlagekonto.Id, 0);
                        var gesamtKosten = costs.SummeZuVerteilen;
                        var abr = new Abrechnungsdaten()
                        {
                            AbrStart = Periode.Von,
                            AbrEnde = Periode.Bis,
                            Abrechnungsperiode = (int)PeriodeType,
                            VertragId = eigentümer.Id,
                            WohnungId = eigentümer.WohnungId,
                            UmlagekontoId = umlagekonto.Id,
                            UmlageProzent = umlagekonto.Umlageprozent,
                            Ant1 = costs.K1.Anteile,
                            GesAnt1 = costs.K1.AnteileSummeSchlüssel,
                            Ant2 = costs.K2.Anteile,
                            GesAnt2 = costs.K2.AnteileSummeSchlüssel,
                            GesKostSchl1 = costs.K1.BetragZuVerteilen,
                            AntKostSchl1 = costs.K1.SummeVerteiltGerundet,
                            GesKostSchl2 = costs.K2.BetragZuVerteilen,
                            AntKostSchl2 = costs.K2.SummeVerteiltGerundet,
                            GesamtBetrag = GetGesamtBetrag(umlagekonto, gesamtKosten)
                        };
                        // Reserve accounts are tagged Typ 60. All other rows keep the Typ default.
                        if (umlagekonto.IstRücklage)
                        {
                            abr.Typ = 60;
                            result.Add(abr);

                            if (Optionen.PrintKontenEntwicklung)
                            {
                                // A null GesamtBetrag becomes 0 in the extra row.
                                result.Add(CreateFestgeldkonto(eigentümer, abr.GesamtBetrag ?? 0, umlagekonto.Bezeichnung));
                            }
                        }
                        else
                        {
                            result.Add(abr);
                        }
                    }
                }
            }
            return result;
        }

        private double? GetGesamtBetrag([NotNull] Umlagekonto umlagekonto, double gesamtKosten)
        {
            double? summeGesamtbetrag;
            // These two account numbers get a total derived from subaccounts. Every other account
            // just sums its bookings' Gesamtbetrag, counting null bookings and values as 0.
            if (umlagekonto.Nummer == "4598" || umlagekonto.Nummer == "4599")
            {
                summeGesamtbetrag = GesamtBetragWwOderHk(umlagekonto, gesamtKosten);
            }
            else
            {
                summeGesamtbetrag = umlagekonto.Buchungen.Sum(x => x?.Gesamtbetrag ?? 0);
            }

            // A sum of exactly 0 becomes null, so such a row shows no total. Any other value is
            // rounded with the Round extension.
            return summeGesamtbetrag.Equals(0d) ? (double?)null : summeGesamtbetrag.Value.Round();
        }

        private double GesamtBetragWwOderHk([NotNull] Umlagekonto umlagekonto, double gesamtKosten)
        {
            double gesamtBetrag = 0.0;

            double summeGesamtbetrag = umlagekonto.Buchungen.Sum(x => x?.Gesamtbetrag ?? 0);

            double zahlungen = umlagekonto.Buchungen
             .FindAll(x => x != null && x.IstZahlung && x.Buchungstyp == Buchungstyp.Ausgabe)
             .Sum(x => x.Betrag);

            // Uses every account flagged IstUnterkonto in the whole list, not only accounts tied
            // to this one.
            List<Umlagekonto> unterkonten = Umlagekonten.FindAll(x => x != null && x.IstUnterkonto);
            double summeSaldoAktJahr = 0.0;
            double summeGesamtBetrag = 0.0;
            foreach (var uk in unterkonten)
            {
                summeSaldoAktJahr += uk.SaldoAktJahr;
                summeGesamtBetrag += uk.Buchungen.Sum(x => x?.Gesamtbetrag ?? 0);
            }

            // The remaining costs are scaled by the subaccounts' totals. For example, gesamtKosten
            // 1000, payments 200, subaccount balances 400, subaccount totals 100 and an own total
            // of 50 give 800 / 400 * 100 + 50 = 250. If the subaccount balances sum to within
            // 0.001 of zero, the result is 0 and the own total is dropped.
            if (Math.Abs(summeSaldoAktJahr) > 0.001)
            {
                gesamtBetrag = ((gesamtKosten - zahlungen) / summeSaldoAktJahr * summeGesamtBetrag) + summeGesamtbetrag;
            }

            return gesamtBetrag.Round();
        }

        public bool VorbereiteZumKalkulierenOk()
        {
            // KomplettiereData runs first because it fills SaldoAktJahr and the account keys. It
            // can already throw when no plan figures exist.
            KomplettiereData();
            if (!DataOk())
            {
                return false;
            }

            Gesamt = GetGesamt();

            // The distributor is built after Gesamt is set and before the check for accounts
            // without keys. If that check returns false, the distributor stays assigned but is not
            // calculated.
            KostenVerteiler = GetKostenVerteiler();
            if (!WeiterAuchWennUmlagekontenOhneUmlageschluessel())
            {
                return false;
            }

            return true;
        }

        public void Calculate()
        {
            // Throws NullReferenceException if called before VorbereiteZumKalkulierenOk has
            // assigned KostenVerteiler.
            KostenVerteiler.Calculate();
        }

        protected override ZählerverbrauchHelper GetZählerverbrauchHelper()
        {
            return new ZählerverbrauchHelper(Zählern, Zählerstände, Gebäude.BenutzeGlobalWmz, true);
        }

        private KostenVerteiler GetKostenVerteiler()
        {
            return NetWrapper.GetKostenVerteiler(Periode, Umlagekonten, Wohnungen, ZählerverbrauchHelper, false);
        }

        protected override bool KomplettiereData()
        {
            // Base data is completed first so the lists used below are present. The method returns
            // true in every case, and failures surface as exceptions.
            base.KomplettiereData();
            MieterManager.KomplettiereAdressen(Mieters, MieterAdressen, Adressen);
            EigentümerManager.KomplettiereAdressen(Eigentümers, EigentümerAdressen, Adressen);
            WohnungenManager.KomplettiereVerbrauche(Wohnungen, WohnungVerbräuche);
            KomplettiereUmlagekonten();

            return true;
        }

        private void KomplettiereUmlagekonten()
        {
            UmlagekontenManager.KomplettiereBuchungen(Umlagekonten, Buchungen, MwstsAlle);
            UmlagekontenManager.KomplettiereMwst(Umlagekonten, MwstsAlle, DateTime.Today);
            // Bookings and VAT are attached before this step, which then replaces SaldoAktJahr
            // with WpAktJahr on every account.
            UmlagekontoHelper.BuchungenSummierenWirtschaftsplan(Umlagekonten);

            // The check is on the sum, so balances that cancel out, such as 100 and -100, also
            // abort.
            if (Math.Abs(Umlagekonten.Sum(x => x?.SaldoAktJahr ?? 0)) < 0.001)
            {
                throw new ApplicationException("Es wurden keine Planzahlen für den Wirtschaftsplan gefunden!\n\nDie Abrechnung wird abgebrochen!");
            }

            // Keys are attached only after the plan check passes, ready for GetKostenVerteiler.
            UmlagekontoHelper.KomplettiereUmlageschlüsseln(Umlagekonten, Umlageschlüsseln);
        }

        protected override bool DataOk()
        {
            var result = base.DataOk();
            // ExamineTypelessBookings and ExamineUmlageschluesselWohnungen report problems by
            // throwing. The value returned here is the base result alone.
            if (result)
            {
                ExamineLoadedLists();
                ExamineTypelessBookings();
                ExamineUmlageschluesselWohnungen();
                ExamineWwZählerOk();
                ExamineHeizkontenVorhanden();
            }

            return result;
        }

        private void ExamineTypelessBookings()
        {
            var errorMessage = TypelessMessage.GetMeldungKomplett(Gebäude.Bezeichnung, Wohnungen, Eigentümers, Mieters, Buchungen);

            // Any non-empty message aborts with that text.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                throw new ApplicationException(errorMessage);
            }
        }

        private void ExamineUmlageschluesselWohnungen()
        {
            var errorMessage = UmlageschlüsselMessageWohnung.GetMessage(Wohnungen, Umlageschlüsseln, Gebäude.Bezeichnung);

            if (!string.IsNullOrEmpty(errorMessage))
            {
                throw new ApplicationException(errorMessage);
            }
        }
    }


    public class UmlageschlüsselMessageWohnung
    {
        public static string GetMessage(List<Wohnung> wohnungen, List<Umlageschlüssel> umlageschluesselList, string gebäudeBezeichnung)
        {
            // Null arguments raise ArgumentNullException, and an empty flat list or key list
            // raises ApplicationException. Otherwise the message is empty, so the caller's check
            // does not throw.
            if (gebäudeBezeichnung == null) throw new ArgumentNullException(nameof(gebäudeBezeichnung));
            if (wohnungen == null) throw new ArgumentNullException(nameof(wohnungen));
            if (umlageschluesselList == null) throw new ArgumentNullException(nameof(umlageschluesselList));
            if (wohnungen.Count == 0) throw new ApplicationException("Es gibt keine Wohnung!");
            if (umlageschluesselList.Count == 0) throw new ApplicationException("Es gibt kein Umlageschlüssel!");

            return string.Empty;
        }
    }
}
