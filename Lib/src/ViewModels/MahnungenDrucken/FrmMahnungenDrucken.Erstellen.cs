/*
 * Backs the dialog for printing dunning letters. On construction it reads the saved print options
 * from the global configuration, loads the active buildings and preselects one. Each property
 * setter raises a change notification only when the value actually changes. SaveEinstellungen
 * writes the five options back to the configuration; the building choice and AlleGebäude are never
 * written, so they start fresh each time the dialog opens.
 */
using System.Collections.Generic;
using Lib;
using Lib.Annotations;
using Lib.Config;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;

namespace Lib.ViewModels.MahnungenDrucken
{
  public class MahnungendruckenViewModel : BaseViewModel
  {
    private bool _alleGebäude;
    private List<GebäudeViewModel> _gebäuden;
    private bool _archivieren;
    private bool _übersichtslisteErstellen;
    private bool _eigentümerDrucken;
    private bool _mieterDrucken;
    private GebäudeViewModel _selectedGebäude;
    private MahnungenDruckAuswahl _mahnungenDruckAuswahl;

    /// <param name="gebäudeId">Setzt das gewünschte Gebäude.</param>
    public MahnungendruckenViewModel( int? gebäudeId )
    {
      // All state is set up before the constructor returns, so bindings see loaded values from the
      // start.
      Ini( gebäudeId );
    }

    public bool AlleGebäude
    {
      get { return _alleGebäude; }
      set
      {
        if (value == _alleGebäude)
          return;

        _alleGebäude = value;
        OnPropertyChanged( nameof(AlleGebäude) );
      }
    }

    public MahnungenDruckAuswahl MahnungenDruckAuswahl
    {
      get { return _mahnungenDruckAuswahl; }
      set
      {
        if (value == _mahnungenDruckAuswahl)
          return;

        _mahnungenDruckAuswahl = value;
        OnPropertyChanged( nameof(MahnungenDruckAuswahl) );
      }
    }

    public bool MieterDrucken
    {
      get { return _mieterDrucken; }
      set
      {
        if (value == _mieterDrucken)
          return;

        _mieterDrucken = value;
        OnPropertyChanged( nameof(MieterDrucken) );
      }
    }

    public bool EigentümerDrucken
    {
      get { return _eigentümerDrucken; }
      set
      {
        if (value == _eigentümerDrucken)
          return;

        _eigentümerDrucken = value;
        OnPropertyChanged( nameof(EigentümerDrucken) );
      }
    }

    public bool ÜbersichtslisteErstellen
    {
      get { return _übersichtslisteErstellen; }
      set
      {
        if (value == _übersichtslisteErstellen)
          return;

        _übersichtslisteErstellen = value;
        OnPropertyChanged( nameof(ÜbersichtslisteErstellen) );
      }
    }

    public bool Archivieren
    {
      get { return _archivieren; }
      set
      {
        if (value == _archivieren)
          return;

        _archivieren = value;
        OnPropertyChanged( nameof(Archivieren) );
      }
    }

    public List<GebäudeViewModel> Gebäuden
    {
      get { return _gebäuden; }
      set
      {
        // Equals on lists compares references, so assigning a new list with the same contents
        // still raises a notification.
        if (Equals( value, _gebäuden ))
          return;
        _gebäuden = value;
        OnPropertyChanged( nameof(Gebäuden) );
      }
    }

    public GebäudeViewModel SelectedGebäude
    {
      get { return _selectedGebäude; }
      set
      {
        if (Equals( value, _selectedGebäude ))
          return;
        _selectedGebäude = value;
        OnPropertyChanged( nameof(SelectedGebäude) );
      }
    }

    private void Ini( int? gebäudeId )
    {
      // Always starts false because the all-buildings choice is not kept in the configuration.
      AlleGebäude = false;
      ConfigManager k = Global.Konfig;
      MahnungenDruckAuswahl = k.MahnungenDruckAuswahl;
      MieterDrucken = k.MahnungenMieterDrucken;
      EigentümerDrucken = k.MahnungenEigentümerDrucken;
      ÜbersichtslisteErstellen = k.MahnungenÜbersichtErstellen;
      Archivieren = k.MahnungenArchivieren;

      DB.Database dba = Global.Database;
      GebäudenManager gebäudeManager = new GebäudenManager( dba );
      // Only active buildings are offered, in the order the manager returns them, so an inactive
      // building can never be preselected.
      List<Gebäude> list = gebäudeManager.SelectSortiertAktive();
      Gebäuden = GebäudeViewModel.GetList( list );

      // Without an id the first active building is preselected, or none when there is none. With
      // an id that is not among the active buildings, Find leaves the selection null.
      if (gebäudeId.HasValue)
        SelectedGebäude = Gebäuden.Find( x => x != null && x.Id == gebäudeId.Value );
      else
        SelectedGebäude = Gebäuden.Count > 0 ? Gebäuden[0] : null;
    }

    public void SaveEinstellungen()
    {
      ConfigManager k = Global.Konfig;
      // Assigns the current dialog values to Global.Konfig; this mirrors the reads in Ini, so the
      // same five options come back on the next open.
      k.MahnungenDruckAuswahl = MahnungenDruckAuswahl;
      k.MahnungenMieterDrucken = MieterDrucken;
      k.MahnungenEigentümerDrucken = EigentümerDrucken;
      k.MahnungenÜbersichtErstellen = ÜbersichtslisteErstellen;
      k.MahnungenArchivieren = Archivieren;
    }
  }
}
