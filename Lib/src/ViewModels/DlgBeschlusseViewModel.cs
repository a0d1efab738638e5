/*
 * Backs a selection dialog that lists the Beschlüsse of one building. On start it loads the active
 * buildings and preselects one. Choosing a building loads its Beschlüsse, sorted, into an
 * observable list. The view model subscribes to the static Inserted and Updated events of
 * BeschlusseManager to keep the list current, so Dispose must be called to unsubscribe. Löschen
 * deletes the current Beschluss and removes it from the list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using System;
using System.Linq;

namespace Lib.ViewModels
{
  /// <summary>
  /// ViewModel für den Dialog zur Bearbeitung der Beschlüsse
  /// </summary>
  /// <remarks>
  /// Das ist für die darunterliegenden Dialoge die Selektionsmaske
  /// </remarks>
  public class DlgBeschlusseViewModel : BaseViewModel
  {
    private readonly Database _database;

    private GebäudeViewModel _gebäude;
    private List<GebäudeViewModel> _gebäuden;
    private ObservableCollection<Beschluss> _beschlüsse;
    private Beschluss _beschluss;
    private Object[] _beschlusseSelected;  

    public DlgBeschlusseViewModel()
    {
      _database = Global.Database;
      Ini();
      AddEvents();
    }

    private void Ini()
    {
      FillGebäuden();

      if (Gebäuden != null)
      {
        // A single building is chosen even when Global.GebäudeId points elsewhere. Setting Gebäude
        // loads its list through the setter.
        if (Gebäuden.Count == 1)          // bei nur 1 Gebäude
        {
          Gebäude = Gebäuden[0];
        }
        else if (Global.GebäudeId.HasValue)     // das anzuzeigende Gebäude vorbelegen
        {
          // The global building is chosen only if it is among the active buildings loaded.
          GebäudeViewModel gvm = Gebäuden.Find(x => x != null && x.Id == Global.GebäudeId);
          if (gvm != null)
            Gebäude = gvm;
        }
      }
    }

    /// <summary>
    /// löscht den aktuellen Beschluss auch im Model
    /// </summary>
    public void Löschen()
    {
      if (Beschluss == null)
        throw new NullReferenceException(nameof(Beschluss));

      if (Beschlüsse == null)
        throw new NullReferenceException(nameof(Beschlüsse));

      // The deletion is passed to the manager as an Update with EditState.Deleted, and only then
      // is the entry removed from the shown list.
      Beschluss.EditState = EditState.Deleted;
      new BeschlusseManager(_database).Update(Beschluss);
      Beschlüsse.Remove(Beschluss);
    }

    #region IDisposable

    public void Dispose()
    {
      // The manager's events are static and keep a reference to this instance, so without this the
      // handlers would go on running after the dialog closes.
      RemoveEvents();
    }

    #endregion


    /// <summary>
    /// Never returns null: with no selection, the list is empty, and entries that are not a
    /// Beschluss are skipped.
    /// </summary>
    [NotNull]
    public List<Beschluss> GetSelektierteBeschlusse()
    {
      var selection = new List<Beschluss>();

      var beschplüsse = BeschlusseSelected;

      if (beschplüsse != null && beschplüsse.Length > 0)
      {
        foreach (var objekt in beschplüsse)
        {
          if (objekt is Beschluss besch)
            selection.Add(besch);
        }
      }

      return selection;
    }

    #region Properties
    
    /// <summary>
    /// ob der Button zum Bearbeiten verwendet werden kann
    /// </summary>
    public bool BearbeitenEnabled
    {
      get => Beschluss != null;
    }

    public List<GebäudeViewModel> Gebäuden
    {
      get => _gebäuden;
      set
      {
        if (Equals(value, _gebäuden)) return;
        _gebäuden = value;
        OnPropertyChanged(nameof(Gebäuden));
      }
    }

    public GebäudeViewModel Gebäude
    {
      get => _gebäude;
      set
      {
        if (Equals(value, _gebäude)) return;
        _gebäude = value;
        OnPropertyChanged(nameof(Gebäude));

        // Each change of building loads the list again from the database.
        FillBeschlusse();
      }
    }

    /// <summary>
    /// die Liste der zur Zeit angezeigten Beschlüsse
    /// </summary>
    public ObservableCollection<Beschluss> Beschlüsse
    {
      get => _beschlüsse;
      set
      {
        if (Equals(value, _beschlüsse)) return;
        _beschlüsse = value;
        OnPropertyChanged(nameof(Beschlüsse));
      }
    }

    /// <summary>
    /// der aktuell selektierte Beschluss
    /// </summary>
    public Beschluss Beschluss
    {
      get => _beschluss;
      set
      {
        if (Equals(value, _beschluss)) return;
        _beschluss = value;
        OnPropertyChanged(nameof(Beschluss));
        OnPropertyChanged(nameof(BearbeitenEnabled));
      }
    }
    /// <summary>
    /// Liste MultiSelection der Beschlüsse
    /// </summary>
    public object[] BeschlusseSelected
    {
      get => _beschlusseSelected;
      set
      {
        if (Equals(value, _beschlusseSelected)) return;
        _beschlusseSelected = value;
        OnPropertyChanged(nameof(BeschlusseSelected));
      }
    }


    #endregion // Properties


    #region Events

    /// <summary>
    /// registriert die Events vom BeschlusseManager
    /// </summary>
    private void AddEvents()
    {
      BeschlusseManager.Inserted += BeschlusseManager_Inserted;
      BeschlusseManager.Updated += BeschlusseManager_Updated;
    }

    /// <summary>
    /// entfernt sich von den Events
    /// </summary>
    private void RemoveEvents()
    {
      BeschlusseManager.Inserted -= BeschlusseManager_Inserted;
      BeschlusseManager.Updated -= BeschlusseManager_Updated;
    }

    private void BeschlusseManager_Updated(object sender, System.EventArgs e)
    {
      // An updated Beschluss replaces the entry with the same Id through the indexer, so the
      // ObservableCollection reports a replace to the view. Ids that are not in the list are
      // ignored.
      if (sender is Beschluss besch &&
          Beschlüsse != null)
      {
        Beschluss found = Beschlüsse.FirstOrDefault(x => x != null && x.Id == besch.Id);         // findet den angepassten Beschluss
        if (found != null)
        {
          int ind = Beschlüsse.IndexOf(found);                                                   // dessen Index
          Beschlüsse[ind] = besch;                                                               // und den Eintrag mit den neuen Daten versorgen
        }
      }
    }

    private void BeschlusseManager_Inserted(object sender, System.EventArgs e)
    {
      if (sender is Beschluss besch)
      {
        // Nothing is added while no building is chosen, since the list is then null.
        Beschlüsse?.Add(besch);
      }
    }

    #endregion // Events


    #region Methods

    private void FillGebäuden()
    {
      // Only active buildings are offered.
      List<GebäudeViewModel> gebäuden = GebäudeViewModel.GetList(new GebäudenManager(_database).SelectSortiertAktive());
      Gebäuden = gebäuden;
    }

    /// <summary>
    /// befüllt die Beschlüsse des gewählten Gebäudes
    /// </summary>
    private void FillBeschlusse()
    {
      try
      {
        if (Gebäude != null)
        {
          List<Beschluss> beschlüsse =
            new BeschlusseManager(_database).SelectByGebäude(Gebäude.Id);

          // Sorted with the default comparison of Beschluss.
          beschlüsse.Sort();

          Beschlüsse = new ObservableCollection<Beschluss>(beschlüsse);
        }
        else
        {
          // With no building the list is null, which Löschen and the event handlers check.
          Beschlüsse = null;
        }
      }
      catch (Exception ex)
      {
        // Load errors go to OnException, and the list shown before is kept.
        OnException(ex);
      }  
    }


    #endregion // Methods
  }
}
