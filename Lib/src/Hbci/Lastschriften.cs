/*
 * Submits SEPA direct debits over HBCI through the DDBAC library, either as one collective order
 * per group or as one order per debit, and then records each successful debit locally. DoWork
 * opens a database transaction and hands off to the collective or single path. The collective path
 * splits the input with GetLastschriftGruppen and sends each group through
 * ExecuteSammelLastschrift. The single path sends each debit through ExecuteEinzelLastschrift.
 * After a success both paths update the mandate and call ProcessLastschrift, then commit and begin
 * a new transaction. After a failure the user is asked through FragePositiv whether to go on, and
 * declining ends the run with false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DDBAC.Net.FinTS.SEPA;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels.frmPayments;

namespace Lib.Hbci
{
/// <summary>
/// Diese Klasse kümmert sich um die HBCI-Übermittlung von Lastschriften.
/// </summary>
public class Lastschriften : HbciBase
{
    /// <summary>
    /// All arguments go to HbciBase; if buchen is true and buchungshelper is null,
    /// ProcessLastschrift throws on the first payment of the first successful debit.
    /// </summary>
    public Lastschriften([NotNull] DDBAC.Net.BACAccount account, [NotNull] DdbacParameter ddbacParameter, [NotNull] Database database, [CanBeNull] Buchungshelper buchungshelper, bool buchen, bool sammelbuchungenProKonto)
        : base(account, ddbacParameter, database, buchungshelper, buchen, sammelbuchungenProKonto)
    {
    }

    /// <summary>
    /// Vermerkt die Nutzung des Mandats zum Ausführungsdatum
    /// und speichert das Mandat, falls es sich dadurch geändert hat.
    /// </summary>
    private void UpdateMandat([NotNull] SepaMandat sepaMandat, DateTime ausführungsdatum)
    {
        // Saving depends on UpdateUsage changing EditState, so a mandate whose usage needs no
        // change causes no database write.
        sepaMandat.UpdateUsage(ausführungsdatum);
        if (sepaMandat.EditState != EditState.Unchanged)
        {
            new SepamandateManager(Database).Update(sepaMandat);
        }
    }

    /// <summary>
    /// Returns false only when the user declines to continue after a failed order; it returns true
    /// even if some orders failed and the user chose to go on.
    /// </summary>
    public async Task<bool> DoWork([NotNull] List<TransferInfo> infos, string gläubigerId, bool doSammel, bool einzelpostenImKontoauszug)
    {
        Logger.Log("Lastschriften.DoWork");
        Logger.IndentLevel++;

        bool res;

        try
        {
            // The changes of each group or debit are committed once it has been processed and a
            // new transaction is begun, so an exception rolls back only the unit in progress.
            Database.BeginTransaction();

            if (doSammel)
            {
                res = await DoSammellastschrift(infos, gläubigerId, einzelpostenImKontoauszug);
            }
            else
            {
                res = await DoEinzelLastschriften(infos, gläubigerId);
            }

            // The helpers commit and begin again after each finished unit, so this commit covers
            // only what was done since the last of those pairs.
            Database.Commit();
        }
        catch
        {
            // Any exception from the helpers, including the NullReferenceExceptions they throw on
            // missing data, undoes only the uncommitted unit and is passed on to the caller.
            Database.Rollback();
            throw;
        }

        Logger.IndentLevel--;
        return res;
    }

    [NotNull]
    public static List<List<TransferInfo>> GetLastschriftGruppen([NotNull] List<TransferInfo> infos)
    {
        // Sortiere nach Ausführungsdatum UND Lastschriftart.
        // Wir dürfen keine TransferInfo mit unterschiedlichen Lastschriftarten in der gleichen Sammellastschrift unterbringen. Das sind mindestens drei Gruppen, nämlich FRST, RCUR und OOFF.
        List<List<TransferInfo>> res = new List<List<TransferInfo>>();
        // Sorting by date before grouping makes the groups come out by ascending date; for equal
        // dates, types keep the order of their first appearance. Example: (day 3, RCUR), (day 1,
        // FRST), (day 3, FRST), (day 1, FRST) gives [day 1 FRST ×2], [day 3 RCUR], [day 3 FRST].
        // The key reads info.Ausführungsdatum directly, so entries must be non-null here; entries
        // without a mandate share a group with a null type.
        foreach (IGrouping<Tuple<DateTime, Lastschrifttypen?>, TransferInfo> grouping in infos.OrderBy(info => info?.Ausführungsdatum).GroupBy(info => new Tuple<DateTime, Lastschrifttypen?>(info.Ausführungsdatum, info.SepaMandat?.Lastschrifttyp)))
        {
            List<TransferInfo> list = new List<TransferInfo>();
            foreach (TransferInfo info in grouping)
            {
                list.Add(info);
            }

            res.Add(list);
        }

        return res;
    }

    private async Task<bool> DoSammellastschrift([NotNull] List<TransferInfo> infos, string gläubigerId, bool einzelpostenImKontoauszug)
    {
        Logger.Log("Lastschriften.DoSammellastschrift");
        Logger.IndentLevel++;

        var doWork = true;

        List<List<TransferInfo>> lastschriftGruppen = GetLastschriftGruppen(infos);

        foreach (List<TransferInfo> lastschriftGruppe in lastschriftGruppen)
        {
            string errMessage = await ExecuteSammelLastschrift(lastschriftGruppe, gläubigerId, einzelpostenImKontoauszug);
            // A null or empty message from ExecuteSammelLastschrift means the bank accepted the
            // whole group.
            bool res = string.IsNullOrEmpty(errMessage);

            foreach (var info in lastschriftGruppe.Where(x => x != null))
            {
                // Every debit in the group gets a report entry with the same outcome and message,
                // because the group is accepted or rejected as one order.
                AddReportEntry(info, "Sammellastschrift", res, errMessage);

                // Debits without a mandate are reported but not booked; the group's first entry
                // must have a mandate, or ExecuteSammelLastschrift throws.
                if (res && info.SepaMandat != null)
                {
                    UpdateMandat(info.SepaMandat, info.Ausführungsdatum);
                    ProcessLastschrift(info, Database, Buchen, Buchungshelper);
                }
            }

            // Committing after each group keeps the bookings of groups already sent, even if a
            // later group throws.
            Database.Commit();
            Database.BeginTransaction();

            if (!res)
            {
                string s = "Folgende Lastschriften konnte nicht in per HBCI durchgeführt werden:\n\n" + "Sammellastschrift mit dem Ausführungsdatum: " + lastschriftGruppe[0]?.Ausführungsdatum + "\n\n" + errMessage + "\n\nMöchten Sie die weiteren Aufträge trotzdem ausführen?";

                // Declining stops the remaining groups; groups already sent and committed stay as
                // they are.
                if (!FragePositiv(s))
                {
                    doWork = false;
                    break;
                }
            }
        }

        Logger.IndentLevel--;
        return doWork;
    }

    private async Task<bool> DoEinzelLastschriften([NotNull] List<TransferInfo> infos, string gläubigerId)
    {
        Logger.Log("Lastschriften.DoEinzelLastschriften()");
        Logger.IndentLevel++;

        bool res = true;

        // Null entries are skipped, so they get no report entry and send no order.
        foreach (TransferInfo info in infos.Where(x => x != null))
        {
            string errMessage = await ExecuteEinzelLastschrift(gläubigerId, info);

            var status = string.IsNullOrEmpty(errMessage);
            AddReportEntry(info, "Lastschrift", status, status ? "" : errMessage);

            if (status)
            {
                ProcessLastschrift(info, Database, Buchen, Buchungshelper);
                // This check runs after ProcessLastschrift but inside the same open transaction,
                // so the throw rolls back that debit's changes through DoWork.
                if (info.SepaMandat == null) throw new NullReferenceException("info.SepaMandat");
                UpdateMandat(info.SepaMandat, info.Ausführungsdatum);
                // Only a successful debit commits; a failed one leaves the transaction open until
                // the next success or the final commit in DoWork.
                Database.Commit();
                Database.BeginTransaction();
            }
            else
            {
                string s = "Folgende Lastschrift konnte nicht in per HBCI durchgeführt werden:\n\n" + "Empfänger: " + info.Empfaenger.Name + "\nIBAN: " + info.Empfaenger.Iban + "\nBIC: " + info.Empfaenger.Bic + "\nBetrag: " + info.Betrag + " EUR\nVerwendungszweck:  " + info.Verwendungszweck + "\n\n" + errMessage + "\n\nMöchten Sie die weiteren Aufträge trotzdem ausführen?";

                if (!FragePositiv(s))
                {
                    // Debits after the declined failure are neither sent nor reported.
                    res = false;
                    break;
                }
            }
        }

        Logger.IndentLevel--;
        return res;
    }

    private async Task<string> ExecuteSammelLastschrift([NotNull] List<TransferInfo> infos, string gläubigerId, bool einzelpostenImKontoauszug)
    {
        Logger.Log("Lastschriften.ExecuteSammelLastschrift()");
        Logger.IndentLevel++;
        // Builds a single bank order that carries every debit of the group as its own entry.
        SubmitPostdatedSEPAMultDirDeb submitOrder = new SubmitPostdatedSEPAMultDirDeb(Account);
        submitOrder.InsertOrderingAccount(Account);
        submitOrder.SingBooking_Desired = einzelpostenImKontoauszug;

        var sepaMessage = submitOrder.SEPAPainMessage;
        DDBAC.Net.BACTransactionBase order = submitOrder;
        if (sepaMessage == null) throw new NullReferenceException("sepaMessage");
        sepaMessage.FromAccount = Account;
        // BtchBookg is always the opposite of SingBooking_Desired: if einzelpostenImKontoauszug is
        // true, single bookings are requested and batch booking is switched off.
        sepaMessage.BtchBookg = !einzelpostenImKontoauszug; // Wir buchen einzeln, wenn datensatz.EinzelPostenImKontoauszug true ist.
        if (infos.Count == 0 || infos[0] == null) throw new NullReferenceException("infos[0]");
        if (infos[0].SepaMandat == null) throw new NullReferenceException("infos[0].SepaMandat");
        // GetLastschriftGruppen puts only one date and one debit type in each group, so the first
        // entry's type and date stand for all of them.
        sepaMessage.DirDebType = infos[0].SepaMandat.Lastschrifttyp.ToString(); // Wir brauchen nur einen Lastschrifttyp. Es gibt nur einen Sammellastschrift-Datensatz. Bei Sammellastschriften haben wir festgelegt, dass alle einzelne Lastschriften des Sammeldatensatzes die gleiche Art haben.
        sepaMessage.ExecutionDate = infos[0].Ausführungsdatum; // Wir brauchen nur das Ausführungsdatum des ersten Datensatzes.
        // The running sum becomes the order's control total; for example, amounts 12.50 and 30
        // give 42.50.
        decimal summe = 0;
        foreach (TransferInfo info in infos.Where(x => x != null))
        {
            if (sepaMessage.Orders == null) throw new NullReferenceException("sepaMessage.Orders");
            var sepaOrder = sepaMessage.Orders.Add();
            if (sepaOrder == null) throw new NullReferenceException("sepaOrder");
            var zielKonto = new DDBAC.Net.BACAccount
            {
                SepaName = info.Empfaenger.Name,
                IBAN = info.Empfaenger.Iban,
                BIC = info.Empfaenger.Bic
            };
            sepaOrder.Amount = Convert.ToDecimal(info.Betrag);
            summe += sepaOrder.Amount;
            sepaOrder.CurrencyCode = "EUR";
            sepaOrder.Purpose = info.Verwendungszweck;
            sepaOrder.ToAccount = zielKonto;
            sepaOrder.MandateId = info.Empfaenger.MandatNr;
            sepaOrder.MandateDate = info.Empfaenger.MandatUnterschriebenAm;
            sepaOrder.CreditorId = gläubigerId;
            sepaOrder.AmdmntInd = false;
            // No end-to-end reference is kept per debit; each entry carries the fixed marker text.
            sepaOrder.EndToEndId = "NOTPROVIDED";
            Logger.Log($"Orders.Add({sepaOrder.Amount})");
        }

        if (submitOrder.TotalsField == null) throw new NullReferenceException("submitOrder.TotalsField");
        if (submitOrder.TotalsField != null)
        {
            // The control total and currency are set only after the loop has added every entry, so
            // they match the sum of the order amounts.
            submitOrder.TotalsField.Value = summe;
            submitOrder.TotalsField.Currency = "EUR";
        }

        Logger.Log($"submitOrder.TotalsField.Value={summe}");

        string errMessage = null;
        string logMsg = $"Sammelüberweisung, datum:{sepaMessage.ExecutionDate}, summe: {summe}";
        // On success errMessage stays null, which the callers read as success; on failure the
        // order's own error text is returned.
        if (!await ExecuteOrder(order, logMsg))
        {
            errMessage = order.ErrorMessage;
        }

        Logger.IndentLevel--;
        return errMessage;
    }

    private async Task<string> ExecuteEinzelLastschrift(string gläubigerId, [NotNull] TransferInfo info)
    {
        Logger.Log("Lastschriften.ExecuteEinzelLastschrift()");
        Logger.IndentLevel++;

        string errMessage = null;

        // Sends one debit per bank order, using the debit's own execution date and mandate type
        // instead of a group's values.
        SubmitPostdatedSEPASingDirDeb submitOrder = new SubmitPostdatedSEPASingDirDeb(Account);
        DDBAC.Net.BACTransactionBase order = submitOrder;
        var sepaMessage = submitOrder.SEPAPainMessage;
        if (sepaMessage == null) throw new NullReferenceException("sepaMessage");

        order.InsertOrderingAccount(Account);
        sepaMessage.FromAccount = Account;
        sepaMessage.BtchBookg = true; // Bei Einzellastschriften wollen wir in die Kontoauszüge einen Sammelpost und nicht die Posten einzeln.
        sepaMessage.ExecutionDate = info.Ausführungsdatum;
        if (info.SepaMandat == null) throw new NullReferenceException("info.SepaMandat");
        sepaMessage.DirDebType = info.SepaMandat.Lastschrifttyp.ToString();
        if (sepaMessage.Orders == null) throw new NullReferenceException("sepaMessage.Orders");
        var sepaOrder = sepaMessage.Orders.Add();
        var zielKonto = new DDBAC.Net.BACAccount
        {
            SepaName = info.Empfaenger.Name,
            IBAN = info.Empfaenger.Iban,
            BIC = info.Empfaenger.Bic
        };
        if (sepaOrder == null) throw new NullReferenceException("sepaOrder");
        sepaOrder.ToAccount = zielKonto;
        // Betrag is converted with Convert.ToDecimal, so a value that cannot be converted throws
        // before anything is sent.
        sepaOrder.Amount = Convert.ToDecimal(info.Betrag);
        sepaOrder.CurrencyCode = "EUR";
        sepaOrder.Purpose = info.Verwendungszweck;
        sepaOrder.MandateId = info.Empfaenger.MandatNr;
        sepaOrder.MandateDate = info.Empfaenger.MandatUnterschriebenAm;
        sepaOrder.CreditorId = gläubigerId;

        Logger.Log($"submitOrder.TotalsField.Value={sepaOrder.Amount}");
        string logMsg = $"{info.Empfaenger.Name}: {info.Betrag}";
        if (!await ExecuteOrder(order, logMsg))
        {
            errMessage = order.ErrorMessage;
        }

        Logger.IndentLevel--;
        return errMessage;
    }

    /// <summary>
    /// For each payment of the debit, clears the selection flag of its open item and saves it. If
    /// buchen is true, it also books the item with today's date, the payment amount and the
    /// payment's bank account.
    /// </summary>
    public static void ProcessLastschrift([NotNull] TransferInfo info, Database database, bool buchen, [CanBeNull] Buchungshelper buchungshelper)
    {
        Logger.Log("Lastschriften.ProcessLastschrift()");
        Logger.IndentLevel++;

        OffenepostenManager manager = new OffenepostenManager(database);

        // Jetzt werden die einzelnen Posten zum Selektiert-Status der Zahlung gelesen
        foreach (Payment p in info.Payments)
        {
            // One payment without a SEPA payment aborts the whole debit; under DoWork the open
            // transaction is rolled back, including items updated earlier in this loop.
            if (p.SepaZahlung == null) throw new ApplicationException("Bei einem Lastschrift die SepaZahlung ist null!");
            OffenePosten offenePosten = p.SepaZahlung.OffenePosten;

            offenePosten.InZahlungsverkehrSelektiert = false;
            manager.Update(offenePosten);

            if (buchen)
            {
                if (buchungshelper == null) throw new NullReferenceException("buchungshelper");
                // The booking text is built as the item's income type, a space and its month.
                String zweck = offenePosten.EinnahmeartString() + " " + offenePosten.Monat;
                buchungshelper.DoBuchung(offenePosten, DateTime.Today, zweck, "ZV", p.Betrag, p.Bankkonto.Id);
            }
        }

        Logger.IndentLevel--;
        Logger.Log("Lastschriften.ProcessLastschrift()-finish");
    }
}
}
