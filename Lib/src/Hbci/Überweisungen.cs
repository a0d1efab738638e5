/*
 * Sends SEPA credit transfers for one ordering account through the DDBAC FinTS classes, and after
 * each accepted order releases the payments and can book them. DoWork opens a database transaction
 * and picks one of two paths: a single batch order for all TransferInfo entries, or one order per
 * entry. Each Execute method builds a SEPA order, passes it to the base class's ExecuteOrder, and
 * returns null on success or the order's error message. After a successful transfer,
 * ProcessBuchungen updates the open items or invoices, and the transaction is committed and
 * reopened at once, so every transfer already sent keeps its database changes. If a transfer
 * fails, the user is asked whether to go on.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DDBAC.Net.FinTS.SEPA;
using Lib.DB;
using Lib.Extensions;
using Lib.Manager;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels.frmPayments;

namespace Lib.Hbci
{
  /// <summary>
  /// The ordering account, database, booking helper and the Buchen and SammelbuchungenProKonto
  /// flags all come from the constructor and are held by HbciBase, where every method here reads
  /// them.
  /// </summary>
  public class Überweisungen : HbciBase
  {
    public Überweisungen(DDBAC.Net.BACAccount account, DdbacParameter ddbacParameter, Database database, Buchungshelper buchungshelper, bool buchen, bool sammelbuchungenProKonto) 
      : base(account, ddbacParameter, database, buchungshelper, buchen, sammelbuchungenProKonto)
    {

    }

    /// <summary>
    /// Returns false only when an order failed and the user chose not to go on; otherwise returns
    /// true.
    /// </summary>
    public async Task<bool> DoWork(List<TransferInfo> infos, bool doSammelüberweisungen)
    {
      Logger.Log($"Überweisungen.DoWork(sammel={doSammelüberweisungen})");
      Logger.IndentLevel++;

      bool erg;

      try
      {
        // The open-item and invoice changes of each executed transfer are committed right after
        // it; an exception rolls back only the uncommitted work, and orders already sent to the
        // bank stay sent. The bookings stay in the Buchungshelper, which the caller saves.
        Database.BeginTransaction();

        if (doSammelüberweisungen)
        {
          erg = await DoSammelüberweisung(infos);
        }
        else
        {
          erg = await DoEinzelÜberweisungen(infos);
        }

        // A declined order does not throw, so its report entry and any work not yet committed
        // are committed here.
        Database.Commit();
      }
      catch
      {
        // Rethrowing with a bare throw keeps the original exception and stack trace for the caller
        // after the rollback.
        Database.Rollback();
        throw;
      }

      Logger.IndentLevel--;
      return erg;
    }

    /// <summary>
    /// A single multiple-transfer order carries all the entries, so success or failure applies to
    /// every entry at once. Each entry gets a report entry with the same outcome, and on failure
    /// none of them is booked. The user's answer to the question becomes the return value.
    /// </summary>
    private async Task<bool> DoSammelüberweisung(List<TransferInfo> infos)
    {
      Logger.Log("Überweisungen.DoSammelüberweisung()");
      Logger.IndentLevel++;

      bool result = true;

      string errMessage = await ExecuteSammelÜberweisung(infos);
      bool success = string.IsNullOrEmpty(errMessage);

      foreach (var info in infos)
      {
        AddReportEntry(info, "Sammelüberweisung", success, errMessage);

        // Commit and reopen right away, so this entry's changes are kept even if a later entry
        // throws, and DoWork's final Commit still has an open transaction.
        if (success)
        {
          ProcessBuchungen(info);
          Database.Commit();
          Database.BeginTransaction();
        }
      }


      if (!success)
      {
        var failedText = "Sammelüberweisungen konnte nicht in per HBCI durchgeführt werden:" + "\n\n" +
                         errMessage + "\n\n" +
                         $"Möchten Sie die weiteren Aufträge trotzdem ausführen?";

        result = FragePositiv(failedText);
      }
      

      Logger.IndentLevel--;

      return result;
    }

    /// <summary>
    /// Sends the entries one by one in list order. After a failure, the user sees the recipient's
    /// details and the error. Answering yes goes on with the next entry. Answering no stops the
    /// loop: later entries are not sent, get no report entry, and the method returns false.
    /// </summary>
    private async Task<bool> DoEinzelÜberweisungen(List<TransferInfo> infos)
    {
      Logger.Log("Überweisungen.DoEinzelÜberweisungen");

      Logger.IndentLevel++;

      bool result = true;

      foreach (var info in infos)
      {
        string errMessage = await ExecuteEinzelÜberweisung(info);
        bool success = string.IsNullOrEmpty(errMessage);
        AddReportEntry(info, "Überweisung", success, success ? "" : errMessage);

        if (success)
        {
          ProcessBuchungen(info);
          Database.Commit();
          // The transaction is reopened so the next entry and DoWork's final Commit run inside a
          // transaction.
          Database.BeginTransaction();
        }
        else
        {
          var failedText = "Folgende Überweisung konnte nicht per HBCI durchgeführt werden:" + "\n\n" +
                           $"Empfänger: {info.Empfaenger.Name}\n" +
                           $"IBAN: {info.Empfaenger.Iban}\n" +
                           $"BIC: {info.Empfaenger.Bic}\n" +
                           $"Betrag: {info.Betrag.ToString()} EUR\n" +
                           $"Verwendungszweck:  " + info.Verwendungszweck + "\n\n" +
                           $"{errMessage}" + "\n\n" +
                           $"Möchten Sie die weiteren Aufträge trotzdem ausführen?";
          
          if (!FragePositiv(failedText))
          {
            result = false;
            break;
          }
        }
      }
      
      Logger.IndentLevel--;
      return result;
    }

    /// <summary>
    /// Adds one order line per entry to a SEPAMultRemitt and sets the control sum. For example,
    /// entries of 100.00 and 25.50 give a TotalsField value of 125.50. Returns null when
    /// ExecuteOrder succeeds, or else the order's ErrorMessage.
    /// </summary>
    private async Task<string> ExecuteSammelÜberweisung(List<TransferInfo> infos)
    {
      Logger.Log("Überweisungen.ExecuteSammelÜberweisung()");
      string errMessage = null;
      SEPAMultRemitt aOrder = new SEPAMultRemitt(Account);
      DDBAC.Net.BACSepaMessage sepaMessage = aOrder.SEPAPainMessage;
      aOrder.InsertOrderingAccount(Account);
      aOrder.SingleBooking_Desired = true;
      sepaMessage.FromAccount = Account;
      decimal summe = 0;

      foreach (var info in infos)
      {
        var sepaOrder = sepaMessage.Orders.Add();
        // The batch order sets the recipient name through SepaName, while the single order below
        // uses NameEins.
        var toAccount = new DDBAC.Net.BACAccount()
        {
          SepaName = info.Empfaenger.Name,
          IBAN = info.Empfaenger.Iban,
          BIC = info.Empfaenger.Bic
        };
        sepaOrder.Amount = System.Convert.ToDecimal(info.Betrag);
        sepaOrder.CurrencyCode = "EUR";
        sepaOrder.Purpose = info.Verwendungszweck;
        sepaOrder.ToAccount = toAccount;

        // Adds the amount after it has been converted to decimal, so the control sum matches the
        // order lines exactly.
        summe += sepaOrder.Amount;
      }
      aOrder.TotalsField.Value = summe;
      aOrder.TotalsField.Currency = "EUR";

      var antwortText = $"Sammelüberweisung: {summe}";
      if (!await ExecuteOrder(aOrder, antwortText))
      {
        errMessage = aOrder.ErrorMessage;
      }

      return errMessage;
    }

    /// <summary>
    /// Builds a SEPASingRemitt with one order line for the entry's recipient, amount in EUR and
    /// purpose text. Returns null when ExecuteOrder succeeds, or else the order's ErrorMessage.
    /// </summary>
    private async Task<string> ExecuteEinzelÜberweisung(TransferInfo info)
    {
      Logger.Log("Überweisungen.ExecuteEinzelÜberweisung()");
      Logger.IndentLevel++;
      string errMessage = null;
      SEPASingRemitt aOrder = new SEPASingRemitt(Account);
      DDBAC.Net.BACSepaMessage sepaMessage = aOrder.SEPAPainMessage;
      aOrder.InsertOrderingAccount(Account);
      sepaMessage.FromAccount = Account;

      var toAccount = new DDBAC.Net.BACAccount()
      {
        NameEins = info.Empfaenger.Name,
        IBAN = info.Empfaenger.Iban,
        BIC = info.Empfaenger.Bic
      };
      var sepaOrder = sepaMessage.Orders.Add();
      sepaOrder.Amount = System.Convert.ToDecimal(info.Betrag);
      sepaOrder.CurrencyCode = "EUR";
      sepaOrder.Purpose = info.Verwendungszweck;
      sepaOrder.ToAccount = toAccount;

      var antwortText = $"{info.Empfaenger.Name}: {info.Betrag}";
      if (!await ExecuteOrder(aOrder, antwortText))
      {
        errMessage = aOrder.ErrorMessage;
      }
      Logger.IndentLevel--;
      return errMessage;
    }

    /// <summary>
    /// Only the type of the first payment decides the path, so all payments of one entry are
    /// handled as that type. Payments must not be empty, because indexing an empty list throws.
    /// </summary>
    private void ProcessBuchungen(TransferInfo info)
    {
      Logger.Log("Überweisungen.ProcessBuchungen()");
      Logger.IndentLevel++;

      if (info.Payments[0].PaymentTyp == PaymentTyp.ÜberweisungLieferant)
      {
        ProcessRechnungen(info, Database, Buchen, Buchungshelper, SammelbuchungenProKonto);
      }
      else
      {
        ProcessÜberweisungen(info, Database, Buchen, Buchungshelper);
      }

      Logger.IndentLevel--;
    }

    /// <summary>
    /// verarbeitet die Überweisungen an einen Dienstleister
    /// - setzt ZV auf 0
    /// - bucht die Zahlungen
    /// </summary>
    public static void ProcessÜberweisungen(TransferInfo info, Database database, bool buchen, Buchungshelper buchungshelper)
    {
      // The exception thrown for a missing SepaZahlung reaches DoWork, which rolls back the
      // updates made for earlier payments of this entry that were not yet committed.
      Logger.Log("Überweisungen.ProcessÜberweisungen()");
      Logger.IndentLevel++;

      OffenepostenManager opManager = new OffenepostenManager(database);

      foreach (Payment payment in info.Payments)
      {
        payment.Ausgewählt = false;
        if (payment.SepaZahlung == null)
        {
          throw new System.ApplicationException("SepaZahlung im payment bei Überweisung ist null!");
        }
        OffenePosten offPosten = payment.SepaZahlung.OffenePosten;
        offPosten.InZahlungsverkehrSelektiert = false;
        // The open item is saved with its payment-run selection cleared, whether or not a booking
        // follows.
        opManager.Update(offPosten);

        if (buchen)
        {
          var text = offPosten.EinnahmeartString() + " " + offPosten.Monat;
          // The amount is booked as a negative value, dated today, against the payment's bank
          // account, with the text "ZV".
          buchungshelper.DoBuchung(offPosten, System.DateTime.Today, text, "ZV", -payment.Betrag, payment.Bankkonto.Id);
        }
      }

      Logger.IndentLevel--;
      Logger.Log("Überweisungen.ProcessÜberweisungen()-finish");
    }

    /// <summary>
    /// verarbeitet die Überweisungen auf Lieferantenrechnungen
    /// - setzt ZV auf 0
    /// - bucht die Rechnungen
    /// </summary>
    public static void ProcessRechnungen(TransferInfo info, Database database, bool buchen, Buchungshelper buchungshelper, bool sammmelbuchungenProKonto)
    {
      // An invoice is booked only when Buchen is set and the invoice has an Umlagekonto or a
      // Buchungsvorlage; after booking, it is given EditState.Deleted before the Update below. In
      // every other case only its Zahlungsverkehr flag is cleared, so the invoice stays.
      Logger.Log("Überweisungen.ProcessRechnungen()");
      Logger.IndentLevel++;

      RechnungManager rManager = new RechnungManager(database);

      foreach (Payment payment in info.Payments)
      {
        payment.Ausgewählt = false;
        Rechnung rechnung = payment.Rechnung;

        if (buchen && (rechnung.UmlagekontoId.HasValue || rechnung.BuchungsvorlageId.HasValue))
        {
          // With SammelbuchungenProKonto, the booking date is the invoice's due date FälligAm;
          // otherwise it is today.
          System.DateTime buchungsdatum = sammmelbuchungenProKonto
                                              ? rechnung.FälligAm
                                              : System.DateTime.Today;

          // When an invoice has both a Buchungsvorlage and an Umlagekonto, the template is used.
          if (rechnung.BuchungsvorlageId.HasValue)
          {
            BucheNachBuchungsvorlage(payment, buchungshelper, buchungsdatum);
          }
          else
          {
            BucheNachRechnung(payment, buchungshelper, buchungsdatum);
          }
          rechnung.EditState= Enums.EditState.Deleted;
        }
        else
        {
          rechnung.Zahlungsverkehr = false;
        }

        rManager.Update(rechnung);
      }

      Logger.IndentLevel--;
      Logger.Log("Überweisungen.ProcessRechnungen()-finisch");
    }

    /// <summary>
    /// Buchung nach Rechnung
    /// </summary>
    /// <param name="payment"></param>
    /// <param name="helper"></param>
    private static void BucheNachRechnung(Payment payment, Buchungshelper helper, System.DateTime buchungsdatum)
    {
      // Creates one expense booking for the full invoice amount, on the invoice's building and
      // Umlagekonto and the payment's bank account, dated with the given date and entered today.
      Rechnung rechnung = payment.Rechnung;

      Buchung buchung = new Buchung()
                          {
                            GebäudeId = rechnung.GebäudeId,
                            UmlagekontoId = rechnung.UmlagekontoId,
                            BankkontoId = payment.Bankkonto.Id,
                            IstForderung = false,
                            Buchungstyp = Enums.Buchungstyp.Ausgabe,
                            Betrag = rechnung.Betrag,
                            Gesamtbetrag = rechnung.Betrag,
                            Menge = rechnung.Menge,
                            Buchungstext = rechnung.Buchungstext.SubstringMax(60),
                            Beleg = rechnung.Beleg,
                            Buchungsdatum = buchungsdatum,
                            Erfassungsdatum = System.DateTime.Today,
                            HndType = (int)rechnung.HndType,
                            HndValue = rechnung.HndValue
                          };
      helper.DoBuchung(buchung);
    }

    /// <summary>
    /// Buchung nach Buchungsvorlage
    /// </summary>
    /// <param name="payment"></param>
    /// <param name="helper"></param>
    private static void BucheNachBuchungsvorlage(Payment payment, Buchungshelper helper, System.DateTime buchungsdatum)
    {
      // Creates one expense booking for each distribution of the template. Building, bank account,
      // text and Beleg come from the template, not from the payment. For example, distributions of
      // 60 and 40 give two bookings of 60 and 40. ProcessRechnungen calls this only when
      // BuchungsvorlageId is set, so the throw below guards other callers.
      Rechnung rechnung = payment.Rechnung;

      if (!rechnung.BuchungsvorlageId.HasValue)
      {
        throw new System.NullReferenceException("In diesem Fall rechnung.BuchungsvorlageId darf nicht null sein!");
      }

      BuchungsvorlagenManager bManager = new BuchungsvorlagenManager(helper.Database);
      var buchungsvorlage = bManager.SelectMitVerteilungen(rechnung.BuchungsvorlageId.Value);

      foreach (BuchungsvorlageVerteilung verteilung in buchungsvorlage.Verteilungen)
      {
        Buchung buchung = new Buchung()
                            {
                              GebäudeId = buchungsvorlage.GebäudeId,
                              UmlagekontoId = verteilung.UmlagekontoId,
                              BankkontoId = buchungsvorlage.BankkontoId,
                              IstForderung = false,
                              Buchungstyp = Enums.Buchungstyp.Ausgabe,
                              Betrag = verteilung.Betrag,
                              Gesamtbetrag = verteilung.Betrag,
                              Menge = verteilung.Menge,
                              Buchungstext = buchungsvorlage.Buchungstext,
                              Beleg = buchungsvorlage.Beleg,
                              Buchungsdatum = buchungsdatum,
                              Erfassungsdatum = System.DateTime.Today
                            };
        helper.DoBuchung(buchung);
      }
    }
  }
}
