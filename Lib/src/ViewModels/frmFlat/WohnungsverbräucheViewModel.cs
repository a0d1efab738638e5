/*
 * Edits the consumption values of one flat for each flat-related allocation key of a building.
 * SetData loads the rows, and SelectData pairs every key with the flat's stored consumption or a
 * new empty one inside a WohnungsverbrauchView. Saving has two parts: renamed keys are validated
 * and written by SaveUmlageschlüssel, and consumption changes are picked by GetChanges, which
 * deletes rows that became zero and writes the other edited rows. Every manager uses the Database
 * captured at construction. A key inserted elsewhere triggers SaveUndReload, and deleting a key
 * needs a selection, no Umlagekonto using it and a confirmation through LöschMessage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.frmFlat
{
  public class WohnungsverbräucheViewModel : BaseViewModel
  {
    private int _wohnungId;

    private ObservableCollection<WohnungsverbrauchView> _verbräuche;

    private WohnungsverbrauchView _selectedVerbrauch;

    public Database Database { get; }

    public int GebäudeId { get; private set; }

    public WohnungsverbräucheViewModel()
    {
      // Captured once; later reads of Global.Database do not affect this view model.
      Database = Global.Database;

      AddEvents();
    }

    private void AddEvents()
    {
      UmlageschlüsselManager.Inserted += UmlageschlüsselManager_Inserted;
    }

    private void RemoveEvents()
    {
      UmlageschlüsselManager.Inserted -= UmlageschlüsselManager_Inserted;
    }

    private void UmlageschlüsselManager_Inserted(object sender, EventArgs e)
    {
      // Pending edits are saved before the reload so the new key's row appears without losing
      // them.
      SaveUndReload();
    }

    public void SetData(int gebäudeId, int wohnungId)
    {
      GebäudeId = gebäudeId;
      _wohnungId = wohnungId;

      // Must be called before DataChanged, SaveData, SetWohnungId and the other members that throw
      // while _verbräuche is null.
      LoadData();
    }

    public void SetWohnungId(int wohnungId)
    {
      _wohnungId = wohnungId;

      if (_verbräuche == null)
        throw new NullReferenceException("_verbräuche");
      
      // Only the Original records are retargeted; the list is not reloaded and each row keeps its
      // EditState.
      foreach (WohnungsverbrauchView verbraucheView in _verbräuche.ToList().Where(x => x != null))
      {
        verbraucheView.Original.WohnungId = wohnungId;
      }
    }

    /// <summary>
    /// Gibt es ungespeicherte Änderungen für diese Wohnung?
    /// </summary>
    public bool DataChanged()
    {
      // GetChanges sets EditState on zero rows, so even this check marks them Deleted.
      List<WohnungVerbrauch> changes = GetChanges();
      List<WohnungsverbrauchView> umlageschlüsselChanges = GetChangesUmlageschlüssel();

      return changes.Count > 0 || umlageschlüsselChanges.Count > 0;
    }

    public bool SaveData()
    {
      bool saved = false;

      // Keys are saved first; an invalid key throws before any consumption is written, and the
      // return value only reports consumption writes.
      SaveUmlageschlüssel();

      List<WohnungVerbrauch> changes = GetChanges();
      if (changes.Count > 0)
      {
        new WohnungverbrauchManager(Database).Update(changes);
        saved = true;
      }

      return saved;
    }

    public void SaveUndReload()
    {
      SaveData();
      LoadData();
    }

    public void SchlüsselLöschen()
    {
      if (SelectedVerbrauch == null)
      {
        throw new ApplicationException("Wählen Sie bitte ein Schlüssel!");        
      }
      else if (SchlüsselWirdBenutzt())
      {
        throw new ApplicationException("Der Schlüssel kann nicht gelöscht werden, weil er in mindestens einem Umlagekonto noch als Umlageschlüssel verwendet wird!");
      }
      else if (Löschen())
      {
        // Pending edits are stored first, then the key is written as Deleted and the reload drops
        // its row.
        SaveData();
        if (SelectedVerbrauch == null)
          throw new NullReferenceException("SelectedVerbrauch");
        SelectedVerbrauch.Umlageschlüssel.EditState = EditState.Deleted;
        new UmlageschlüsselManager(Database).Update(SelectedVerbrauch.Umlageschlüssel);
        LoadData();
      }
    }

    [NotNull]
    public static List<WohnungVerbrauch> GetChanges([NotNull] List<WohnungVerbrauch> origs)
    {
      var changes = new List<WohnungVerbrauch>();

      // Erst die leeren löschen, die schon in der DB waren
      // Dann die interessanten speichern
      List<WohnungVerbrauch> actChanges = origs.FindAll(x => x != null && x.Verbrauch.Equals(0.0) && x.EditState != EditState.New);
      foreach (WohnungVerbrauch change in actChanges)
      {
        change.EditState = EditState.Deleted;
        changes.Add(change);
      }
      actChanges = origs.FindAll(x => x != null && !x.Verbrauch.Equals(0.0) && x.EditState != EditState.Unchanged);
      changes.AddRange(actChanges);

      return changes;
    }

    public void SaveUmlageschlüssel()
    {
      List<WohnungsverbrauchView> changes = GetChangesUmlageschlüssel();
      // Every modified key is saved in this call.
      foreach (WohnungsverbrauchView view in changes.Where(x => x != null))
      {
        // The first invalid key gets its old name back, is reset to Unchanged and throws; keys
        // before it are already saved and keys after it stay Modified.
        string mess = UmlageschlüsselIstOk(view.Umlageschlüssel);
        if (mess != null)
        {
          view.Bezeichnung = view.OrigBezeichnung;
          view.Umlageschlüssel.EditState = EditState.Unchanged;
          throw new ApplicationException(mess);
        }
        new UmlageschlüsselManager(Database).Update(view.Umlageschlüssel);
        // Reset so the next GetChangesUmlageschlüssel does not pick this key up again.
        view.Umlageschlüssel.EditState = EditState.Unchanged;
      }
    }

    public void Dispose()
    {
      RemoveEvents();
    }

    public ObservableCollection<WohnungsverbrauchView> Verbräuche
    {
      get => _verbräuche;
      private set
      {
        if (Equals(value, _verbräuche))
          return;
        _verbräuche = value;
        OnPropertyChanged();
      }
    }

    public WohnungsverbrauchView SelectedVerbrauch
    {
      get => _selectedVerbrauch;
      set
      {
        if (Equals(value, _selectedVerbrauch))
          return;
        _selectedVerbrauch = value;
        OnPropertyChanged();
      }
    }

    [NotNull]
    private List<WohnungVerbrauch> GetChanges()
    {
      if (_verbräuche == null)
        throw new NullReferenceException("_verbräuche");
      // The views are reduced to their Original consumption records, null views skipped.
      return GetChanges(_verbräuche.ToList().Where(x => x != null).Select(x => x.Original).ToList());
    }

    [NotNull]
    private List<WohnungsverbrauchView> GetChangesUmlageschlüssel()
    {
      if (_verbräuche == null)
        throw new NullReferenceException("_verbräuche");
      // Only renamed keys count; the consumption state is checked separately by GetChanges.
      return _verbräuche.ToList().FindAll(x => x != null && x.Umlageschlüssel.EditState == EditState.Modified);
    }

    private string UmlageschlüsselIstOk([NotNull] Umlageschlüssel key)
    {
      if (string.IsNullOrEmpty(key.Bezeichnung))
      {
        return "Bezeichnung darf nicht leer sein!";
      }
      if (UmlageschlüsselMitBezeichnungExistiert(key))
      {
        return "Es existiert schon ein Umlageschlüssel mit der Bezeichnung='" + key.Bezeichnung + "'";
      }
      return null;
    }

    private bool UmlageschlüsselMitBezeichnungExistiert([NotNull] Umlageschlüssel key)
    {
      // Uniqueness is checked over all flat-related keys from Select(), not only this building's,
      // with the key itself excluded by Id.
      return new UmlageschlüsselManager(Database).Select().FindAll(x => x != null && x.Verbrauchsart == Verbrauchsart.Wohnungsbezogen && x.Bezeichnung == key.Bezeichnung && x.Id != key.Id).Count > 0;
    }

    private void LoadData()
    {
      Verbräuche = new ObservableCollection<WohnungsverbrauchView>(SelectData());
    }

    /// <summary>
    /// Wohnungsbezogene Umlageschlüssel mit den erfassten Verbräuchen dieser Wohnung
    /// </summary>
    /// <returns></returns>
    [NotNull]
    private List<WohnungsverbrauchView> SelectData()
    {
      var liste = new List<WohnungsverbrauchView>();
      // System keys and keys of other consumption types are left out; Sort uses the key type's own
      // ordering.
      var umlageschlüssel = new UmlageschlüsselManager(Database).SelectByGebäude(GebäudeId).FindAll(x => x != null && x.Verbrauchsart == Verbrauchsart.Wohnungsbezogen && !x.IstSystem);
      umlageschlüssel.Sort();

      // Jetzt alle Verbräuche der Wohnung abholen
      List<WohnungVerbrauch> verbräuche = new WohnungverbrauchManager(Database).SelectByWohnung(_wohnungId);

      // Jetzt werden alle Umlageschlüssel abgegangen
      // und der passende Verbrauch gesucht.
      foreach (Umlageschlüssel key in umlageschlüssel)
      {
        WohnungVerbrauch verbrauch = verbräuche.Find(x => x != null && x.UmlageschlüsselId == key.Id);
        if (verbrauch == null)
        {
          // Keys without a stored consumption get a fresh record bound to this key and flat, so
          // every key has a row; GetChanges decides whether it is ever written.
          verbrauch = new WohnungVerbrauch {
            UmlageschlüsselId = key.Id,
            WohnungId = _wohnungId
          };
        }
        liste.Add(new WohnungsverbrauchView(verbrauch, key));
      }

      return liste;
    }

    private bool SchlüsselWirdBenutzt()
    {
      if (SelectedVerbrauch != null)
      {
        Umlageschlüssel umlageschlüssel = SelectedVerbrauch.Umlageschlüssel;
        // A key counts as used when either of an Umlagekonto's two key slots refers to it.
        return new UmlagekontenManager(Database).Select().FindAll(x => x != null && ((x.UmlageschlüsselId1 == umlageschlüssel.Id) || (x.UmlageschlüsselId2 == umlageschlüssel.Id))).Count > 0;
      }
      return false;
    }

    private bool Löschen()
    {
      MessageboxResult result = MessageboxResult.None;
      if (LöschMessage != null)
      {
        if (SelectedVerbrauch == null)
          throw new NullReferenceException("SelectedVerbrauch");
        FrageEventArgs e = new FrageEventArgs("Soll der Schlüssel " + SelectedVerbrauch.Bezeichnung + " wirklich aus allen Wohnungen gelöscht werden?");
        LöschMessage(this, e);
        result = e.Result;
      }
      // With no subscriber the result stays None, so the deletion proceeds without asking.
      return result == MessageboxResult.Yes || result == MessageboxResult.None;
    }

    /// <summary>
    /// Subscribers answer the question by setting Result on the passed FrageEventArgs.
    /// </summary>
    public event EventHandler<FrageEventArgs> LöschMessage;
  }
}
