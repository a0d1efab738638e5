/*
 * Spreads one bank payment over the open items of a single owner or tenant in one building,
 * changing only in-memory lists until the base class's SaveChanges writes them. SummenBuchen loads
 * the items, bank accounts, dunning fees and the owner or tenant on first use and checks them. If
 * the payment exceeds the open total, it asks a question through FrageMessage. It then settles
 * negative items first and positive ones second, writing one Buchung per touched item and adding
 * the same share to the chosen account's Saldo. Any leftover becomes a new negative open item plus
 * a matching income booking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Model;

namespace Lib.Tasks
{
    public class OffenepostenHelper : OffenepostenHelperBase
    {
        /// <summary>
        /// Amounts within one cent of zero count as zero, both for item balances and for the
        /// leftover of a payment.
        /// </summary>
        private const double _Toleranz = 0.01;
        /// <summary>
        /// When _eigentümerId is set, it wins over _mieterId in loading, checking and date
        /// calculation.
        /// </summary>
        private readonly int? _mieterId;
        private readonly int? _eigentümerId;

        /// <summary>
        /// Raised to ask a yes/no question; with no subscriber, AntwortIstPositiv treats the answer
        /// as no.
        /// </summary>
        public event EventHandler<FrageEventArgs>? FrageMessage;

        public Mahngebühren Mahngebühren { get; set; }

        public Mieter Mieter { get; set; }

        public Eigentümer Eigentümer { get; set; }

        public OffenepostenHelper([NotNull] Database database, int gebäudeId, int? mieterId, int? eigentümerId, int bankkontoId)
            : base(database, gebäudeId, bankkontoId)
        {
            _mieterId = mieterId;
            _eigentümerId = eigentümerId;
        }

        /// <summary>
        /// Returns false only when an overpayment is declined; missing data makes DataOk throw
        /// instead. The open total is a signed sum, so negative items reduce it.
        /// </summary>
        public bool SummenBuchen(double buchungSumme, [NotNull] string buchungsText, string? beleg, DateTime erfassungsdatum)
        {
            // Data is loaded once per instance, so repeated calls work on lists already changed by
            // earlier calls.
            if (OffenePostens == null)
            {
                LoadData();
            }

            if (!DataOk())
            {
                return false;
            }

            var summeOffenePosten = OffenePostens!.Sum(posten => posten?.Betrag ?? 0);
            if (!DataOk(buchungSumme, summeOffenePosten))
            {
                return false;
            }

            // The text is shortened and the bank amount is appended before it is used for every
            // booking of this payment.
            buchungsText = CreateBuchungstext(buchungsText, buchungSumme);
            CreateBuchungen(buchungSumme, buchungsText, beleg, erfassungsdatum);
            return true;
        }

        /// <summary>
        /// Throws ApplicationException for the first missing piece, so SummenBuchen never gets
        /// false from here. Only the owner or the tenant is checked, matching which id LoadData
        /// used.
        /// </summary>
        private bool DataOk()
        {
            if (OffenePostens == null)
            {
                throw new ApplicationException("Konnte offene Posten nicht laden!");
            }

            if (OffenePostens.Count == 0)
            {
                throw new ApplicationException("Es existieren keine offene Posten!");
            }

            if (Bankkontos == null)
            {
                throw new ApplicationException("Konnte Bankkonten nicht laden!");
            }

            if (Mahngebühren == null)
            {
                throw new ApplicationException("Konnte Mahngebühren nicht laden!");
            }

            if (_eigentümerId != null)
            {
                if (Eigentümer == null)
                {
                    throw new ApplicationException("Konnte Eigentümer nicht laden!");
                }
            }
            else
            {
                if (Mieter == null)
                {
                    throw new ApplicationException("Konnte Mieter nicht laden!");
                }
            }

            return true;
        }

        private void CreateBuchungen(double buchungssumme, string buchungstext, string? beleg, DateTime erfassungsdatum)
        {
            var rest = buchungssumme;

            // Negative items come first: for them summe is negative, so rest grows. Example: a
            // payment of 100 with items -20, 50 and 80 (comparer placing 50 first) books -20 and
            // rest becomes 120. It then books 50 in full, leaving 70, and books 70 against the 80
            // item, which keeps 10 open; the balance changes add up to 100.
            var list = OffenePostens!.FindAll(x => x != null && x.Betrag < 0);
            list.Sort(new OffenePosten.TeilzahlungenComparer());
            rest = CreateBuchungen(list, rest, buchungstext, beleg, erfassungsdatum);

            list = OffenePostens.FindAll(x => x != null && x.Betrag > 0);
            list.Sort(new OffenePosten.TeilzahlungenComparer());
            rest = CreateBuchungen(list, rest, buchungstext, beleg, erfassungsdatum);

            // Wenn von der Summe noch ein Rest bleibt, diesen Offenen Posten und die Entsprechende Buchung erzeugen
            if (Math.Abs(rest) > _Toleranz)
            {
                // The leftover is stored as a negative item, a credit of the overpaid amount.
                // Monat is the two-digit month, a dot and the year of erfassungsdatum.
                var op = new OffenePosten
                         {
                             GebäudeId = GebäudeId,
                             MieterId = _mieterId,
                             EigentümerId = _eigentümerId,
                             Einnahmeart = EinnahmeArt.Sonstiges,
                             Mahnstufe = 0,
                             Monat = $"{erfassungsdatum.Month:00}.{erfassungsdatum.Year}",
                             Betrag = -rest
                         };

                // Monat must already be set here, because FillDatums derives the due date from it.
                FillDatums(op);
                OffenePostens.Add(op);

                var buchung = new Buchung
                              {
                                  GebäudeId = GebäudeId,
                                  MieterId = _mieterId,
                                  EigentümerId = _eigentümerId,
                                  BankkontoId = BankkontoId,
                                  Buchungsdatum = erfassungsdatum,
                                  Erfassungsdatum = erfassungsdatum,
                                  Beleg = beleg,
                                  Betrag = rest,
                                  Buchungstext = buchungstext,
                                  IstForderung = false,
                                  Buchungstyp = Buchungstyp.Einnahme,
                                  Einnahmeart = EinnahmeArt.Sonstiges
                              };
                Buchungen.Add(buchung);

                // The leftover also raises the account balance, so the total added to Saldo equals
                // buchungssumme.
                var bankkonto = Bankkontos!.Find(x => x != null && x.Id == BankkontoId)!;
                bankkonto.Saldo += rest;
            }
        }

        /// <summary>
        /// Returns the unapplied remainder. summe is the smaller of rest and the item amount, so a
        /// positive item is never over-settled and a partial payment leaves the difference in
        /// op.Betrag.
        /// </summary>
        private double CreateBuchungen([NotNull] List<OffenePosten> list, double buchungssumme, string buchungstext, string? beleg, DateTime erfassungsdatum)
        {
            var rest = buchungssumme;

            foreach (var op in list.Where(x => x != null))
            {
                var summe = (rest > op.Betrag) ? op.Betrag : rest;

                rest -= summe;

                var buchung = Buchungshelper.GetBuchung(op, erfassungsdatum, buchungstext, beleg, summe, BankkontoId);
                Buchungen.Add(buchung);

                op.Betrag -= summe;
                // Settled items are marked Deleted rather than removed from the list, so the
                // manager's Update can delete them on save.
                if (Math.Abs(op.Betrag) < _Toleranz)
                {
                    op.EditState = EditState.Deleted;
                }

                var bankkonto = Bankkontos!.Find(x => x != null && x.Id == BankkontoId)!;
                bankkonto.Saldo += summe;
                // Once the payment is used up, the remaining items stay untouched.
                if (Math.Abs(rest) < _Toleranz)
                {
                    break;
                }
            }

            return rest;
        }

        /// <summary>
        /// The due date comes from the owner's or tenant's payment settings, and the first reminder
        /// date is the due date plus Mahngebühren.Tage1 days.
        /// </summary>
        private void FillDatums([NotNull] OffenePosten op)
        {
            var eigentümer = _eigentümerId != null;
            if (eigentümer && Eigentümer == null)
            {
                throw new NullReferenceException(nameof(Eigentümer));
            }

            if (!eigentümer && Mieter == null)
            {
                throw new NullReferenceException(nameof(Mieter));
            }

            var zahlungsweise = eigentümer ? Eigentümer.Zahlungsweise : Mieter.Zahlungsweise;
            var zahlungstag1 = eigentümer ? Eigentümer.Zahlungstag : Mieter.Zahlungstag;
            var zahlungstag2 = eigentümer ? Eigentümer.Zahlungstag : Mieter.Zahlungstag;

            op.FälligAm = Buchungshelper.GetFälligkeitsdatum(zahlungsweise, zahlungstag1, zahlungstag2, op.Monat);
            op.LastMahndatum = op.FälligAm;
            op.Mahndatum = op.LastMahndatum.AddDays(Mahngebühren.Tage1);
        }

        /// <summary>
        /// A negative total means the selection is a net credit, which is rejected. An amount up to
        /// the total passes; a larger one needs a yes answer.
        /// </summary>
        private bool DataOk(double buchungsbetrag, double summeOffenePosten)
        {
            if (summeOffenePosten < 0)
            {
                throw new ApplicationException("Verbindlichkeiten können nicht als Summenbuchung ausgebucht werden!");
            }

            if (buchungsbetrag > summeOffenePosten)
            {
                var message = $"Der eingetragene Betrag übersteigt die Summe der gewählten offenen Posten.{Environment.NewLine}"
                              + $"Dadurch entsteht ein neuer offener Posten, dem keine Einnahmeart zugewiesen ist,{Environment.NewLine}"
                              + $"sowie eine entsprechende Einnahmebuchung. {Environment.NewLine}"
                              + $"Dieser Buchung können Sie nachträglich eine Einnahmeart zuweisen.{Environment.NewLine}{Environment.NewLine}"
                              + "Möchten Sie den Betrag jetzt verbuchen?";
                return AntwortIstPositiv(message);
            }

            return true;
        }

        /// <summary>
        /// If neither id is set, OffenePostens stays null and DataOk then throws.
        /// </summary>
        protected override void LoadData()
        {
            base.LoadData();

            Mahngebühren = new MahngebührenManager(Database).SelectById() !;

            if (_eigentümerId != null)
            {
                OffenePostens = new OffenepostenManager(Database).SelectByEigentümer(_eigentümerId.Value);
                Eigentümer = new EigentümerManager(Database).Select(_eigentümerId.Value, false) !;
            }
            else
            {
                if (_mieterId != null)
                {
                    OffenePostens = new OffenepostenManager(Database).SelectByMieter(_mieterId.Value);
                    Mieter = new MieterManager(Database).Select(_mieterId.Value, false) !;
                }
            }
        }

        private bool AntwortIstPositiv(string message)
        {
            var result = false;

            if (FrageMessage != null)
            {
                var eventArgs = new FrageEventArgs(message);
                FrageMessage(this, eventArgs);
                result = eventArgs.Result == MessageboxResult.Yes;
            }

            return result;
        }

        /// <summary>
        /// Stage 0 uses tage1Mahnstufe and stage 1 uses tage2Mahnstufe. Every other stage,
        /// including negative ones, uses tage3Mahnstufe. For example, stage 2 with tage3Mahnstufe
        /// 14 gives lastMahndatum plus 14 days.
        /// </summary>
        public static DateTime GetMahndatum(int mahnstufe, DateTime lastMahndatum, int tage1Mahnstufe, int tage2Mahnstufe, int tage3Mahnstufe)
        {
            switch (mahnstufe)
            {
                case 0:
                    return lastMahndatum.AddDays(tage1Mahnstufe);

                case 1:
                    return lastMahndatum.AddDays(tage2Mahnstufe);

                default:
                    return lastMahndatum.AddDays(tage3Mahnstufe);
            }
        }
    }
}
