/*
 * Produces bank statement data for a date range. Each selected bank account with bookings in the
 * range gets one Master with account details, an opening balance and the period's bookings as
 * Slaves, each annotated with who the booking belongs to. GetData loads everything up front
 * through SelectDaten; GetData_ then works only on those in-memory lists, and the result is saved
 * with SaveData for GetTestData. FillDetails fills the per-booking descriptions by looking up ids
 * in the loaded lists, and the two name helpers turn addresses into display names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;

namespace Lib.Reports.Kontoauszug
{
  using Umlagekonto = Lib.Model.Umlagekonto;

  public class KontoauszugTask : BaseAbrechnungTask
  {
    [NotNull]
    public List<Master> GetData(int? bankkontoId, DateTime von, DateTime bis)
    {
      List<Master> masters;

      using (var db = DatabaseFactory.CreateDatabase())
      {
        db.Open();

        var data = SelectDaten(db, bankkontoId);

        // die eigentliche Arbeit
        masters = GetData_(data, von, bis);

        SaveData(masters);
      }

      return masters;
    }

    [NotNull]
    public List<Master> GetTestData()
    {
      var testdata = (List<Master>) ReadData();
      if (testdata == null)
        throw new ApplicationException("Bitte erst einmal den Report 'Kontoauszug' ausführen!");
      return testdata;
    }

    /// <summary>
    /// Daten von DB abrufen
    /// </summary>
    [NotNull]
    private Abrechnungsdata SelectDaten(Database db, int? bankkontoId)
    {
      var data = new Abrechnungsdata();

      var bm = new BankkontenManager(db);
      // With an id, only that account is loaded, wrapped in a one-element list; without one, every
      // account is loaded.
      data.Bankkonten = bankkontoId.HasValue ? new List<Lib.Model.Bankkonto> {bm.Select(bankkontoId.Value, false)} : bm.Select();

      // Tenants, owners, addresses, flats and allocation accounts are loaded in full, regardless
      // of the account filter, because FillDetails resolves ids against these lists.
      data.Mieters = new MieterManager(db).Select();
      data.Eigentümers = new EigentümerManager(db).Select();

      data.Adressen = new AdressenManager(db).Select();

      data.MieterAdressen = new MieteradressenManager(db).Select();
      data.EigentümerAdressen = new EigentümeradressenManager(db).Select();

      data.Wohnungen = new WohnungenManager(db).Select();
      data.Umlagekonten = new UmlagekontenManager(db).Select();

      // sämtliche Buchungen der in Frage kommenden Bankkontos 
      data.BuchungenAll = new List<Lib.Model.Buchung>();
      var bmm = new BuchungenManager(db);
      foreach (var konto in data.Bankkonten)
        data.BuchungenAll.AddRange(bmm.SelectByBank(konto.Id));
      return data;
    }

    [NotNull]
    private List<Master> GetData_([NotNull] Abrechnungsdata data, DateTime von, DateTime bis)
    {
      // Each required list is checked up front, so a missing list fails with an exception naming
      // it instead of an error deep inside the lookups.
      if (data.Mieters == null) throw new NullReferenceException("Mieters");
      if (data.MieterAdressen == null) throw new NullReferenceException("MieterAdressen");
      if (data.Adressen == null) throw new NullReferenceException("Adressen");

      if (data.Eigentümers == null) throw new NullReferenceException("Eigentümers");
      if (data.EigentümerAdressen == null) throw new NullReferenceException("EigentümerAdressen");


      // Addresses are attached here, before FillDetails runs, because its name helpers read
      // Mieter.Adresse and the owner's Adresse and fall back to a placeholder when that is null.
      MieterManager.KomplettiereAdressen(data.Mieters, data.MieterAdressen, data.Adressen);
      EigentümerManager.KomplettiereAdressen(data.Eigentümers, data.EigentümerAdressen, data.Adressen);


      if (data.Bankkonten == null) throw new NullReferenceException("Bankkonten");
      if (data.BuchungenAll == null) throw new NullReferenceException("BuchungenAll");


      var masters = new List<Master>();
      // Accounts with no bookings in the period are skipped. Every account that has bookings
      // gets its own master.
      foreach (var konto in data.Bankkonten)
      {
        // Buchungen bescheid, egal welche Periode
        var buchungenAll = data.BuchungenAll.FindAll(x => x != null && x.BankkontoId == konto.Id && !x.Storniert);
        // und auf Periode eingrenzen
        var buchungen = buchungenAll.FindAll(x => x != null && x.BankkontoId == konto.Id && x.Erfassungsdatum >= von && x.Erfassungsdatum <= bis);
        // Both lists exclude cancelled bookings, since the period list is a subset of
        // buchungenAll; rows and opening balance therefore rest on the same bookings, and the date
        // bounds are inclusive at both ends.
        if (buchungen.Count > 0)
        {
          // Flats and allocation accounts are only checked when an account has bookings in range,
          // so a run without any such bookings does not require them.
          if (data.Wohnungen == null) throw new NullReferenceException("Wohnungen");
          if (data.Umlagekonten == null) throw new NullReferenceException("Umlagekonten");

          // Startsaldo soll der Saldo sein, den dieses Konto am Tag vor von=<Von> hat
          var startsaldo = BuchungenManager.GetStartsaldo(buchungenAll, konto.Id, von);
          // FillDetails gets the full account list, so its last fallback can still find the
          // booking's own account.
          var slaves = FillDetails(buchungen, data.Eigentümers, data.Mieters, data.Wohnungen, data.Umlagekonten, data.Bankkonten);
          // Null rows are dropped, then rows sort ascending by entry date; within one date, higher
          // receipt numbers come first, and ties fall to the flat and name fields, each
          // descending.
          slaves = slaves
            .FindAll(x => x != null)
            .OrderBy(x => x.Buchung?.Erfassungsdatum)
            .ThenByDescending(x => x.Buchung?.Beleg)
            .ThenByDescending(x => x.MieterWohnungsbezeichnung)
            .ThenByDescending(x => x.EigentümerWohnungsbezeichnung)
            .ThenByDescending(x => x.EigentümerName)
            .ThenByDescending(x => x.MieterName)
            .ToList();
          // The period in the master is the requested one, not the span of the bookings found.
          var master = new Master {Bankname = konto.Institut, Bic = konto.Bic, Bis = bis, Von = von, Iban = konto.Iban, Startsaldo = startsaldo, Slave = slaves};
          masters.Add(master);
        }
      }

      return masters;
    }

    /// <summary>
    /// Each booking gets exactly one kind of description, checked in this order: tenant, owner,
    /// allocation account, then the bank account of the booking itself. The first match wins, and a
    /// booking that matches none keeps only its Buchung copy.
    /// </summary>
    [NotNull]
    private List<Slave> FillDetails([NotNull] List<Lib.Model.Buchung> buchungen, [NotNull] List<Eigentümer> eigentümers, [NotNull] List<Mieter> mieters,
                                    [NotNull] List<Lib.Model.Wohnung> wohnungen, [NotNull] List<Umlagekonto> umlagekontos, [NotNull] List<Lib.Model.Bankkonto> bankkontos)
    {
      var slaves = new List<Slave>();
      foreach (var buchung in buchungen.Where(x => x != null))
      {
        var slave = new Slave {Buchung = new Buchung(buchung)};
      
        // MieterId kommt zuerst dran: falls Mieter gefunden wird, wird alles andere ignoriert und eine leere Zeile auffüllt
        // folgender Code stellt sicher, dass jede eingetragene Zahlung mit der Beschreibung des Zahlers erscheint (wenn die Beschreibung halt gefunden wird)
        var mieter = mieters.Find(x => x != null && x.Id == buchung.MieterId);
        if (mieter != null)
        {
          slave.MieterName = GetMieterName(mieter);
          var wohnung = wohnungen.Find(x => x != null && x.Id == mieter.WohnungId);
          // A tenant or owner whose flat is missing from the loaded list stops the whole report
          // with an exception.
          if (wohnung == null)  throw new NullReferenceException($"Wohnung mit Id={mieter.WohnungId} wurde nicht gefunden!");
          slave.MieterWohnungsbezeichnung = wohnung.Bezeichnung;
        }
        else
        {
          var eigentümer = eigentümers.Find(x => x != null && x.Id == buchung.EigentümerId);
          if (eigentümer != null)
          {
            slave.EigentümerName = GetEigentümerName(eigentümer.Adresse);
            var wohnung = wohnungen.Find(x => x != null && x.Id == eigentümer.WohnungId);
            if (wohnung == null)  throw new NullReferenceException($"Wohnung mit Id={eigentümer.WohnungId} wurde nicht gefunden!");
            slave.EigentümerWohnungsbezeichnung = wohnung.Bezeichnung;
          }
          else
          {
            var umlagekonto = umlagekontos.Find(x => x != null && x.Id == buchung.UmlagekontoId);
            if (umlagekonto != null)
            {
              slave.UmlagekontoBezeichnung = umlagekonto.Bezeichnung;
              slave.UmlagekontoNummer = umlagekonto.Nummer;
            }
            else
            {
              // This looks up buchung.BankkontoId, so the counterpart fields show the bank account
              // the booking is recorded on.
              var konto = bankkontos.Find(x => x != null && x.Id == buchung.BankkontoId);
              if (konto != null)
              {
                slave.GegenkontoBank = konto.Institut;
                slave.GegenkontoBic = konto.Bic;
                slave.GegenkontoIban = konto.Iban;
              }
            }
          }
        }

        slaves.Add(slave);
      }
      return slaves;
    }


    /// <summary>
    /// Vacancy wins over any address; otherwise a company name is preferred over the personal name.
    /// For example, an empty Firma with Vorname "Vorname" and Nachname "Nachname" gives "Vorname
    /// Nachname", joined by one space.
    /// </summary>
    private string GetMieterName([NotNull] Mieter mieter)
    {
      if (mieter.Leerstand)
        return "Leerstand";

      if (mieter.Adresse == null)
        return "<keine Adresse vorhanden>";

      if (!string.IsNullOrEmpty(mieter.Adresse.Firma))
        return mieter.Adresse.Firma;
      return mieter.Adresse.Vorname + " " + mieter.Adresse.Nachname;
    }

    /// <summary>
    /// Follows the same rules as GetMieterName without the vacancy case, and works on the address
    /// directly.
    /// </summary>
    private string GetEigentümerName(Lib.Model.Adresse adresse)
    {
      if (adresse == null)
        return "<keine Adresse vorhanden>";

      if (!string.IsNullOrEmpty(adresse.Firma))
        return adresse.Firma;
      return adresse.Vorname + " " + adresse.Nachname;
    }

    protected override string GetFileName()
    {
      return "Kontoauszug.bin";
    }
  }

  #region Master & Slave

  [Serializable]
  public class Master
  {
    public string Bankname { get; set; }
    public string Bic { get; set; }
    public DateTime Von { get; set; }
    public DateTime Bis { get; set; }
    public string Iban { get; set; }
    /// <summary>
    /// Set from BuchungenManager.GetStartsaldo over all non-cancelled bookings of the account, not
    /// just those in the period.
    /// </summary>
    public double Startsaldo { get; set; }

    public List<Slave> Slave { get; set; }
  }

  [Serializable]
  public class Slave
  {
    public Buchung Buchung { get; set; }
    public string EigentümerName { get; set; }
    public string EigentümerWohnungsbezeichnung { get; set; }
    public string MieterName { get; set; }
    public string MieterWohnungsbezeichnung { get; set; }
    public string GegenkontoBank { get; set; }
    public string GegenkontoBic { get; set; }
    public string GegenkontoIban { get; set; }
    public string UmlagekontoBezeichnung { get; set; }
    public string UmlagekontoNummer { get; set; }
  }

  #endregion Master & Slave
}
