/*
 * Base for the building accounting runs (Abrechnung): the constructor loads the building, works
 * out which period and cost type apply, and fills every working list from the database filtered to
 * that period. The order of loading matters because later steps read earlier results: the period
 * type decides which Umlagekonten are kept, and Wohnungen must exist before tenants and owners get
 * their active periods. Derived classes implement DoWork and can call the Examine and Prüfe
 * checks, which throw ApplicationException with a user-facing message to abort the run. Questions
 * and notices go out through the FrageMessage and InfoMessage events, so the caller decides on the
 * answers.
 */
using Lib.Annotations;
using Lib.Constants;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lib.Abrechnung
{
    public abstract class BaseAbrechnung
    {
        #region Delegates
        /// <summary>
        /// Raised by OnInfoMessage; nothing is sent when no handler is subscribed.
        /// </summary>
        public event EventHandler<InfomessageEventArgs> InfoMessage;
        /// <summary>
        /// Raised by OnFrage; the handler answers by setting IntResult on the event arguments.
        /// </summary>
        public event EventHandler<FrageEventArgs> FrageMessage;
        #endregion
        #region Properties
        /// <summary>
        /// Set once in the constructor; its GebäudeId and period settings drive all loading there.
        /// </summary>
        protected Abrechnungsoptionen Optionen;
        public Database Database { get; }
        public Periode Periode { get; protected set; }
        public AbrechnungsperiodeType PeriodeType { get; protected set; }
        public List<Umlagekonto> Umlagekonten { get; set; }
        public List<Buchung> Buchungen { get; set; }
        public List<Wohnung> Wohnungen { get; set; }
        public List<Mieter> Mieters { get; set; }
        public List<Eigentümer> Eigentümers { get; set; }
        public List<Mwst> MwstsPeriode { get; set; }
        /// <summary>
        /// Subset of MwstsPeriode holding only the full-rate (MwstTypen.Voll) entries, already
        /// clamped to the period.
        /// </summary>
        public List<Mwst> MwstsMaxPeriode { get; set; }
        public List<Mwst> MwstsAlle { get; set; }
        public List<Objekttyp> Objekttypen { get; set; }
        public Gebäude Gebäude { get; }
        public ReportType ReportType { get; }
        #endregion

        #region Constructors

        protected BaseAbrechnung(Lib.DB.Database database, Abrechnungsoptionen optionen, ReportType reportType)
        {
            this.ReportType = reportType;
            this.Database = database;
            this.Optionen = optionen;

            // A building id that finds no building stops construction at once with
            // NullReferenceException("Gebäude").
            this.Gebäude = new GebäudenManager(this.Database).Select(this.Optionen.GebäudeId, false) ?? throw new NullReferenceException("Gebäude");
            // PeriodeType must be set before GetUmlagekonten runs, since that method filters by
            // it.
            this.PeriodeType = this.GetAbrechnungsperiodeType(this.Gebäude.DiffAbrZeiträume, optionen.IstNebenkostenPeriode, reportType);
            // Periode must be set before Buchungen, Wohnungen and MwstsPeriode are built, as each
            // of them filters by it.
            this.Periode = GetPeriode(optionen, this.Gebäude, reportType);

            this.MwstsAlle = new MwstManager(this.Database).Select();
            this.Umlagekonten = this.GetUmlagekonten();
            this.Buchungen = this.GetBuchungen(reportType);
            // Wohnungen is loaded before Mieters and Eigentümers because both pass it to
            // SetAktivePeriode.
            this.Wohnungen = this.GetWohnungen();
            this.Mieters = this.GetMieters(Optionen.GebäudeId, reportType);
            this.Eigentümers = this.GetEigentümers(Optionen.GebäudeId, reportType);
            this.Objekttypen = new ObjekttypManager(this.Database).Select();

            MwstsPeriode = GetMwstPerioden(MwstsAlle, Periode);
            MwstsMaxPeriode = MwstsPeriode.FindAll(x => x.MwstTypId == (int)MwstTypen.Voll);
        }
        #endregion

        #region Methods

        public abstract bool DoWork();

        private List<Wohnung> GetWohnungen()
        {
            var alleWohnungen = new WohnungenManager(Database).SelectByGebäude(Gebäude.Id, true);
            var wohnungen = new List<Wohnung>();
            foreach (var w in alleWohnungen)
            {
                // Only apartments whose own period overlaps the accounting period are kept; the
                // overlap becomes their AktivePeriode, and a null result drops the apartment.
                var gemeinsamePeriode = this.Periode.GetGemeinsamesTeil(w.Periode);
                if (gemeinsamePeriode != null)
                {
                    w.AktivePeriode = gemeinsamePeriode;
                    wohnungen.Add(w);
                }
            }
            return wohnungen;
        }

        private List<Buchung> GetBuchungen(ReportType reportType)
        {
            var buchungen = new List<Buchung>();
            if (reportType == ReportType.BetriebswirtschaftlicheAuswertung)
            {
                // For the business evaluation, bookings are chosen by entry date
                // (Erfassungsdatum), with both period bounds inclusive.
                buchungen = new BuchungenManager(this.Database).SelectByGebäude(Gebäude.Id, true).FindAll(x => x != null && x.Erfassungsdatum >= Periode.Von && x.Erfassungsdatum <= Periode.Bis);
            }
            else
            {
                buchungen = new BuchungenManager(this.Database).SelectByGebäude(Gebäude.Id, Periode, true);
            }

            // Both branches then pass through FiltereSaldoBuchungenRaus for the same period.
            buchungen = BuchungenManager.FiltereSaldoBuchungenRaus(buchungen, Periode);

            return buchungen;
        }

        private List<Mieter> GetMieters(int gebäudeId, ReportType reportType)
        {
            var mieter = new MieterManager(Database).SelectByGebäude(gebäudeId);
            // For the business evaluation all tenants of the building are kept and no
            // AktivePeriode is set; otherwise only those left with an active period remain.
            if (reportType != ReportType.BetriebswirtschaftlicheAuswertung)
            {
                WohnungenManager.SetAktivePeriode(Wohnungen, mieter);
                mieter = mieter.FindAll(x => x.AktivePeriode != null);
            }

            return mieter;
        }

        private List<Eigentümer> GetEigentümers(int gebäudeId, ReportType reportType)
        {
            var eigentümer = new EigentümerManager(Database).SelectByGebäude(gebäudeId);
            if (reportType != ReportType.BetriebswirtschaftlicheAuswertung)
            {
                // Same rule as for tenants: outside the business evaluation, owners without an
                // active period are dropped.
                WohnungenManager.SetAktivePeriode(Wohnungen, eigentümer);
                eigentümer = eigentümer.FindAll(x => x.AktivePeriode != null);
            }

            return eigentümer;
        }

        private static Periode GetPeriode(Abrechnungsoptionen optionen, Gebäude gebäude, ReportType reportType)
        {
            //Wenn der ReportType Wirtschaftsplan ist, generiere aus der letzten Abrperiode Neben immer den Folgezeitraum
            if (reportType == ReportType.Wirtschaftsplan)
            {
                // The Wirtschaftsplan ignores the options and uses the last Nebenkosten period
                // shifted forward one year, so a period covering year N gives the same days in
                // year N+1; AddYears turns a 29 February into 28 February.
                var nebenkostenPeriode = gebäude.AbrechnungsperiodeNebenkosten.Periode;
                return new Periode(nebenkostenPeriode.Von.AddYears(1), nebenkostenPeriode.Bis.AddYears(1));
            }

            if (optionen.Abrechnungsperiode == null)
            {
                throw new ApplicationException("In die Abrechnung wurde keine Abrechnungsperiode übergegeben!");
            }

            // A user-defined period, when present, wins over the stored Abrechnungsperiode, but
            // Abrechnungsperiode must still be non-null to get this far.
            return optionen.BenutzerdefiniertePeriode ?? optionen.Abrechnungsperiode.Periode;
        }

        [NotNull]
        public static List<Mwst> GetMwstPerioden(List<Mwst> mwstList, Periode periode)
        {
            var ergebnis = new List<Mwst>();
            // Keeps rates whose validity overlaps the period at all, bounds inclusive; null
            // entries are skipped.
            foreach (var m in mwstList.FindAll(x => x != null && x.Von <= periode.Bis && x.Bis >= periode.Von))
            {
                var kopie = m.ShallowCopy();//Du darfst nicht das Original ändern!
                // Clamps onto the period: a rate valid from day 1 to day 100 against a period from
                // day 30 to day 60 ends up as 30 to 60 on the copy, while the entry in mwstList is
                // left unchanged.
                if (kopie.Von < periode.Von)
                {
                    kopie.Von = periode.Von;
                }

                if (kopie.Bis > periode.Bis)
                {
                    kopie.Bis = periode.Bis;
                }

                ergebnis.Add(kopie);
            }

            return ergebnis;
        }

        private AbrechnungsperiodeType GetAbrechnungsperiodeType(bool diffAbrZeiträume, bool nebenkostenPeriode, ReportType reportType)
        {
            // The business evaluation always covers both cost types, whatever the building
            // settings.
            if (reportType == ReportType.BetriebswirtschaftlicheAuswertung)
            {
                return AbrechnungsperiodeType.NebenUndHeizkosten;
            }
            // Only buildings with separate accounting periods (DiffAbrZeiträume) split by type;
            // the option flag then chooses Nebenkosten when true and Heizkosten when false.
            if (!diffAbrZeiträume)
            {
                return AbrechnungsperiodeType.NebenUndHeizkosten;
            }
            else
            {
                if (!nebenkostenPeriode)
                {
                    return AbrechnungsperiodeType.Heizkosten;
                }

                return AbrechnungsperiodeType.Nebenkosten;
            }
        }

        protected void ExamineTypelessBookings(List<Buchung> buchungen)
        {
            // GetMeldungKomplett gathers its text from the building name, apartments, owners,
            // tenants and the given bookings; any non-empty text aborts the run.
            var errtxt = TypelessMessage.GetMeldungKomplett(Gebäude.Bezeichnung, Wohnungen, Eigentümers, Mieters, buchungen);
            if (!string.IsNullOrEmpty(errtxt))
            {
                throw new ApplicationException(errtxt);
            }
        }
        /// <summary>
        /// Assigns Objekttypen to the apartments; overrides can add more completion steps and
        /// report failure by returning false.
        /// </summary>
        protected virtual bool KomplettiereData()
        {
            WohnungenManager.KomplettiereObjekttypen(Wohnungen, Objekttypen);
            return true;
        }

        protected virtual bool DataOk()
        {
            PrüfeUmlagekonten();
            return true;
        }

        protected void PrüfeUmlagekonten()
        {
            if (Umlagekonten == null)
            {
                throw new NullReferenceException("Umlagekonten");
            }

            // Null entries are ignored; every account without an MwstTypId is listed, one per
            // line, in a single exception.
            var errkonten = Umlagekonten.FindAll(x => x != null && !x.MwstTypId.HasValue);
            if (errkonten.Count > 0)
            {
                var str = "";
                foreach (var konto in errkonten)
                {
                    str += konto.BezeichnungMitNummer + Environment.NewLine;
                }

                str = "Folgende Umlagekonten haben kein MwSt:" + Environment.NewLine + Environment.NewLine + str + Environment.NewLine + "Bitte beheben.";
                throw new ApplicationException(str);
            }
        }

        [NotNull]
        private List<Umlagekonto> GetUmlagekonten()
        {
            var list = new UmlagekontenManager(Database).SelectByGebäude(Gebäude.Id);
            // For NebenUndHeizkosten the list is returned unfiltered, null entries included; the
            // other two types keep only the matching IstNebenkosten value.
            if (PeriodeType == AbrechnungsperiodeType.Heizkosten)
            {
                list = list.FindAll(u => u != null && !u.IstNebenkosten);
            }
            else if (PeriodeType == AbrechnungsperiodeType.Nebenkosten)
            {
                list = list.FindAll(u => u != null && u.IstNebenkosten);
            }

            return list;
        }

        protected void ExamineLoadedLists()
        {
            var fehlendeListe = "";
            // Only the first missing list is reported: when Wohnungen is empty, Umlagekonten is
            // not checked.
            if (Wohnungen.Count == 0)
            {
                fehlendeListe = "Wohnungen";
            }
            else if (Umlagekonten.Count == 0)
            {
                fehlendeListe = "Umlagekonten";
            }
            if (!string.IsNullOrEmpty(fehlendeListe))
            {
                // The message names the building by number and description and ends the run with
                // ApplicationException.
                fehlendeListe = "Zum Gebäude " + Gebäude.Nummer + " - " + Gebäude.Bezeichnung +
                      " sind keine " + fehlendeListe + " definiert.\n\nDie Abrechnung wird abgebrochen!";
                throw new ApplicationException(fehlendeListe);
            }
        }


        protected virtual int OnFrage(string message, bool ausrufezeichen)
        {
            // Stays 0 when no handler is subscribed, which
            // WeiterAuchWennUmlagekontenOhneUmlageschluessel treats as continue.
            var result = 0;
            if (FrageMessage != null)
            {
                var args = new FrageEventArgs(message, null, ausrufezeichen);
                FrageMessage(this, args);
                // Read after all handlers have run, so the last value they set in IntResult is
                // returned.
                result = args.IntResult;
            }

            return result;
        }

        protected virtual void OnInfoMessage(string message)
        {
            if (InfoMessage != null)
            {
                var args = new InfomessageEventArgs(message, true);
                InfoMessage(this, args);
            }
        }

        protected bool WeiterAuchWennUmlagekontenOhneUmlageschluessel()
        {
            //Wenn Umlagekonto mit Buchungen vorhanden, kein Umlageschlüssel gesetzt, ist es nicht zum Heizen bestimmt
            var liste = Umlagekonten.FindAll(x =>
                                    x != null
                                    && x.Buchungen.Count > 0
                                    && !x.GehörtZuHeizanlage
                                    && (x.UmlageschlüsselId1 == UmlageschlüsselIds.Keiner || x.Umlageschlüssel1 == null)
                                    && (x.UmlageschlüsselId2 == UmlageschlüsselIds.Keiner || x.Umlageschlüssel2 == null));

            if (liste.Count > 0)
            {
                var meldung = GetMessageOhneUmlageschlüssel(liste);

                var rv = OnFrage(meldung, true);
                // Besides 6, a result of 0 also continues, so a run with no FrageMessage
                // subscriber goes on without asking.
                var weiter = rv == 6 || rv == 0;
                if (weiter)
                {
                    // Removing the accounts keeps them out of the rest of the run; when the user
                    // declines, the list stays as it was and false is returned.
                    foreach (var k in liste)
                    {
                        Umlagekonten.Remove(k);
                    }
                }

                return weiter;
            }

            return true;
        }

        private string GetMessageOhneUmlageschlüssel(List<Umlagekonto> konten)
        {
            // Count decides singular or plural wording: one account gives "das Konto ... ist",
            // several give "die Konten ... sind".
            var kontoText = (konten.Count > 1) ? "die Konten" : "das Konto";
            var verbText = (konten.Count > 1) ? "sind" : "ist";
            var folgeText = (konten.Count > 1) ? "werden diese Konten" : "wird dieses Konto";
            var sb = new StringBuilder();
            sb.Append("Bitte beachten Sie, dass " + kontoText + ": ");
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            foreach (var k in konten.Where(x => x != null))
            {
                sb.Append(k.BezeichnungMitNummer);
                sb.Append(Environment.NewLine);
            }

            // With several accounts the list ends with a blank line before the closing sentence; a
            // single account continues on the same line after a space.
            sb.Append(konten.Count > 1 ? Environment.NewLine : " ");
            sb.Append("im Abrechnungszeitraum mit Buchungen vorhanden " + verbText + ".");

            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append("Da kein Umlageschlüssel angegeben wurde, " + folgeText + " auf der Abrechnung nicht erscheinen.");
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append("Möchten Sie den Vorgang fortsetzen?");
            return sb.ToString();
        }

        protected bool AbrechnungMitHeizkosten()
        {
            // True for both types that include heating costs; false only for a pure Nebenkosten
            // period.
            return (PeriodeType == AbrechnungsperiodeType.Heizkosten ||
                    PeriodeType == AbrechnungsperiodeType.NebenUndHeizkosten);
        }

        protected void ExamineWwZählerOk()
        {
            if (AbrechnungMitHeizkosten())
            {
                // Runs only when heating costs are included; any non-empty message from
                // GetWwZählerMeldung aborts the run.
                var meldung = Abrechnungshelper.GetWwZählerMeldung(Umlagekonten, Gebäude.Nummer, Gebäude.Bezeichnung,
                                                               Gebäude.BenutzeGlobalWmz);
                if (!string.IsNullOrEmpty(meldung))
                {
                    throw new ApplicationException(meldung);
                }
            }
        }

        protected void ExamineHeizkontenVorhanden()
        {
            // Applies only when heating is part of this run and the building does its own heating
            // accounting; then both the warm-water and the heating standard account must be found
            // in Umlagekonten.
            if (AbrechnungMitHeizkosten() && Gebäude.HeizkostenabrechnungSelber)
            {
                var kontenCollection = new UmlagekontenCollection(Umlagekonten);
                var wwKonto = kontenCollection.GetWwKonto();
                var hkKonto = kontenCollection.GetHkKonto();
                if (wwKonto == null || hkKonto == null)
                {
                    throw new ApplicationException("Achtung: Im Gebäude " + Gebäude.BezeichnungMitNummer + " wurden keine Standardkonten für die Heizkosten und Warmwasserkosten gefunden. Die Heizkostenberechnung kann daher nicht durchgeführt werden! Bitte wenden Sie sich an den Support, da die Datenbbank repariert werden muss!\n\nDie Auswertung wird abgebrochen.");
                }
            }
        }
        #endregion
    }
}
