/*
 * Keeps an in-memory working set of postings, open items, bank accounts, tenants, owners and
 * dunning fees, applies postings to it and writes the changes back in one step. LoadData or the
 * property setters fill the lists first, and DatenOk can confirm that none is missing. Each
 * posting goes through DoBuchung, which adjusts or creates the matching open item in DoOp, moves
 * the bank balance for real payments and appends the posting to Buchungen. Imports are split
 * across open items first, and reversals need an open transaction. SaveChanges writes every entry
 * whose EditState is not Unchanged and can succeed only once per instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;

namespace Lib.Tasks
{
    public class Buchungshelper
    {
        /// <summary>
        /// Amounts below one cent in absolute value count as zero. This applies when skipping a
        /// posting, deleting an open item or ending a distribution loop.
        /// </summary>
        private const double _Toleranz = 0.01;

        [NotNull]
        private readonly Database _database;

        /// <summary>
        /// Filled on first use by the OpSortierung property and kept for the lifetime of this
        /// helper.
        /// </summary>
        private OpSortierung _opSortierung;

        /// <summary>
        /// Set after a successful SaveChanges. A second call then throws, so one helper instance
        /// stands for one batch of changes.
        /// </summary>
        private bool _dataSaved;

        public Buchungshelper([NotNull] Database database)
        {
            _database = database;
        }

        public Database Database => _database;

        public List<Buchung> Buchungen { get; set; }
        public List<OffenePosten> OffenePostens { get; set; }
        public List<Eigentümer> Eigentümers { get; set; }
        public List<Bankkonto> Bankkonten { get; set; }
        public List<Mieter> Mieters { get; set; }
        public Mahngebühren Mahngebühren { get; set; }

        /// <summary>
        /// Checks the lists in a fixed order and throws for the first one that is null. Otherwise
        /// it returns true; it never returns false, and empty lists pass.
        /// </summary>
        public bool DatenOk()
        {
            if (Buchungen == null)
            {
                throw new ApplicationException("Buchungen sind nicht geladen");
            }

            if (OffenePostens == null)
            {
                throw new ApplicationException("Offene Posten sind nicht geladen");
            }

            if (Bankkonten == null)
            {
                throw new ApplicationException("Bankkonten sind nicht geladen");
            }

            if (Mieters == null)
            {
                throw new ApplicationException("Mieters sind nicht geladen");
            }

            if (Eigentümers == null)
            {
                throw new ApplicationException("Eigentümers sind nicht geladen!");
            }

            if (Mahngebühren == null)
            {
                throw new ApplicationException("Mahngebühren sind nicht geladen!");
            }

            return true;
        }

        /// <summary>
        /// Builds a payment posting from the open item with GetBuchung and applies it through the
        /// Buchung overload. The item's balance and the bank balance change only in memory until
        /// SaveChanges.
        /// </summary>
        public void DoBuchung([NotNull] OffenePosten posten, DateTime erfassungsdatum, string buchungstext, string beleg,
            double betrag, int? bankkontoId)
        {
            Logger.Log("Buchungshelper.DoBuchung()");
            Logger.IndentLevel++;
            Buchung b = GetBuchung(posten, erfassungsdatum, buchungstext, beleg, betrag, bankkontoId);
            DoBuchung(b);
            Logger.IndentLevel--;
            Logger.Log("Buchungshelper.DoBuchung()-finisch");
        }
        
        /// <summary>
        /// Copies the item's keys, income type and month date into a new posting. IstForderung is
        /// false, so DoBuchung treats the posting as money received and moves the bank balance when
        /// bankkontoId is set. The posting type follows from the income type via GetBuchungstyp.
        /// </summary>
        [NotNull]
        public static Buchung GetBuchung([NotNull] OffenePosten posten, DateTime erfassungsdatum, string buchungstext, string beleg,
            double betrag, int? bankkontoId)
        {
            Buchung b = new Buchung
            {
                GebäudeId = posten.GebäudeId,
                MieterId = posten.MieterId,
                EigentümerId = posten.EigentümerId,
                GebäudekontoId = posten.GebäudekontoId,
                BuchungszielId = posten.BuchungszielId,
                Buchungstyp = GetBuchungstyp(posten.Einnahmeart),
                Einnahmeart = posten.Einnahmeart,
                EinnahmeartSonderumlage = posten.EinnahmeartSonderumlage,
                Buchungsdatum = posten.MonatDatum,
                BankkontoId = bankkontoId,
                IstForderung = false,
                Erfassungsdatum = erfassungsdatum,
                Buchungstext = buchungstext,
                Beleg = beleg,
                Betrag = betrag
            };
            Logger.Log($"Buchungshelper.GetBuchung:Beleg='{b.Beleg}',Buchungstext='{b.Buchungstext}', Betrag={b.Betrag}");
            return b;
        }

        /// <summary>
        /// Opens a transaction only if none is open, and in that case also saves and commits.
        /// Inside a caller's transaction the reversals stay in memory until the caller runs
        /// SaveChanges. On failure it rolls back only a transaction it opened itself, logs the
        /// error and rethrows.
        /// </summary>
        public void DoStornos([NotNull] List<Buchung> buchungen)
        {
            bool localTransaction = !_database.TransactionIsOpen();
            try
            {
                if (localTransaction)
                {
                    _database.BeginTransaction();
                }

                foreach (Buchung b in buchungen.Where(x => x != null))
                {
                    DoStorno(b.Id);
                }

                if (localTransaction)
                {
                    SaveChanges();
                    _database.Commit();
                }
            }
            catch (Exception ex)
            {
                if (localTransaction)
                {
                    _database.Rollback();
                }

                Logger.Log(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Looks the posting up in the loaded Buchungen, so a posting outside the loaded scope
        /// cannot be reversed. The original is flagged Storniert before its counter-posting is
        /// applied, which also blocks a second reversal of it.
        /// </summary>
        public void DoStorno(int buchungId)
        {
            if (Buchungen == null)
            {
                throw new NullReferenceException("Buchungen");
            }

            Buchung b = Buchungen.Find(x => x.Id == buchungId);
            if (b == null)
            {
                throw new ApplicationException("Kann die ausgewählte Buchung nicht laden!");
            }

            if (b.Storniert)
            {
                throw new ApplicationException(
                    "Buchung kann nicht storniert werden, da sie entweder bereits storniert wurde oder selbst eine Stornobuchung ist!");
            }

            // This check comes after the lookups, so a missing or already reversed posting is
            // reported before a missing transaction.
            if (!_database.TransactionIsOpen())
            {
                throw new ApplicationException("Storno darf nicht ohne Transaktion aufgerufen werden!");
            }

            b.Storniert = true;
            Buchung sb = b.GetStornoBuchung();
            DoBuchung(sb);
        }

        /// <summary>
        /// An import is not applied as one posting. VerteileImportBuchung first splits the amount
        /// over matching open items, and each part is applied separately.
        /// </summary>
        public void DoImportBuchung([NotNull] Buchung buchung)
        {
            List<Buchung> buchungs = VerteileImportBuchung(buchung);
            foreach (Buchung b in buchungs)
            {
                DoBuchung(b);
            }
        }

        /// <summary>
        /// verteilt die gegebene Buchung auf passende Offene Posten
        /// </summary>
        [NotNull]
        private List<Buchung> VerteileImportBuchung([NotNull] Buchung buchung)
        {
            // A negative import amount is applied unsplit, so DoOp matches it only by its own
            // month and type.
            if (buchung.Betrag < 0)
            {
                buchung.Info = "Da der Betrag negativ ist, wird kein OP benutzt.";
                return new List<Buchung> {buchung};
            }

            List<Buchung> res = new List<Buchung>();

            // Worked example: an import of 150 with open items of 100 and 80 yields parts of 100
            // and 50, after which zuBuchen is 0 and the loop stops. With only the 100 item, a
            // second copy carries the remaining 50.
            double zuBuchen = buchung.Betrag;
            List<OffenePosten> offenePostens = GetPostenFürBuchung(buchung);
            foreach (OffenePosten posten in offenePostens)
            {
                // kopie erstellen
                Buchung b = buchung.GetNewCopy();

                // daten aus posten holen
                b.Info = GetInfoAusPosten(posten);
                b.Einnahmeart = posten.Einnahmeart;
                b.Buchungstyp = GetBuchungstyp(posten.Einnahmeart);
                // Each part takes the item's full open amount unless less is left, so the last
                // part may pay an item only in part.
                b.Betrag = posten.Betrag > zuBuchen ? zuBuchen : posten.Betrag;
                b.Gesamtbetrag = b.Betrag;
                // The due date is kept unless it lies in another month than the item, as for
                // quarterly or yearly payers; then the item's month is taken so DoOp finds the item.
                b.Buchungsdatum = posten.FälligAm.ToString("MM.yyyy") == posten.Monat ? posten.FälligAm : posten.MonatDatum;
                b.GebäudekontoId = posten.GebäudekontoId;

                zuBuchen -= b.Betrag;
                // Rounding to cents after each step stops floating-point residue from leaving a
                // tiny remainder that would fail the tolerance test.
                zuBuchen = Math.Round(zuBuchen, 2);

                res.Add(b);
                if (Math.Abs(zuBuchen) < _Toleranz)
                {
                    break;
                }
            }

            // alles off posten benutzt, aber noch nicht aufgebraucht
            if (Math.Abs(zuBuchen) >= _Toleranz)
            {
                // The remainder keeps the import's own date and type, so DoOp handles it like an
                // unsplit posting.
                Buchung b = buchung.GetNewCopy();
                b.Betrag = zuBuchen;
                b.Info = string.Format("Kein OP gefunden, Restsumme {0:C} aus dem Kontoauszug.", zuBuchen);
                b.Gesamtbetrag = b.Betrag;
                res.Add(b);
            }

            return res;
        }

        [NotNull]
        private List<OffenePosten> GetPostenFürBuchung([NotNull] Buchung buchung)
        {
            if (OffenePostens == null)
            {
                throw new NullReferenceException("OffenePostens");
            }

            // Only items on the same account with a positive amount qualify, so credits and
            // settled items are skipped. The configured OpSortierung decides which item is paid
            // first.
            List<OffenePosten> ops =
                OffenePostens.FindAll(x => x != null && x.HatGleichesKonto(buchung) && x.Betrag > 0);
            return OpSortierung.GetSortiert(ops);
        }

        [NotNull]
        private OpSortierung OpSortierung
        {
            get
            {
                // Reads the option OpSortierung once; if no option is stored, the default string
                // is used.
                if (_opSortierung == null)
                {
                    OptionenManager m = new OptionenManager(_database);
                    Option o = m.SelectByKey("OpSortierung", false);
                    string opsortierung = o == null ? OpSortierung.GetDefaultString() : o.Value;
                    _opSortierung = OpSortierung.GetFromString(opsortierung);
                }

                return _opSortierung;
            }
        }

        private string GetInfoAusPosten([NotNull] OffenePosten posten)
        {
            return $"OP Monat='{posten.Monat}', Fällig am '{posten.FälligAm:d}', Betrag={posten.Betrag:C}, Einnahmeart='{posten.EinnahmeartString()}'";
        }

        /// <summary>
        /// Every Sonderumlage variant maps to Sonderbuchung. Every other income type, Sonstiges
        /// included, maps to Einnahme.
        /// </summary>
        public static Buchungstyp GetBuchungstyp(EinnahmeArt einnahmeArt)
        {
            switch (einnahmeArt)
            {
                case EinnahmeArt.Sonderumlage:
                case EinnahmeArt.SonderumlageWarmwasser:
                case EinnahmeArt.SonderumlageHeizung:
                case EinnahmeArt.SonderumlageSonstiges:
                case EinnahmeArt.SonderumlageErhaltungsrücklage:
                    return Buchungstyp.Sonderbuchung;
                default:
                    return Buchungstyp.Einnahme;
            }
        }

        /// <summary>
        /// The order matters: DoOp updates the open items first, then the bank balance moves, then
        /// the posting joins Buchungen. TypisiereSonstigeEinnahmen and GetNewBuchungen later look
        /// for it there.
        /// </summary>
        public void DoBuchung([NotNull] Buchung buchung)
        {
            Logger.Log("Buchungshelper.DoBuchung()");
            Logger.IndentLevel++;
            // A posting below one cent changes nothing: not the open items, not the balances and
            // not the list.
            if (Math.Abs(buchung.Betrag) < _Toleranz)
            {
                return;
            }

            DoOp(buchung);

            if (!buchung.IstForderung) // Bankkonto nur bei Geldfluss buchen
            {
                if (buchung.BankkontoId != null)
                {
                    // The bank account must be among the loaded Bankkonten; otherwise the posting
                    // fails here after DoOp has already changed the open items. For example, a
                    // balance of 1000 with an Ausgabe of 200 becomes 800, and any other type of
                    // 200 makes it 1200.
                    Bankkonto bk = Bankkonten.Find(x => x != null && x.Id == buchung.BankkontoId);
                    if (bk == null)
                    {
                        throw new ApplicationException($"Bankkonto mit Id={buchung.BankkontoId} wurde nicht geladen!");
                    }
                    // ausgabe mit ggf. negativem Wert entspr. Abgang auf dem Banktkonto
                    bk.Saldo = Math.Round(bk.Saldo +
                                          (buchung.Buchungstyp == Buchungstyp.Ausgabe ? -buchung.Betrag : buchung.Betrag), 2);
                }
            }

            if (!buchung.Storniert) // Stornobuchung nicht in die Liste aufnehmen
            {
                Buchungen.Add(buchung);
            }

            Logger.IndentLevel--;
            Logger.Log("Buchungshelper.DoBuchung()-finisch");
        }

        [NotNull]
        public List<Buchung> GetNewBuchungen()
        {
            // Selects every loaded posting that is new or changed, so it covers postings added by
            // DoBuchung and split copies from TypisiereSonstigeEinnahmen.
            return Buchungen.FindAll(x => x != null && x.EditState != EditState.Unchanged);
        }

        /// <summary>
        /// Writes postings, open items and bank accounts in that order, each batch only if it has
        /// entries whose EditState is not Unchanged. Open items marked Deleted by DeleteOpIfNull go
        /// to Update with the rest. It commits only a transaction it opened itself.
        /// </summary>
        public bool SaveChanges()
        {
            Logger.Log("Buchungshelper.SaveChanges()");
            Logger.IndentLevel++;
            if (_dataSaved)
            {
                throw new ApplicationException("Mit diesem Buchungshelper daten schon gespeichert sind!");
            }

            bool bTransaction = _database.TransactionIsOpen();

            try
            {
                if (!bTransaction)
                {
                    _database.BeginTransaction();
                }

                BuchungenManager bm = new BuchungenManager(_database);
                List<Buchung> buchungen = GetNewBuchungen();
                if (buchungen.Count > 0)
                {
                    bm.Update(buchungen);
                }

                OffenepostenManager om = new OffenepostenManager(_database);
                List<OffenePosten> ops = OffenePostens.FindAll(x => x != null && x.EditState != EditState.Unchanged);
                if (ops.Count > 0)
                {
                    om.Update(ops);
                }

                BankkontenManager bkm = new BankkontenManager(_database);
                List<Bankkonto> bkn = Bankkonten.FindAll(x => x != null && x.EditState != EditState.Unchanged);
                if (bkn.Count > 0)
                {
                    bkm.Update(bkn);
                }

                if (!bTransaction)
                {
                    _database.Commit();
                }

                // Set only after all writes succeed, so a failed save can be tried again on the
                // same instance.
                _dataSaved = true;
            }
            catch
            {
                if (!bTransaction)
                {
                    _database.Rollback();
                }

                throw;
            }

            Logger.IndentLevel--;
            Logger.Log("Buchungshelper.SaveChanges()-finisch");
            return true;
        }

        /// <summary>
        /// Only postings flagged OffenePostenRelevant touch the open items. OffenPostenBetrag is
        /// added to the matching item's amount, and if no item matches, one is created with that
        /// amount.
        /// </summary>
        private void DoOp([NotNull] Buchung buchung)
        {
            Logger.Log("Buchungshelper.DoOp()");
            Logger.IndentLevel++;
            if (buchung.OffenePostenRelevant)
            {
                OffenePosten op = GetOp(buchung);
                // A claim with no matching typed item may instead settle an untyped Sonstiges item
                // of opposite sign. The payments behind that item are then retyped to the claim's
                // income type.
                if (op == null && buchung.IstForderung)
                {
                    op = GetFittingTypelessOp(buchung);
                    if (op != null)
                    {
                        TypisiereSonstigeEinnahmen(buchung);
                    }
                }

                if (op == null)
                {
                    OffenePosten n = CreateOp(buchung);
                    n.Betrag = buchung.OffenPostenBetrag;
                    OffenePostens.Add(n);
                }
                else
                {
                    // Worked example: a Sonstiges item of -30 and an OffenPostenBetrag of 50 give
                    // d = 20. The sign flips, so the old item is zeroed and removed, and a new
                    // item of 20 built from the posting takes its place. When d is 0, no new item
                    // is made.
                    double d = Math.Round(op.Betrag + buchung.OffenPostenBetrag, 2);
                    if (op.Einnahmeart == EinnahmeArt.Sonstiges && d * op.Betrag <= 0)
                    {
                        // Fehler: Forderig war sonstiges mit unbekannter Einnahmeart!
                        op.Betrag = 0;
                        DeleteOpIfNull(op);
                        if (Math.Abs(d) >= 0.01)
                        {
                            OffenePosten n = CreateOp(buchung);
                            n.Betrag = d;
                            OffenePostens.Add(n);
                        }
                    }
                    else
                    {
                        // Any other item just takes the new sum and is removed once it reaches
                        // zero.
                        op.Betrag = d;
                        DeleteOpIfNull(op);
                    }
                }
            }

            Logger.IndentLevel--;
            Logger.Log("Buchungshelper.DoOp()-finisch");
        }

        /// <summary>
        /// An item still in state New is simply dropped from the list. A stored item is marked
        /// Deleted so that SaveChanges passes it on.
        /// </summary>
        private void DeleteOpIfNull([NotNull] OffenePosten offenePosten)
        {
            if (Math.Abs(offenePosten.Betrag) < _Toleranz)
            {
                if (offenePosten.EditState == EditState.New)
                {
                    OffenePostens.Remove(offenePosten);
                }
                else
                {
                    offenePosten.EditState = EditState.Deleted;
                }
            }
        }

        /// <summary>
        /// erstellt einen neuen OP mit allen für die Buchung nötigen Angaben außer dem offenen Betrag und füllt die Datumsstempel
        /// </summary>
        [NotNull]
        private OffenePosten CreateOp([NotNull] Buchung buchung)
        {
            // Monat comes from the posting date as MM.yyyy, the same form GetOffenePostenByBuchung
            // compares against.
            OffenePosten posten = new OffenePosten
            {
                GebäudeId = buchung.GebäudeId,
                MieterId = buchung.MieterId,
                EigentümerId = buchung.EigentümerId,
                GebäudekontoId = buchung.GebäudekontoId,
                BuchungszielId = buchung.BuchungszielId,
                Einnahmeart = buchung.Einnahmeart,
                EinnahmeartSonderumlage = buchung.EinnahmeartSonderumlage,
                Monat = buchung.Buchungsdatum.ToString("MM.yyyy"),
                Mahnstufe = 0
            };
            FillDatums(posten);
            return posten;
        }

        /// <summary>
        /// The owner's payment terms take precedence when EigentümerId is set; otherwise the tenant
        /// must be loaded. The first reminder date lies Mahngebühren.Tage1 days after the due date,
        /// so Mahngebühren must be loaded as well.
        /// </summary>
        private void FillDatums([NotNull] OffenePosten op)
        {
            if (op.EigentümerId != null)
            {
                Eigentümer e = Eigentümers.Find(x => x != null && x.Id == op.EigentümerId);
                if (e == null)
                {
                    throw new ApplicationException($"Eigentümer mit der id={op.EigentümerId} ist nicht vorhanden!");
                }

                op.FälligAm = GetFälligkeitsdatum(e.Zahlungsweise, e.Zahlungstag, e.Zahlungsmonat, op.Monat);
            }
            else
            {
                Mieter m = Mieters.Find(x => x != null && x.Id == op.MieterId);
                if (m == null)
                {
                    throw new ApplicationException($"Mieter mit der id={op.MieterId} ist nicht vorhanden!");
                }

                op.FälligAm = GetFälligkeitsdatum(m.Zahlungsweise, m.Zahlungstag, m.Zahlungsmonat, op.Monat);
            }

            op.LastMahndatum = op.FälligAm;
            op.Mahndatum = op.LastMahndatum.AddDays(Mahngebühren.Tage1);
        }

        [CanBeNull]
        private OffenePosten GetFittingTypelessOp([NotNull] Buchung forderung)
        {
            // Matches an untyped item on the same account whose amount has the opposite sign to
            // the claim's. The first such item in list order is taken.
            List<OffenePosten> sonstigeOps =
                OffenePostens.FindAll(x =>
                    x != null && x.HatGleichesKonto(forderung) && x.Einnahmeart == EinnahmeArt.Sonstiges &&
                    ((forderung.Betrag < 0 && x.Betrag > 0) || (forderung.Betrag > 0 && x.Betrag < 0)));
            if (sonstigeOps.Count > 0)
            {
                return sonstigeOps[0];
            }

            return null;
        }

        /// <summary>
        /// Typisiert die sonstigen Einnahmen mit gleichem Konto wie die Forderung auf deren Einnahmeart,
        /// bis die Summe der Forderung erreicht ist. Eine zu große Einnahme wird dabei aufgeteilt.
        /// </summary>
        private void TypisiereSonstigeEinnahmen([NotNull] Buchung forderung)
        {
            // Worked example: a claim of 100 with Sonstiges payments of 60 and 70 retypes the 60
            // in full, leaving 40. The 70 is then split into a new retyped copy of 40 added to
            // Buchungen, while the original keeps 30 as Sonstiges.
            double summe = forderung.Betrag;
            List<Buchung> sonstigeBuchungen = Buchungen.FindAll(x => x != null && x.HatGleichesKonto(forderung) &&
                                                                     !x.IstForderung &&
                                                                     x.Buchungstyp == Buchungstyp.Einnahme &&
                                                                     x.Einnahmeart == EinnahmeArt.Sonstiges);
            foreach (Buchung sbuchung in sonstigeBuchungen)
            {
                // A payment that fits within the remaining sum is retyped whole; the sign of the
                // sum decides which way the comparison runs.
                if ((summe > 0 && sbuchung.Betrag <= summe) || (summe < 0 && sbuchung.Betrag >= summe))
                {
                    sbuchung.Einnahmeart = forderung.Einnahmeart;
                    sbuchung.Buchungsdatum = forderung.Buchungsdatum;
                    summe = summe - sbuchung.Betrag;
                }
                else
                {
                    // sonstigen aufteilen
                    Buchung b = sbuchung.GetNewCopy();
                    b.Buchungsdatum = forderung.Buchungsdatum;
                    b.Einnahmeart = forderung.Einnahmeart;
                    b.Betrag = summe;
                    // Adding to Buchungen inside the loop works because the loop runs over the
                    // separate list returned by FindAll.
                    Buchungen.Add(b);
                    sbuchung.Betrag = sbuchung.Betrag - summe;
                    summe = 0.0;
                }

                if (Math.Abs(summe) < _Toleranz)
                {
                    break;
                }
            }
        }

        [CanBeNull]
        public static OffenePosten GetOffenePostenByBuchung([NotNull] Buchung buchung,
            [NotNull] List<OffenePosten> offenePostens)
        {
            // A null building account or booking target counts as 0, so null matches only null or
            // 0. The first match in list order wins.
            List<OffenePosten> ops = offenePostens.FindAll(x =>
                            x != null && x.HatGleichesKonto(buchung) &&
                            x.Monat == buchung.Buchungsdatum.ToString("MM.yyyy") &&
                            x.Einnahmeart == buchung.Einnahmeart &&
                            x.EinnahmeartSonderumlage == buchung.EinnahmeartSonderumlage &&
                            (x.GebäudekontoId ?? 0) == (buchung.GebäudekontoId ?? 0) &&
                            (x.BuchungszielId ?? 0) == (buchung.BuchungszielId ?? 0));
            if (ops.Count > 0)
            {
                return ops[0];
            }

            return null;
        }

        /// <summary>
        /// gibt einen vorhandenen OP zur Buchung zurück oder null, wenn er nicht existiert
        /// </summary>
        [CanBeNull]
        private OffenePosten GetOp([NotNull] Buchung buchung)
        {
            return GetOffenePostenByBuchung(buchung, OffenePostens);
        }

        public static DateTime GetFälligkeitsdatum(Zahlungsweise zahlweise, int zahltag, int zahlmonat,
            string monat)
        {
            // monat is expected as MM.yyyy, the form CreateOp writes. With "01." in front it gives
            // the first day of that month.
            DateTime dt = DateTime.Parse("01." + monat);

            // Worked examples with zahltag 15 and zahlmonat 2: quarterly 08.2023 starts from
            // 01.07.2023 and gives 15.08.2023. Half-yearly 03.2023 starts from 01.01.2023 and
            // gives 15.02.2023. Yearly always starts from January, also giving 15.02.2023. Monthly
            // ignores zahlmonat and gives 15.08.2023 for 08.2023.
            switch (zahlweise)
            {
                case Zahlungsweise.Jährlich:
                    dt = dt.AddMonths(1 - dt.Month);
                    dt = dt.AddMonths(zahlmonat - 1).AddDays(zahltag - 1);
                    break;
                case Zahlungsweise.Halbjährlich:
                    if (dt.Month > 6)
                    {
                        dt = dt.AddMonths(7 - dt.Month);
                    }
                    else
                    {
                        dt = dt.AddMonths(1 - dt.Month);
                    }

                    // zahlmonat and zahltag are 1-based offsets from the start of the period, so
                    // larger values roll over into later months.
                    dt = dt.AddMonths(zahlmonat - 1).AddDays(zahltag - 1);
                    break;
                case Zahlungsweise.Vierteljährlich:
                    int m = dt.Month;
                    dt = dt.AddMonths(1 - dt.Month);
                    if (m > 3)
                    {
                        dt = dt.AddMonths(3);
                    }

                    if (m > 6)
                    {
                        dt = dt.AddMonths(3);
                    }

                    if (m > 9)
                    {
                        dt = dt.AddMonths(3);
                    }

                    dt = dt.AddMonths(zahlmonat - 1).AddDays(zahltag - 1);
                    break;
                default: // monatlich
                    dt = dt.AddDays(zahltag - 1);
                    break;
            }

            return dt;
        }



        /// <summary>
        /// With a building id, postings, open items, tenants and owners are limited to that
        /// building; without one, all of them are loaded. Bank accounts and dunning fees are loaded
        /// the same way in both cases. Each call replaces the lists and discards unsaved in-memory
        /// changes.
        /// </summary>
        public void LoadData(int? gebäudeId)
        {
            Bankkonten = new BankkontenManager(_database).SelectGlobale();
            Mahngebühren = new MahngebührenManager(_database).SelectById();
            if (gebäudeId != null)
            {
                Buchungen = new BuchungenManager(_database).SelectByGebäude(gebäudeId.Value, true);
                OffenePostens = new OffenepostenManager(_database).SelectByGebäude(gebäudeId.Value);
                Mieters = new MieterManager(_database).SelectByGebäude(gebäudeId.Value);
                Eigentümers = new EigentümerManager(_database).SelectByGebäude(gebäudeId.Value);
            }
            else
            {
                Buchungen = new BuchungenManager(_database).SelectNichtStornierte();
                OffenePostens = new OffenepostenManager(_database).Select();
                Mieters = new MieterManager(_database).Select();
                Eigentümers = new EigentümerManager(_database).Select();
            }
        }
    }
}
