/*
 * Deletes Umlagekonten and creates global ones that are copied into every building. Callers answer
 * questions and receive notices through the FrageMessage and InfoMessage events. Without a
 * subscriber, a notice is not shown and a question counts as confirmed. CreateGlobalKonto
 * validates first, then saves the template together with one copy per building in a single
 * transaction.
 */
using System;
using System.Collections.Generic;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Model;

namespace Lib.Tasks
{
  public class UmlagekontenHelper
  {
    public event EventHandler<FrageEventArgs> FrageMessage;
    public event EventHandler<InfomessageEventArgs> InfoMessage;
    private readonly Database _database;

    public UmlagekontenHelper(Database database)
    {
      _database = database;
    }

    /// <summary>
    /// Returns true only when the account was marked deleted. System accounts are refused. A
    /// template without GebäudeId asks for confirmation. A building account is refused while it has
    /// non-cancelled bookings and otherwise asks a stronger confirmation.
    /// </summary>
    public bool DeleteUmlagekonto(int id)
    {
      var man = new UmlagekontenManager(_database);
      // An unknown id returns false without any message.
      var konto = man.Select(id, false);
      if (konto == null)
        return false;
      if (konto.IsSystemKonto)
      {
        if (InfoMessage != null)
        {
          var args = new InfomessageEventArgs(
            "Beim gewählten Konto handelt es sich um ein zwingend erforderliches Systemkonto. Dieses Konto kann nicht gelöscht werden!",
            false)
          {
            Header = "Umlagekonto löschen"
          };
          InfoMessage?.Invoke(this, args);
        }

        return false;
      }
      if (konto.GebäudeId == null)
      {
        if (FrageMessage != null)
        {
          var args = new FrageEventArgs(
            "Durch das Löschen eines Standard - Umlagekontos wird nur die Kontenvorlage gelöscht! " +
            "Die entsprechenden Konten in den bestehenden Gebäuden bleiben erhalten. " +
            "Möchten Sie das Standard-Konto wirklich löschen?",
            "Standard-Umlagekonto löschen", false);
          // The handler sets args.Result; only an explicit No stops the deletion, and any other
          // answer lets it continue.
          FrageMessage(this, args);
          if (args.Result == MessageboxResult.No)
            return false;
        }
      }
      else
      {
        var man_b = new BuchungenManager(_database);
        bool bExists = man_b.EsGibtNichtStornierteBuchungenByKonto(BuchungskontoType.Umlagekonto, konto.Id);
        if (bExists)
        {
          if (InfoMessage != null)
          {
            var args = new InfomessageEventArgs(
              "Es sind noch Buchungen auf das Umlagekonto vorhanden. Damit das Umlagekonto gelöscht werden kann, ist es erforderlich, das Sie vorab alle Buchungen darauf im Bereich Buchen/Buchungen/Ausgaben stornieren.",
              false)
            {
              Header = "Umlagekonto löschen"
            };
            InfoMessage?.Invoke(this, args);
          }

          return false;
        }

        if (FrageMessage != null)
        {
          var args = new FrageEventArgs(
            "Durch das Löschen eines Umlagekontos gehen alle zugehörigen Buchungen verloren! Möchten Sie das Konto trotzdem löschen?",
            "Umlagekonto löschen", false);
          FrageMessage(this, args);
          if (args.Result == MessageboxResult.No)
            return false;
        }
      }

      // Deletion goes through the manager's Update with the Deleted state, not through a separate
      // delete call.
      konto.EditState = EditState.Deleted;
      man.Update(konto);
      return true;
    }

    public void CreateGlobalKonto(Umlagekonto konto)
    {
      // CheckGlobalKonto throws on invalid input instead of returning false, so the save runs only
      // when every rule passed.
      bool ok = CheckGlobalKonto(konto);
      if (ok)
        SaveGlobalKonto(konto);
    }

    private void SaveGlobalKonto(Umlagekonto konto)
    {
      // Joins a transaction the caller already opened; this method commits or rolls back only when
      // it began the transaction itself.
      var transActive = _database.TransactionIsOpen();
      if (!transActive)
        _database.BeginTransaction();

      try
      {
        var list = GetGlobaleKonten(konto);
        new UmlagekontenManager(_database).Update(list);

        if (!transActive)
          _database.Commit();
      }
      catch (Exception)
      {
        // The exception is passed on to the caller after rolling back a transaction opened here.
        if (!transActive)
          _database.Rollback();
        throw;
      }
    }

    public List<Umlagekonto> GetGlobaleKonten(Umlagekonto konto)
    {
      // Only an account still in the New state is accepted as a template.
      if (konto.EditState != EditState.New)
        throw new ApplicationException("EditState muss neu sein!");
      var list = new List<Umlagekonto>();
      // Changes the passed account itself into the template with no building; only the copies get
      // building ids.
      konto.GebäudeId = null;
      list.Add(konto);
      var gebäude = new GebäudenManager(_database).Select();
      var konten = new UmlagekontenManager(_database).Select();
      foreach (Gebäude geb in gebäude)
      {
        // A building that already has an account with this Nummer is skipped. With three
        // buildings, one of which already has it, the list holds the template and two clones.
        bool schonVorhanden = konten.Exists(x => x.GebäudeId == geb.Id
                                                 && x.Nummer == konto.Nummer);
        if (!schonVorhanden)
        {
          var clone = konto.GetClone();
          clone.GebäudeId = geb.Id;
          list.Add(clone);
        }
      }

      return list;
    }

    public bool CheckGlobalKonto(Umlagekonto konto)
    {
      // Each rule throws an ApplicationException carrying the text for the user and stops at the
      // first failure; the uniqueness check against the database comes last.
      if (string.IsNullOrEmpty(konto.Nummer))
        throw new ApplicationException("Bitte geben Sie eine Kontonummer für dieses Umlagekonto an.");
      if (string.IsNullOrEmpty(konto.Bezeichnung))
        throw new ApplicationException("Bitte geben Sie eine Bezeichnung für dieses Umlagekonto an.");
      if (konto.MwstTypId == null)
        throw new ApplicationException("Bitte geben Sie einen MwSt. Statz für dieses Umlagekonto an.");
      if (konto.UmlageschlüsselId1 == null && konto.UmlageschlüsselId2 == null)
        throw new ApplicationException("Bitte wählen Sie mindestens einen Umlageschlüssel für dieses Umlagekonto aus.");
      if (NummerExistiert(konto))
        throw new ApplicationException("Kontonummer muss eindeutig sein! Ein Umlagekonto mit dieser Nummer existiert bereits.");
      return true;
    }

    public bool NummerExistiert(Umlagekonto konto)
    {
      // Only global templates are compared, so a building account with the same Nummer does not
      // count as a clash.
      var list = new UmlagekontenManager(_database).SelectGlobaleKonten();
      var exists_list = list.FindAll(x => x.Nummer == konto.Nummer);
      return exists_list.Count > 0;
    }
  }
}
