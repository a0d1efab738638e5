/*
 * Works out one building's reserve-fund (Rücklage) and giro-account figures for a period and turns
 * them into report rows, each a RücklageZeile wrapped in a Slave with a type and subtype code. The
 * constructor splits and filters the accounts and bookings it is given. DoWork must run first: it
 * writes opening balances onto the shared Gebäudekonto objects and fills the per-owner
 * contributions and the expenditure lists that almost every report method reads. BeständeIni then
 * needs those lists to build the RücklagenbeständeHelper used by GetEntwicklungErhaltungsrücklage
 * and BeständeSpeichern. GetEntwicklungErhaltungsrücklage stores the owner's prior-year balance,
 * which the two summary methods read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Abrechnung;
using Lib.Abrechnung.Net;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Extensions;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using Lib.Reports.Einzelabrechnung;
using Wohnung = Lib.Model.Wohnung;
using Umlagekonto = Lib.Model.Umlagekonto;
using Bankkonto = Lib.Model.Bankkonto;

namespace Lib.Tasks
{
    public class RücklagenHelper
    {
        #region Members

        /// <summary>
        /// Amounts are doubles, so most zero tests use this tolerance: an amount of 0.00005 counts
        /// as zero, while 0.0002 does not.
        /// </summary>
        private const double _Toleranze = 0.0001;

        private readonly int _gebäudeId;

        [NotNull]
        private readonly Periode _periode;

        /// <summary>
        /// Stays null until BeständeIni runs. BeständeSpeichern and
        /// GetEntwicklungErhaltungsrücklage use it without a check.
        /// </summary>
        private RücklagenbeständeHelper? _beständeHelper;

        /// <summary>
        /// Alle <see cref="EigentümerKosten"/>n dieses Objekts
        /// </summary>
        private List<EigentümerKosten> EigentümerKostens { get; set; }

        /// <summary>
        /// List of all Umlage-Gebäude Kombinationen
        /// </summary>
        private List<UmlageGebäudekontoKosten> Umlagen { get; set; }

        #endregion Members

        #region Propertys

        /// <summary>
        /// List of all Rücklage-Gebäudekonten
        /// </summary>
        [NotNull]
        private List<Gebäudekonto> Rücklagekonten { get; }

        /// <summary>
        /// Liste aller Gebäudekonten
        /// </summary>
        [NotNull]
        private List<Gebäudekonto> Gebäudekonten { get; }

        /// <summary>
        /// Liste aller Bankkonten
        /// </summary>
        [NotNull]
        private List<Bankkonto> Bankkonten { get; }

        /// <summary>
        /// Alle Umlagekonten, die RücklageKosten dieses Objekts zugeschlagen bekommen dürfen
        /// </summary>
        [NotNull]
        public List<Umlagekonto> Umlagekonten { get; }

        /// <summary>
        /// Alle Eigentümers, die an diesem Objekt RücklageKosten tragen
        /// </summary>
        [NotNull]
        public List<Eigentümer> Eigentümers { get; }

        /// <summary>
        /// Liste aller Buchungen im gewünschten Zeitraum
        /// </summary>
        [NotNull]
        private List<Buchung> BuchungenErfassungInPeriode { get; }

        /// <summary>
        /// Liste aller Buchungen für Salden
        /// </summary>
        [NotNull]
        private List<Buchung> BuchungenErfassung { get; }

        /// <summary>
        /// Liste aller Buchungen im gewünschten Zeitraum, die aber von einem bestimmten Typ sind (z.B. Barzahlungen)
        /// </summary>
        [NotNull]
        private List<Buchung> Buchungen { get; }

        /// <summary>
        /// Liste aller Wohnungen im Objekt
        /// </summary>
        [NotNull]
        private List<Wohnung> Wohnungen { get; }

        #endregion Propertys

        #region ctor

        /// <summary>
        /// Stores the lists as given, except that the accounts are split by type and the allocation
        /// accounts are filtered. The checks below stop the constructor early, so a helper never
        /// exists whose allocation accounts or owners lack booking lists.
        /// </summary>
        public RücklagenHelper(int gebäudeId, [NotNull] List<Wohnung> wohnungen,
            [NotNull] List<Gebäudekonto> gebäudekonten, [NotNull] List<Bankkonto> bankkonten,
            [NotNull] List<Umlagekonto> umlagekonten,
            [NotNull] List<Eigentümer> eigentümers, [NotNull] List<Buchung> buchungenAll,
            [NotNull] List<Buchung> buchungen, [NotNull] Periode periode)
        {
            _gebäudeId = gebäudeId;
            _periode = periode;
            Wohnungen = wohnungen;
            // A null entry gives a null Typ, so it falls out here and in the next filter. Accounts
            // of any other type are dropped. Sort uses Gebäudekonto's own ordering, and every
            // later loop runs in that order.
            Rücklagekonten = gebäudekonten.FindAll(x => x?.Typ == GebäudekontoTyp.Rücklage);
            Rücklagekonten.Sort();
            Gebäudekonten = gebäudekonten.FindAll(x => x?.Typ == GebäudekontoTyp.Gebäude);
            Gebäudekonten.Sort();
            Bankkonten = bankkonten;
            // Only reserve allocation accounts that do not belong to a heating plant are kept,
            // ordered by name. This also sets the order of the expenditure entries in
            // UmlagenBerechnen.
            Umlagekonten = umlagekonten.FindAll(x => x != null
                && x.IstRücklage
                && !x.GehörtZuHeizanlage).OrderBy(x => x.Bezeichnung).ToList();
            // UmlagenBerechnen calls FindAll on each kept account's Buchungen, so a missing list
            // is rejected here rather than failing later.
            if (Umlagekonten.Exists(x => x != null && x.Buchungen == null))
            {
                throw new ApplicationException("Buchungen bei Umlagekonten müssen ausgefüllt sein!");
            }
            Eigentümers = eigentümers;
            // ZuführungenBerechnen reads each owner's Buchungen for the planned amounts, so those
            // lists must exist as well.
            if (Eigentümers.Any(x => x != null && x.Buchungen == null))
            {
                throw new ApplicationException("Buchungen bei Eigentümers müssen ausgefüllt sein!");
            }
            BuchungenErfassung = buchungenAll;
            // Both bounds are inclusive, so a booking entered on the last day of the period
            // counts. SetAnfangssaldos uses the strict test Erfassungsdatum < Von, so no booking
            // counts toward both the opening balance and the period movement.
            BuchungenErfassungInPeriode =
                buchungenAll.FindAll(x => x != null 
                    && x.Erfassungsdatum >= periode.Von
                    && x.Erfassungsdatum <= periode.Bis);
            // Only CreateSaldoÜbertragungen reads this list. All other movement figures come from
            // the two Erfassung lists.
            Buchungen = buchungen;
        }

        #endregion ctor

        #region public Methods

        /// <summary>
        /// Initializes the beständeHelper before usage.
        /// </summary>
        /// <exception cref="NullReferenceException"></exception>
        public void BeständeIni(Database database, [NotNull] KostenVerteiler kostenVerteiler)
        {
            // Both lists are filled only by DoWork, so calling this first throws, which enforces
            // the DoWork then BeständeIni order.
            if (EigentümerKostens == null)
            {
                throw new NullReferenceException(nameof(EigentümerKostens));
            }
            if (Umlagen == null)
            {
                throw new NullReferenceException(nameof(Umlagen));
            }

            _beständeHelper = new RücklagenbeständeHelper(database, _gebäudeId, _periode, Wohnungen, Eigentümers,
                Rücklagekonten, EigentümerKostens, Umlagen, kostenVerteiler);
        }

        public void BeständeSpeichern()
        {
            // Throws a NullReferenceException if BeständeIni has not run.
            _beständeHelper.SaveData();
        }

        /// <summary>
        /// The opening balances come first, although the two list builders below do not read them.
        /// Later report methods combine Anfangssaldo with these lists. Each call recomputes
        /// everything from the bookings, so a second call gives the same result.
        /// </summary>
        public void DoWork()
        {
            SetAnfangssaldos(Rücklagekonten);
            SetAnfangssaldos(Gebäudekonten);
            EigentümerKostens = ZuführungenBerechnen();
            Umlagen = UmlagenBerechnen();
        }

        [NotNull]
        public List<Buchung> CreateSaldoÜbertragungen()
        {
            Logger.Log($"{nameof(RücklagenHelper)}.{nameof(CreateSaldoÜbertragungen)}()");
            Logger.IndentLevel++;

            List<Buchung> ret = new List<Buchung>();

            // Each reserve account's end balance is its opening balance from DoWork plus the net
            // payments on its bank account in the Buchungen list.
            foreach (Gebäudekonto konto in Rücklagekonten)
            {
                Logger.Log($"konto='{konto.Bezeichnung}'");
                Bankkonto? bankkonto = Bankkonten.Find(x => x?.Id == konto.BankkontoId);
                double anfangssaldo = konto.Anfangssaldo;
                double bewegung = GetSaldo(bankkonto.Id, Buchungen);
                double unkorrigiertSaldoEnde = anfangssaldo + bewegung;
                // For example, an opening balance of 1000 and movement of -250 give 750, which is
                // passed on to build transfer bookings. A residue of 0.00005 produces none.
                if (Math.Abs(unkorrigiertSaldoEnde) > _Toleranze)
                {
                    List <Buchung> saldoübertragungen =
                        JahresabschlussHelper.CreateRücklagenSaldoübertragung(_gebäudeId,
                            unkorrigiertSaldoEnde, _periode);
                    ret.AddRange(saldoübertragungen);
                }
            }

            Logger.IndentLevel--;
            Logger.Log($"{nameof(RücklagenHelper)}.{nameof(CreateSaldoÜbertragungen)}()-finisch");
            return ret;
        }

        [NotNull]
        public List<Slave> GetAnlagaBeiträgeUndRückstände(SonderumlagenHelper sonderumlagenHelper)
        {
            // For each reserve account this emits a heading (subtype 1), the planned total (2),
            // per-owner rows (3), then for each special-levy target its total (2) and its owner
            // rows (3), and finally a total (4). All rows use type 70.
            List<Slave> ret = new List<Slave>();
            foreach (Gebäudekonto konto in Rücklagekonten)
            {
                RücklageZeile rücklageZeile =
                    new RücklageZeile($"Zuführung {_periode.Von.Year} {konto.Bezeichnung}");
                ret.Add(ToDetails(rücklageZeile, 70, 1));
                // The planned contribution of all owners for this account, taken from the entries
                // that DoWork created.
                double sollZuführung = EigentümerKostens.FindAll(x => x.GebäudekontoId == konto.Id)
                    .Sum(x => x.Soll);
                RücklageZeile l = new RücklageZeile("Soll-Zuführung lt. Wirtschaftsplan", sollZuführung, "", 0);
                ret.Add(ToDetails(l, 70, 2));
                List<RücklageZeile> bewegungen = new List<RücklageZeile>();
                List<RücklageZeile> zeitBewegungen = GetBewegungen(konto.Id);
                bewegungen.AddRange(zeitBewegungen);
                ret.AddRange(ToDetails(zeitBewegungen, 70, 3));
                // The owner id passed here is 0, unlike the per-owner call in
                // GetEntwicklungErhaltungsrücklage.
                foreach (RücklagenSummen beitrag in sonderumlagenHelper.GetRücklagenZiele(konto.Id, 0, false))
                {
                    RücklageZeile rücklageItem = new RücklageZeile(beitrag.Bezeichnung, beitrag.GesamtSoll, "", 0);
                    ret.Add(ToDetails(rücklageItem, 70, 2));
                    List<RücklageZeile> sonderBewegungen = GetBewegungenSonder(konto.Id, beitrag.BuchungszielId,
                        sonderumlagenHelper);
                    bewegungen.AddRange(sonderBewegungen);
                    ret.AddRange(ToDetails(sonderBewegungen, 70, 3));
                }
                // The total covers only the owner rows, regular and special alike. The
                // planned-total rows added with subtype 2 are not part of it.
                RücklageZeile summe = GetSumme(bewegungen);
                ret.Add(ToDetails(summe, 70, 4));
            }
            return ret;
        }

        /// <summary>
        /// Adds the first three sums of every non-null row and leaves Summe4 at its starting value.
        /// For example, rows (100, 80, 20) and (50, 50, 0) give a Gesamt row of (150, 130, 20).
        /// </summary>
        public RücklageZeile GetSumme([NotNull] List<RücklageZeile> bewegungen)
        {
            RücklageZeile ret = new RücklageZeile("Gesamt");
            foreach (RücklageZeile p in bewegungen.Where(x => x != null))
            {
                ret.Summe1 += p.Summe1;
                ret.Summe2 += p.Summe2;
                ret.Summe3 += p.Summe3;
            }
            return ret;
        }

        [NotNull]
        private List<RücklageZeile> GetBewegungen(int gebäudekontoId)
        {
            List<RücklageZeile> ret = new List<RücklageZeile>();
            foreach (Eigentümer eigentümer in Eigentümers)
            {
                // Find is expected to succeed: ZuführungenBerechnen creates one entry for every
                // non-null owner and every reserve account, so one exists after DoWork.
                EigentümerKosten umlageKosten = EigentümerKostens.Find(x =>
                    x != null && x.EigentümerId == eigentümer.Id && x.GebäudekontoId == gebäudekontoId);
                double soll = umlageKosten.Soll;
                double ist = umlageKosten.Ist;
                // The third value is the arrears. For example, a planned 600 and a paid 450 give
                // 150 outstanding, which GetSumme accumulates.
                RücklageZeile rücklageZeile = new RücklageZeile(eigentümer.BezeichnungOhneDatum, soll, ist, soll - ist, 0);
                // A row is kept only when its first or second sum is outside the tolerance, so an
                // owner with nothing due and nothing paid is left out.
                if (Math.Abs(rücklageZeile.Summe1) > _Toleranze || Math.Abs(rücklageZeile.Summe2) > _Toleranze)
                {
                    ret.Add(rücklageZeile);
                }
            }
            // The owners are sorted by name, so their order in the input list does not matter.
            ret = ret.OrderBy(x => x?.Bezeichnung).ToList();
            return ret;
        }

        /// <summary>
        /// For special levies the third value is AnteilSoll minus AnteilIst, as in GetBewegungen,
        /// so the total in GetAnlagaBeiträgeUndRückstände sums arrears in its third column for
        /// these rows.
        /// </summary>
        private List<RücklageZeile> GetBewegungenSonder(int gebäudekontoId, int buchungszielId,
            SonderumlagenHelper sonderumlagenHelper)
        {
            List<RücklageZeile> ret = new List<RücklageZeile>();
            foreach (Eigentümer eigentümer in Eigentümers)
            {
                RücklagenSummen rücklagenSummen =
                    sonderumlagenHelper.GetRücklagenZiel(gebäudekontoId, eigentümer.Id, buchungszielId);
                // An owner who has neither a due share nor a paid share of this levy target is
                // skipped.
                if (Math.Abs(rücklagenSummen.AnteilIst) > _Toleranze || Math.Abs(rücklagenSummen.AnteilSoll) > _Toleranze)
                {
                    RücklageZeile rücklageZeile = new RücklageZeile(eigentümer.BezeichnungOhneDatum, rücklagenSummen.AnteilSoll,
                        rücklagenSummen.AnteilIst, rücklagenSummen.AnteilSoll - rücklagenSummen.AnteilIst, 0);
                    ret.Add(rücklageZeile);
                }
            }
            ret = ret.OrderBy(x => x?.Bezeichnung).ToList();
            return ret;
        }

        /// <summary>
        /// Gets a List of <see cref="Slave"/> elements specifying the <see cref="RücklagenHelper"/> stuff of the given <paramref name="eigentümer"/>.
        /// </summary>
        [NotNull]
        public List<Slave> GetEntwicklungErhaltungsrücklage([NotNull] Eigentümer eigentümer, SonderumlagenHelper sonderumlagenHelper, bool mitTestMeldungen)
        {
            // The Slave rows for one owner use type 30. Each reserve account gets a heading,
            // detail lines, subtotals (3), the end balance (4) and optional check messages (5).
            List<Slave> ret = new List<Slave>();
            // This sums Ist minus Soll of the owner's opening share over all reserve accounts,
            // including accounts not printed below. For example, -100 on one account and +50 on
            // another give -50, a prior arrear.
            double vorjahresbestand = 0;
            foreach (Gebäudekonto konto in Rücklagekonten)
            {
                RücklageZeile rücklageZeile = new RücklageZeile(konto.Bezeichnung);
                // Needs _beständeHelper, so BeständeIni must have run.
                RücklagenSummen anfangsbestandSummen = _beständeHelper.GetAnfangsbestandSummen(eigentümer.WohnungId,
                    konto);
                vorjahresbestand += anfangsbestandSummen.AnteilIst - anfangsbestandSummen.AnteilSoll;
                RücklagenSummen zuführungSummen = _beständeHelper.GetZuführungLautWirtschaftsplan(eigentümer.Id,
                    konto.Id);
                // Passing true returns the entries treated as additions, which are folded into the
                // total addition. The call with false below returns the withdrawals.
                List<RücklagenSummen> rücklageEntnahmen = _beständeHelper.GetRücklagen(konto.Id, eigentümer.Id, true);
                RücklagenSummen sonderRücklage = sonderumlagenHelper.GetRücklage(konto.Id, eigentümer.Id);
                // The total addition is the opening amounts plus the planned contribution plus
                // each addition entry, column by column.
                RücklagenSummen gesamtZuführung =
                    GetGesamtZuführung(anfangsbestandSummen, zuführungSummen, rücklageEntnahmen);
                // gesamtZuführung soll die Sonderrücklagen auch beinhalten
                gesamtZuführung.AnteilIst += sonderRücklage.AnteilIst;
                gesamtZuführung.AnteilSoll += sonderRücklage.AnteilSoll;
                gesamtZuführung.GesamtIst += sonderRücklage.GesamtIst;
                gesamtZuführung.GesamtSoll += sonderRücklage.GesamtSoll;
                List<RücklagenSummen> umlageEntnahmen = _beständeHelper.GetRücklagen(konto.Id, eigentümer.Id, false);
                RücklagenSummen gesamtEntnahme = GetGesamtEntnahme(umlageEntnahmen);
                // Each column is the addition minus the withdrawal, rounded. For example, a total
                // addition with GesamtIst 1330 and a withdrawal with GesamtIst 200 give 1130.
                RücklagenSummen bestand = GetBestand(gesamtZuführung, gesamtEntnahme);
                // wenn nur ein bestand vorrätig ist, aber keine bewegungensoll, dann wollen wir
                // diese RücklageZeile nicht ausgeben.
                if (Math.Abs(gesamtZuführung.GesamtIst) > _Toleranze
                    || Math.Abs(gesamtZuführung.GesamtSoll) > _Toleranze
                    || Math.Abs(gesamtEntnahme.GesamtIst) > _Toleranze
                    || Math.Abs(gesamtEntnahme.GesamtSoll) > _Toleranze)
                {
                    ret.Add(ToDetails(rücklageZeile, 30, 1));
                    ret.Add(ToDetails(GetAnfangsbestandZeile(anfangsbestandSummen), 30, 2));
                    // Optional lines are left out when the figures are empty. The opening line and
                    // the end balance are always printed for an account that passes the test
                    // above.
                    if (!zuführungSummen.IstLeer)
                    {
                        ret.Add(ToDetails(ZeileErzeugen(zuführungSummen), 30, 2));
                    }
                    foreach (RücklagenSummen beitrag in sonderumlagenHelper.GetRücklagenZiele(konto.Id, eigentümer.Id, false))
                    {
                        ret.Add(ToDetails(ZeileErzeugen(beitrag), 30, 2));
                    }
                    if (rücklageEntnahmen.Count > 0)
                    {
                        ret.AddRange(ToDetails(ZeilenErzeugen(rücklageEntnahmen), 30, 2));
                    }
                    if (!gesamtZuführung.IstLeer)
                    {
                        ret.Add(ToDetails(ZeileErzeugen(gesamtZuführung), 30, 3));
                    }
                    if (umlageEntnahmen.Count > 0)
                    {
                        ret.AddRange(ToDetails(ZeilenErzeugen(umlageEntnahmen), 30, 2));
                    }
                    if (!gesamtEntnahme.IstLeer)
                    {
                        ret.Add(ToDetails(ZeileErzeugen(gesamtEntnahme), 30, 3));
                    }
                    ret.Add(ToDetails(ZeileErzeugen(bestand), 30, 4));
                    // This compares the computed GesamtIst balance with the actual bank balance at
                    // period end and adds rows only when they differ.
                    if (mitTestMeldungen)
                    {
                        foreach (RücklageZeile testMeldung in GetTestMeldungen(bestand.GesamtIst,
                            konto.BankkontoId))
                        {
                            ret.Add(ToDetails(testMeldung, 30, 5));
                        }
                    }
                }
            }
            // Written after all accounts are done. GetErgebniszusammenstellung and
            // GetBeitragsrückstände read this value, so this method should run for the owner
            // before them.
            eigentümer.VorjahreBestand = vorjahresbestand;
            return ret;
        }

        /// <summary>
        /// Gets a List of <see cref="Slave"/> elements specifying the summy totals of <see cref="Eigentümer"/>'s &quot;Erhaltungsrücklage&quot;.
        /// </summary>
        [NotNull]
        public List<Slave> GetErgebniszusammenstellung([NotNull] Eigentümer eigentümer, SonderumlagenHelper sonderumlagenHelper)
        {
            const int typ = 32;
            List<Slave> ret = new List<Slave>();
            // The Betrag returned by the special-levy helper is added to the owner's informational
            // Hausgeld figure. A result of zero or more is shown as a credit, a negative one as an
            // arrear, always as an absolute amount.
            SonderumlagenHelper.BenannteSumme hausgeldPlusSonderumlage = sonderumlagenHelper.GetHausgeld(eigentümer.Id, true);
            // Hausgeld-Zahlung muss hier auch berücksichtigt werden
            double hausgeldOderVorschuss = eigentümer.HausgeldNachrichtlich + hausgeldPlusSonderumlage.Betrag;
            RücklageZeile hausgeldOderVorschussZeile =
                new RücklageZeile((hausgeldOderVorschuss >= 0
                        ? "Ihr Guthaben"
                        : "Ihre Nachzahlung") +
                    " Hausgeld (nachrichtlich)", Math.Abs(hausgeldOderVorschuss));

            RücklageZeile ergebnis = GetZuführung(eigentümer.Id);
            // Summe2 minus Summe4 is this owner's paid minus planned contribution over all reserve
            // accounts, plus the prior-year balance. For example, 1100 paid, 1200 due and -50
            // prior give -150, shown as a Rückstand of 150.
            double ergebnisErhaltungsrücklage = ergebnis.Summe2 - ergebnis.Summe4 + eigentümer.VorjahreBestand;
            RücklageZeile zuführung = new RücklageZeile((ergebnisErhaltungsrücklage >= 0
                    ? "Ihre Überzahlung"
                    : "Ihr Rückstand") +
                " Erhaltungsrücklage (nachrichtlich)", Math.Abs(ergebnisErhaltungsrücklage));

            // Hausgeld and reserve results are simply added. Unlike the two parts, which use >= 0,
            // exactly zero here takes the Nachzahlungsbetrag label with amount 0.
            double gesamtergebnis = hausgeldOderVorschuss + ergebnisErhaltungsrücklage;
            RücklageZeile endsummeZeile = new RücklageZeile(
                gesamtergebnis > 0 ? "Ihr  Gesamtguthaben" : "Ihr Gesamtnachzahlungsbetrag", Math.Abs(gesamtergebnis));
            ret.Add(ToDetails(hausgeldOderVorschussZeile, typ, 0));
            ret.Add(ToDetails(zuführung, typ, 0));
            ret.Add(ToDetails(endsummeZeile, typ, 0));
            return ret;
        }

        [NotNull]
        public List<Slave> GetBeitragsrückstände([NotNull] Eigentümer eigentümer)
        {
            List<Slave> ret = new List<Slave>();
            double vorjahresbestand = eigentümer.VorjahreBestand;
            RücklageZeile ergebnis = GetZuführung(eigentümer.Id);
            // Summe1 minus Summe3 is paid minus planned for all owners together, the figure for
            // the whole community.
            double ergebnisWeg = ergebnis.Summe1 - ergebnis.Summe3;
            string bezeichnung = ergebnisWeg >= 0 ? "Überzahlung" : "Rückstand";
            string strPeriode = $"{_periode.Von:d}-{_periode.Bis:d}";
            RücklageZeile zuführung = new RücklageZeile(bezeichnung + " WEG insgesamt (" + strPeriode + ")",
                Math.Abs(ergebnisWeg));
            // The variable is reused for the owner's own paid minus planned, and it feeds the
            // final result below.
            ergebnisWeg = ergebnis.Summe2 - ergebnis.Summe4;
            // The label compares absolute amounts. For example, 1100 paid and 1200 due give 1200 −
            // 1100 = 100, which is not below zero, so the label is Rückstand.
            bezeichnung = Math.Abs(ergebnis.Summe4) - Math.Abs(ergebnis.Summe2) < 0
                ? "Ihre Überzahlung"
                : "Ihr Rückstand";
            RücklageZeile zuführung2 = new RücklageZeile("davon " + bezeichnung + " (" + strPeriode + ")", 
                Math.Abs(ergebnisWeg));
            // VorjahreBestand is whatever the owner object holds. It is correct only after
            // GetEntwicklungErhaltungsrücklage has run for this owner.
            bezeichnung = vorjahresbestand >= 0 ? "Ihre Überzahlung" : "Ihre Rückstände";
            RücklageZeile zuführung3 = new RücklageZeile("Zzgl. " + bezeichnung + " aus Vorjahr(en)", 
                Math.Abs(vorjahresbestand));
            // For example, a prior -50 and an owner period result of -100 give -150, shown as "Ihr
            // Rückstand insgesamt" with 150.
            double endergebnis = vorjahresbestand + ergebnisWeg;
            bezeichnung = endergebnis >= 0 ? "Ihre Überzahlung" : "Ihr Rückstand";
            RücklageZeile endsummeZeile = new RücklageZeile(bezeichnung + " insgesamt", Math.Abs(endergebnis));
            ret.Add(ToDetails(zuführung, 31, 1));
            ret.Add(ToDetails(zuführung2, 31, 1));
            ret.Add(ToDetails(zuführung3, 31, 1));
            ret.Add(ToDetails(endsummeZeile, 31, 2));
            return ret;
        }

        public double GetGesamtSaldo()
        {
            // Adds the reserve opening balances, all owners' paid regular contributions and the
            // Summe of each expenditure entry. It relies on DoWork having filled both lists.
            // Special-levy amounts (IstSonder) are not included.
            double rückläufe = Rücklagekonten.Sum(x => x?.Anfangssaldo ?? 0);
            double eigentümerPlus = EigentümerKostens.Sum(x => x?.Ist ?? 0);
            double uPlus = Umlagen.Sum(x => x?.Summe ?? 0);
            double ret = rückläufe + eigentümerPlus + uPlus;
            return ret;
        }

        [NotNull]
        public List<Slave> GetKontenentwicklung(bool nullsAusblenden, SonderumlagenHelper sonderumlagenHelper)
        {
            List<Slave> ret = new List<Slave>();
            // The giro accounts come first and the reserve accounts after them. Both blocks use
            // type 50 with subtypes 1 to 4.
            ret.AddRange(GetKontenentwicklungNormal(nullsAusblenden));
            ret.AddRange(GetKontenentwicklungRücklagen(nullsAusblenden, sonderumlagenHelper));
            return ret;
        }

        [NotNull]
        private List<Slave> GetKontenentwicklungNormal(bool nullsAusblenden)
        {
            List<Slave> ret = new List<Slave>();
            const int typ = 50;
            foreach (Gebäudekonto konto in Gebäudekonten)
            {
                Bankkonto bankkonto = Bankkonten.Find(x => x?.Id == konto.BankkontoId);
                if (bankkonto == null)
                {
                    // A building account whose bank account is missing stops the whole report
                    // rather than being skipped.
                    throw new NullReferenceException($"Bankkkonto mit Id={konto.Bankkonto} wurde nicht gefunden!");
                }
                RücklageZeile block1 = new RücklageZeile(
                    "Girokonto bei der " + bankkonto.Institut
                    + ", IBAN " + bankkonto.Iban
                    + ", BIC " + bankkonto.Bic);
                RücklageZeile anfangsbestand = new RücklageZeile($"Anfangsbestand zum {_periode.Von:dd.MM.yyyy}",
                    konto.Anfangssaldo, "", 0);
                List<RücklageZeile> bewegungen = GetGebäudekontoBewegungen(bankkonto.Id);
                RücklageZeile endbestand = GetEndbestandZeile(anfangsbestand, bewegungen);
                // A block is hidden only when hiding is requested, every movement's Summe1 is
                // exactly zero and the opening balance is exactly zero. No tolerance is used here.
                if (!nullsAusblenden
                    || !AllesLeer(bewegungen)
                    || !konto.Anfangssaldo.Equals(0))
                {
                    ret.Add(ToDetails(block1, typ, 1));
                    ret.Add(ToDetails(anfangsbestand, typ, 2));
                    ret.AddRange(ToDetails(bewegungen, typ, 3));
                    ret.Add(ToDetails(endbestand, typ, 4));
                }
            }
            return ret;
        }

        /// <summary>
        /// Only Summe1 is checked, with exact equality. An empty list counts as empty.
        /// </summary>
        private bool AllesLeer([NotNull] List<RücklageZeile> list)
        {
            foreach (RücklageZeile item in list.Where(x => x != null))
            {
                if (!item.Summe1.Equals(0))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns exactly two rows, Zugänge and Abgänge, always present even at zero. A negative
        /// Ausgabe, for example a refund, counts as an addition. Abgänge is kept negative in
        /// Summe1, so the end balance simply sums Summe1. Only payments (IstZahlung) are counted.
        /// </summary>
        [NotNull]
        private List<RücklageZeile> GetGebäudekontoBewegungen(int bankkontoId)
        {
            List<RücklageZeile> ret = new List<RücklageZeile>();
            // This uses every payment entered in the period on the bank account, not the narrower
            // Buchungen list.
            List<Buchung> buchungen = BuchungenErfassungInPeriode.FindAll(
                x => x != null
                    && x.BankkontoId == bankkontoId
                    && x.IstZahlung);
            double zug = 0;
            double abg = 0;
            // For example, an Ausgabe of 200 lowers abg to -200, an Ausgabe of -30 raises zug by
            // 30 and an Einnahme of 500 raises zug by 500, giving Zugänge 530 and Abgänge -200.
            foreach (Buchung buchung in buchungen)
            {
                if (buchung.Buchungstyp == Buchungstyp.Ausgabe)
                {
                    if (buchung.Betrag >= 0)
                    {
                        abg -= buchung.Betrag;
                    }
                    else
                    {
                        zug -= buchung.Betrag;
                    }
                }
                else
                {
                    zug += buchung.Betrag;
                }
            }
            ret.Add(new RücklageZeile("Zugänge", zug, "+", zug));
            ret.Add(new RücklageZeile("Abgänge", abg, "-", -abg));
            return ret;
        }

        [NotNull]
        private List<Slave> GetKontenentwicklungRücklagen(bool nullsAusblenden, SonderumlagenHelper sonderumlagenHelper)
        {
            const int typ = 50;
            List<Slave> ret = new List<Slave>();
            foreach (Gebäudekonto konto in Rücklagekonten)
            {
                // The bank details come from the account matching the reserve account's
                // BankkontoId. The movements combine owner contributions, special levies and
                // allocation entries.
                Bankkonto bankkonto = Bankkonten.Find(x => x?.Id == konto.BankkontoId);
                RücklageZeile block1 = new RücklageZeile("Festgeldkonto Rücklage bei der " + bankkonto.Institut
                                                       + ", IBAN " + bankkonto.Iban + ", BIC " + bankkonto.Bic);
                RücklageZeile anfangsbestand = new RücklageZeile($"Anfangsbestand zum {_periode.Von:dd.MM.yyyy}",
                    konto.Anfangssaldo, "", 0);
                List<RücklageZeile> bewegungen = GetRücklageBewegungen(konto, sonderumlagenHelper);
                RücklageZeile endbestand = GetEndbestandZeile(anfangsbestand, bewegungen);
                if (!nullsAusblenden
                    || !AllesLeer(bewegungen)
                    || !konto.Anfangssaldo.Equals(0))
                {
                    ret.Add(ToDetails(block1, typ, 1));
                    ret.Add(ToDetails(anfangsbestand, typ, 2));
                    ret.AddRange(ToDetails(bewegungen, typ, 3));
                    ret.Add(ToDetails(endbestand, typ, 4));
                }
            }
            return ret;
        }

        [NotNull]
        private List<RücklageZeile> GetTestMeldungen(double bestand, int bankkontoId)
        {
            List<RücklageZeile> ret = new List<RücklageZeile>();

            // The bank balance at period end is taken from all bookings, including those before
            // the period, and rounded.
            double settlementMass = BuchungenManager.GetSaldoAm(BuchungenErfassung, bankkontoId,
                _periode.Bis).Round();
            // Values are compared after rounding, with half a cent of slack. For example, a
            // computed 750.00 against 745.50 in the bank adds the balance row and a Differenz row
            // of 4.50. A match adds nothing.
            if (Math.Abs(bestand.Round() - settlementMass.Round()) > 0.005)
            {
                ret.Add(new RücklageZeile($"Kontostand zum {_periode.Bis:dd.MM.yyyy}", settlementMass));
                double differenz = Math.Abs((bestand - settlementMass).Round());
                RücklageZeile differenzZeile = new RücklageZeile("./. Differenz", differenz)
                {
                    Bezeichnung2 = "(Fehlerursache: Fehlerhafte Buchungen)",
                };
                ret.Add(differenzZeile);
            }
            return ret;
        }

        /// <summary>
        /// Gets the End value zeile by summing all <see cref="RücklageZeile.Summe1"/> values of the
        /// given <see cref="RücklageZeile"/> elements
        /// </summary>
        /// <param name="anfangsbestand"> The starting value</param>
        /// <param name="bewegungen">The movements to the starting value</param>
        /// <returns>A <see cref="RücklageZeile"/> with the <see cref="RücklageZeile.Bezeichnung"/> set
        /// to &quot;Endbestand zum {Perioden-Endtag}&quot; and <see cref="RücklageZeile.Summe1"/> set to
        /// Anfangsbestand.Summe1 + Sum(Bewegungen.Summe1)</returns>
        [NotNull]
        private RücklageZeile GetEndbestandZeile([NotNull] RücklageZeile anfangsbestand,
            [NotNull] List<RücklageZeile> bewegungen)
        {
            string bez = $"Endbestand zum {_periode.Bis:dd.MM.yyyy}";
            // Null rows count as zero. For example, an opening 1000 with rows 530 and -200 gives
            // 1330.
            double summe = (anfangsbestand.Summe1 + bewegungen.Sum(ruecklage => ruecklage?.Summe1 ?? 0)).Round();
            RücklageZeile ret = new RücklageZeile(bez, summe);
            return ret;
        }

        [NotNull]
        private RücklagenSummen GetBestand([NotNull] RücklagenSummen gesamtZuführung,
            [NotNull] RücklagenSummen gesamtEntnahme)
        {
            // The label is the period's end date. Each of the four columns is subtracted
            // separately and rounded.
            RücklagenSummen ret = new RücklagenSummen(
                $"Bestand zum {_periode.Bis:dd.MM.yyyy}",
                (gesamtZuführung.GesamtIst - gesamtEntnahme.GesamtIst).Round(),
                (gesamtZuführung.AnteilIst - gesamtEntnahme.AnteilIst).Round(),
                (gesamtZuführung.GesamtSoll - gesamtEntnahme.GesamtSoll).Round(),
                (gesamtZuführung.AnteilSoll - gesamtEntnahme.AnteilSoll).Round());
            return ret;
        }

        [NotNull]
        private List<RücklageZeile> GetRücklageBewegungen([NotNull] Gebäudekonto konto,
            SonderumlagenHelper sonderumlagenHelper)
        {
            List<RücklageZeile> ret = new List<RücklageZeile>();

            #region zuführungen

            // The owners' paid regular contributions to this account. The row is added only when
            // the sum is exactly non-zero.
            double zuführung = EigentümerKostens.FindAll(x => x?.GebäudekontoId == konto.Id).Sum(x => x.Ist);
            RücklageZeile zuführung1 = new RücklageZeile("Zuführung lt. Wirtschaftsplan", zuführung, "", 0);
            if (!zuführung.Equals(0))
            {
                ret.Add(zuführung1);
            }

            // Special-levy targets count with their GesamtIst (amount received), unlike
            // GetAnlagaBeiträgeUndRückstände, which shows GesamtSoll.
            foreach (RücklagenSummen beitrag in sonderumlagenHelper.GetRücklagenZiele(konto.Id, 0, false))
            {
                if (beitrag.IstLeer == false)
                {
                    RücklageZeile rücklageItem = new RücklageZeile(beitrag.Bezeichnung, beitrag.GesamtIst, "", 0);
                    ret.Add(rücklageItem);
                }
            }

            #endregion zuführungen

            // Additions arrive positive and withdrawals negative, so GetEndbestandZeile can just
            // add Summe1. Sorting by name afterwards mixes all of them alphabetically.
            List<RücklageZeile> zuführungen = GetZuführungen(konto.Id);
            List<RücklageZeile> entnahmen = GetEntnahmen(konto.Id);
            ret.AddRange(zuführungen);
            ret.AddRange(entnahmen);
            ret = ret.OrderBy(x => x?.Bezeichnung).ToList();
            return ret;
        }

        [NotNull]
        private List<Slave> ToDetails([NotNull] List<RücklageZeile> rücklagen, int typ, int untertyp)
        {
            // Every row becomes one Slave with the same type and subtype, in list order.
            return rücklagen.Select(ruecklage => ToDetails(ruecklage, typ, untertyp)).ToList();
        }

        [NotNull]
        private Slave ToDetails(RücklageZeile? ruecklage, int typ, int untertyp)
        {
            return new Slave
            {
                Typ = typ,
                Untertyp = untertyp,
                Rücklage = ruecklage,
            };
        }

        [NotNull]
        private RücklagenSummen GetGesamtEntnahme([NotNull] List<RücklagenSummen> umlageEntnahmen)
        {
            // Non-null entries are summed column by column. An empty list gives a Gesamtentnahme
            // of all zeros.
            double gesamtIst = 0;
            double anteilIst = 0;
            double gesamtSoll = 0;
            double anteilSoll = 0;
            foreach (RücklagenSummen p in umlageEntnahmen.Where(x => x != null))
            {
                gesamtIst += p.GesamtIst;
                anteilIst += p.AnteilIst;
                gesamtSoll += p.GesamtSoll;
                anteilSoll += p.AnteilSoll;
            }
            RücklagenSummen ret = new RücklagenSummen("Gesamtentnahme", gesamtIst, anteilIst, gesamtSoll, anteilSoll);
            return ret;
        }

        [NotNull]
        private RücklagenSummen GetGesamtZuführung([NotNull] RücklagenSummen anfangsbestand,
            [NotNull] RücklagenSummen zuführung,
            [NotNull] List<RücklagenSummen> umlagezuführungen)
        {
            // The opening amounts are the base, and the planned contribution and each non-null
            // addition entry are added column by column.
            double gesamtIst = anfangsbestand.GesamtIst + zuführung.GesamtIst;
            double anteilIst = anfangsbestand.AnteilIst + zuführung.AnteilIst;
            double gesamtSoll = anfangsbestand.GesamtSoll + zuführung.GesamtSoll;
            double anteilSoll = anfangsbestand.AnteilSoll + zuführung.AnteilSoll;
            foreach (RücklagenSummen p in umlagezuführungen.Where(x => x != null))
            {
                gesamtIst += p.GesamtIst;
                anteilIst += p.AnteilIst;
                gesamtSoll += p.GesamtSoll;
                anteilSoll += p.AnteilSoll;
            }
            RücklagenSummen ret = new RücklagenSummen("Gesamtzuführung", gesamtIst, anteilIst, gesamtSoll, anteilSoll);
            return ret;
        }

        [NotNull]
        private RücklageZeile GetZuführung(int eigentümerId)
        {
            // All owners' Ist and Soll together, next to this owner's own. Callers subtract Summe3
            // from Summe1 for the whole community and Summe4 from Summe2 for the owner. IstSonder
            // and SollSonder are not included.
            double gesamtIst = EigentümerKostens.Sum(x => x?.Ist ?? 0);
            double gesamtSoll = EigentümerKostens.Sum(x => x?.Soll ?? 0);

            List<EigentümerKosten> myKostens = EigentümerKostens.FindAll(x => x != null && x.EigentümerId == eigentümerId);
            double istMass = myKostens.Sum(x => x.Ist);
            double sollMass = myKostens.Sum(x => x.Soll);
            RücklageZeile ret = new RücklageZeile(string.Empty, gesamtIst, istMass, gesamtSoll, sollMass);
            return ret;
        }

        [NotNull]
        private RücklageZeile ZeileErzeugen([NotNull] RücklagenSummen sum)
        {
            // The four sums are passed in the order GesamtIst, AnteilIst, GesamtSoll, AnteilSoll,
            // the same order GetAnfangsbestandZeile uses.
            RücklageZeile ret = new RücklageZeile(sum.Bezeichnung, sum.GesamtIst, sum.AnteilIst, sum.GesamtSoll,
                sum.AnteilSoll);
            return ret;
        }

        [NotNull]
        private List<RücklageZeile> ZeilenErzeugen([NotNull] List<RücklagenSummen> list)
        {
            List<RücklageZeile> ret = new List<RücklageZeile>();
            // Null entries are skipped, so the result can be shorter than the input.
            foreach (RücklagenSummen p in list.Where(x => x != null))
            {
                ret.Add(ZeileErzeugen(p));
            }
            return ret;
        }

        [NotNull]
        private RücklageZeile GetAnfangsbestandZeile([NotNull] RücklagenSummen summen)
        {
            RücklageZeile ret = new RücklageZeile($"Anfangsbestand zum {_periode.Von:dd.MM.yyyy}",
                summen.GesamtIst, summen.AnteilIst, summen.GesamtSoll, summen.AnteilSoll);
            return ret;
        }

        [NotNull]
        private List<RücklageZeile> GetZuführungen(int gebäudekontoId)
        {
            // Entries flagged as additions become positive rows using AbsSumme.
            List<UmlageGebäudekontoKosten> postenList = Umlagen.FindAll(
                    x => x != null
                        && x.GebäudekontoId == gebäudekontoId)
                .FindAll(x => x != null && x.IstZuführung);
            List<RücklageZeile> ret = new List<RücklageZeile>();
            foreach (UmlageGebäudekontoKosten p in postenList)
            {
                RücklageZeile z = new RücklageZeile(p.Bezeichnung, p.AbsSumme, "", 0);
                ret.Add(z);
            }
            return ret;
        }

        [NotNull]
        private List<RücklageZeile> GetEntnahmen(int gebäudekontoId)
        {
            List<UmlageGebäudekontoKosten> postenList = Umlagen.FindAll(
                    x => x != null
                        && x.GebäudekontoId == gebäudekontoId)
                .FindAll(x => x != null && !x.IstZuführung);
            List<RücklageZeile> ret = new List<RücklageZeile>();
            foreach (UmlageGebäudekontoKosten p in postenList)
            {
                // The negated AbsSumme makes withdrawals reduce the end balance when Summe1 values
                // are summed.
                RücklageZeile z = new RücklageZeile(p.Bezeichnung, -p.AbsSumme, "", 0);
                ret.Add(z);
            }
            return ret;
        }

        #endregion private Methods

        #region Helpers

        private void SetAnfangssaldos([NotNull] List<Gebäudekonto> konten)
        {
            // Only bookings entered strictly before the period start count. The result overwrites
            // Anfangssaldo on the Gebäudekonto objects themselves, so the caller's account objects
            // change too.
            List<Buchung> saldoBuchungen = BuchungenErfassung.FindAll(x => x != null && x.Erfassungsdatum < _periode.Von);
            foreach (Gebäudekonto konto in konten.Where(x => x != null))
            {
                Bankkonto? bankkonto = Bankkonten.Find(x => x != null && x.Id == konto.BankkontoId);
                if (bankkonto == null)
                {
                    throw new ApplicationException($"Kann die Bankkonto mit Id=={konto.BankkontoId} " +
                                                      "nicht finden, die bei Gebäudekonto verwendet wird!");
                }

                // For example, an Einnahme of 1000 and an Ausgabe of 400 before the period give an
                // opening balance of 600.
                double salso = GetSaldo(bankkonto.Id, saldoBuchungen);
                konto.Anfangssaldo = salso;
            }
        }

        [NotNull]
        private List<UmlageGebäudekontoKosten> UmlagenBerechnen()
        {
            List<UmlageGebäudekontoKosten> umlagen = new List<UmlageGebäudekontoKosten>();
            // For each reserve account and each eligible allocation account, the allocation
            // account's own payments of type Ausgabe on the reserve's bank account are summed.
            // Entries are ordered by reserve account, then by allocation account name.
            foreach (Gebäudekonto rücklagekonto in Rücklagekonten)
            {
                Bankkonto? bankkonto = Bankkonten.Find(x => 
                    x != null && x.Id == rücklagekonto.BankkontoId);

                if (bankkonto == null)
                {
                    throw new NullReferenceException($"Bankkonto mit id={rücklagekonto.BankkontoId}" +
                        " wurde nicht gefunden!");
                }

                foreach (Umlagekonto umlagekonto in Umlagekonten)
                {
                    double buchungen = umlagekonto.Buchungen.FindAll(
                            x => x != null
                                 && x.BankkontoId == bankkonto.Id
                                 && x.Buchungstyp == Buchungstyp.Ausgabe
                                 && x.IstZahlung)
                        .Sum(x => x.Betrag);
                    // Pairs with no spending are skipped. The sign is flipped, so 300 spent is
                    // stored as -300.
                    if (Math.Abs(buchungen) > _Toleranze)
                    {
                        UmlageGebäudekontoKosten ugk = new UmlageGebäudekontoKosten(umlagekonto, rücklagekonto.Id, -buchungen);
                        umlagen.Add(ugk);
                    }
                }
            }
            return umlagen;
        }

        [NotNull]
        private List<EigentümerKosten> ZuführungenBerechnen()
        {
            List<EigentümerKosten> ret = new List<EigentümerKosten>();
            // One entry is created for every reserve account and non-null owner, even when
            // everything is zero. GetBewegungen depends on this because it dereferences its Find
            // result.
            foreach (Gebäudekonto konto in Rücklagekonten)
            {
                foreach (Eigentümer eigentümer in Eigentümers.Where(x => x != null))
                {
                    // The paid amounts come from the period bookings, whose entries the
                    // constructor has already filtered for null. Regular payments need type
                    // Einnahme, and special ones need type Sonderbuchung, both with the Rücklage
                    // income kind.
                    double ist = BuchungenErfassungInPeriode.FindAll(
                            x => x.EigentümerId == eigentümer.Id
                                 && x.GebäudekontoId == konto.Id
                                 && x.IstZahlung
                                 && x.Buchungstyp == Buchungstyp.Einnahme
                                 && x.Einnahmeart == EinnahmeArt.Rücklage)
                        .Sum(x => x.Betrag);
                    double einmalForderung = BuchungenErfassungInPeriode.FindAll(
                            x => x.EigentümerId == eigentümer.Id
                                && x.GebäudekontoId == konto.Id
                                && x.IstZahlung
                                && x.Buchungstyp == Buchungstyp.Sonderbuchung
                                && x.EinnahmeartSonderumlage == EinnahmeArt.Rücklage)
                        .Sum(x => x.Betrag);
                    // Planned amounts come from the owner's own booking list, filtered only for
                    // claim entries (IstForderung) on this account, not by period date.
                    double soll = eigentümer.Buchungen.FindAll(
                            x => x.GebäudekontoId == konto.Id
                                 // forderung
                                 && x.IstForderung
                                 // regulär Einnahme
                                 && x.Buchungstyp == Buchungstyp.Einnahme
                                 && x.Einnahmeart == EinnahmeArt.Rücklage)
                        .Sum(x => x.Betrag);
                    double sollEinmal = eigentümer.Buchungen.FindAll(
                            x => x.GebäudekontoId == konto.Id
                                 // forderung
                                 && x.IstForderung
                                 // einmalige Einnahme
                                 && x.Buchungstyp == Buchungstyp.Sonderbuchung
                                 && x.EinnahmeartSonderumlage == EinnahmeArt.Rücklage)
                        .Sum(x => x.Betrag);

                    // All four amounts are rounded before they are stored, so later sums add
                    // rounded values.
                    EigentümerKosten eigentumerKosten = new EigentümerKosten(eigentümer.Id, eigentümer.WohnungId, 
                        konto.Id)
                    {
                        Ist = ist.Round(),
                        Soll = soll.Round(),
                        IstSonder = einmalForderung.Round(),
                        SollSonder = sollEinmal.Round(),
                    };
                    ret.Add(eigentumerKosten);
                }
            }
            return ret;
        }

        private static double GetSaldo(int bankkontoId, [NotNull] List<Buchung> buchungen)
        {
            // Only payments on the given bank account count. Ausgabe is subtracted and every other
            // type is added. For example, Einnahme 500, Ausgabe 120 and Sonderbuchung 30 give 410.
            // With no matches the result is 0.
            return buchungen.FindAll(x => x != null && x.BankkontoId == bankkontoId && x.IstZahlung)
                .Sum(buchung => buchung.Buchungstyp == Buchungstyp.Ausgabe
                    ? -buchung.Betrag
                    : buchung.Betrag);
        }

        #endregion Helpers
    }
}
