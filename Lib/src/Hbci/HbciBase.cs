using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DDBAC.Net;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels.frmPayments;

namespace Lib.Hbci
{
  /// <summary>
  /// Common part of the HBCI orders (transfers, debits): sends an order through a bank dialog,
  /// collects one report entry per transfer and asks the user through FrageMessage.
  /// </summary>
  public abstract class HbciBase
  {
    protected HbciBase([NotNull] BACAccount account, [NotNull] DdbacParameter ddbacParameter, [NotNull] Database database, [CanBeNull] Buchungshelper buchungshelper, bool buchen, bool sammelbuchungenProKonto)
    {
      Account = account;
      DdbacParameter = ddbacParameter;
      Database = database;
      Buchungshelper = buchungshelper;
      Buchen = buchen;
      SammelbuchungenProKonto = sammelbuchungenProKonto;
    }

    public event EventHandler<FrageEventArgs> FrageMessage;
    public event EventHandler<HbciProgress> Progress;

    [NotNull] protected BACAccount Account { get; }
    [NotNull] protected DdbacParameter DdbacParameter { get; }
    [NotNull] protected Database Database { get; }
    [CanBeNull] protected Buchungshelper Buchungshelper { get; }
    protected bool Buchen { get; }
    protected bool SammelbuchungenProKonto { get; }

    /// <summary>
    /// One entry per transfer sent, for the report after the run.
    /// </summary>
    [NotNull] public List<Zahlungsverkehr> ZahlungsverkehrList { get; } = new List<Zahlungsverkehr>();

    /// <summary>
    /// Runs the order in the bank dialog off the calling thread.
    /// </summary>
    public static Task ExecuteOrder([NotNull] BACDialog dialog, [NotNull] BACTransactionBase order)
    {
      return Task.Run(() => dialog.ExecuteTransaction(order));
    }

    /// <summary>
    /// Sends the order with the stored authentication; true when the bank accepted it without an
    /// error text. message is shown while the order runs.
    /// </summary>
    protected async Task<bool> ExecuteOrder([NotNull] BACTransactionBase order, string message)
    {
      Logger.Log($"HbciBase.ExecuteOrder({message})");
      bool success = false;
      Progress?.Invoke(this, new HbciProgress(true, message));
      try
      {
        BACTicket bacTicket = BACBanking.Ticket ?? new BACTicket();
        BACDialog dialog = new BACDialog(Account.Contact, null, DdbacParameter.IbacSecurity, bacTicket) { ParentHandle = Global.MainHandler };

        await ExecuteOrder(dialog, order);

        if (string.IsNullOrEmpty(order.ErrorMessage))
        {
          success = dialog.WasLastTransactionSuccessful;
        }
      }
      catch (BACException ex)
      {
        Logger.Log(ex.ToString());
        success = false;
      }
      finally
      {
        Progress?.Invoke(this, new HbciProgress(false, null));
      }

      return success;
    }

    protected void AddReportEntry([NotNull] TransferInfo info, string auftragsart, bool erfolg, string status)
    {
      ZahlungsverkehrList.Add(new Zahlungsverkehr
      {
        Auftragsart = auftragsart,
        Betrag = info.Betrag,
        EmpfängerName = info.Empfaenger.Name,
        EmpfängerIban = info.Empfaenger.Iban,
        EmpfängerBic = info.Empfaenger.Bic,
        Erfolg = erfolg,
        Status = erfolg ? "OK" : status
      });
    }

    /// <summary>
    /// Asks the user; without a listener the answer is no.
    /// </summary>
    protected bool FragePositiv(string text)
    {
      var args = new FrageEventArgs(text, "Zahlungsverkehr", true) { Result = MessageboxResult.No };
      FrageMessage?.Invoke(this, args);
      return args.AntwortIstYes;
    }
  }
}
