/*
 * Backs a dialog where the user picks several addresses one after another from a list they can
 * search. The constructor loads once the sorted addresses with a bank account, minus the excluded
 * ones, and keeps them in _adressenAll. Each change of Suchtext filters that cached list again and
 * replaces the Adressen collection. Taking over an address raises the static AdresseAusgewählt
 * event, and the address is removed from the shown list only if a handler accepts it.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Extensions;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels.DataOverview;

namespace Lib.ViewModels
{
  /// <summary>
  /// ViewModel für die Mehrfachauswahl von Adressen
  /// </summary>
  public class AdressauswahlMultiViewModel : BaseViewModel
  {
    private readonly Database _database;

    private ObservableCollection<AdresseOverview> _adressen;
    private AdresseOverview _selectedAdresse;

    private readonly List<Adresse> _adressenAll;
    private string _suchtext;

    /// <summary>
    /// The event is static, so handlers are shared by every instance and stay registered until they
    /// are removed. A handler accepts an address by setting AdresseErfolgreichAusgewählt.
    /// </summary>
    public static EventHandler<AusgewählteAdresseEventArgs> AdresseAusgewählt;

    /// <summary>
    /// ViewModel kann eine Auswahlliste bekommen, die herausgefiltert wird
    /// </summary>
    /// <param name="ausgenommen"></param>
    public AdressauswahlMultiViewModel(List<Adresse> ausgenommen)
    {
      _database = Global.Database;
      _adressenAll = GetAdressen(ausgenommen);
      RefreshGrid();
    }

    private List<Adresse> GetAdressen(List<Adresse> ausgenommen)
    {
      AdressenManager adManager = new AdressenManager(_database);

      List<Adresse> adressen = adManager.SelectSortiertMitBankkonto();

      if (ausgenommen != null)
      {
        // Excluded addresses are matched by Id, not by reference.
        adressen = adressen.FindAll(x => !ausgenommen.Exists(a => a?.Id == x?.Id));
      }

      return adressen;
    }

    public void RefreshGrid()
    {
      // Always filters the full cached list, not the collection shown now.
      List<Adresse> tapList = AdressenManager.GetAdressenByPattern(_adressenAll, Suchtext);
      Adressen = new ObservableCollection<AdresseOverview>(AdresseOverview.GetList(tapList));
    }

    public string Suchtext
    {
      get => _suchtext;
      set
      {
        if (value == _suchtext) return;
        _suchtext = value;
        OnPropertyChanged(nameof(Suchtext));

        // Errors while filtering go to OnException, so the setter does not throw back into the
        // binding.
        try
        {
          RefreshGrid();
        }
        catch (Exception ex)
        {
          OnException(ex);
        }
      }
    }

    public ObservableCollection<AdresseOverview> Adressen
    {
      get => _adressen;
      set
      {
        if (Equals(value, _adressen)) return;
        _adressen = value;
        OnPropertyChanged(nameof(Adressen));
      }
    }

    public AdresseOverview SelectedAdresse
    {
      get => _selectedAdresse;
      set
      {
        if (Equals(value, _selectedAdresse)) return;
        _selectedAdresse = value;
        OnPropertyChanged(nameof(SelectedAdresse));
      }
    }

    /// <summary>
    /// löst das Event zur Adressenübernahme aus,
    /// der aufgerufene Handler kann noch checken ob zB Bankdaten gültig sind,
    /// wenn das so ist, wird die Adresse aus der List entfernt
    /// </summary>
    public void AdresseÜbernehmen(Adresse adr)
    {
      // Builds the event from SelectedAdresse, which must be set, or else this line throws.
      AusgewählteAdresseEventArgs args = new AusgewählteAdresseEventArgs(SelectedAdresse.Original);
      AdresseAusgewählt?.Invoke(this, args);

      if (args.AdresseErfolgreichAusgewählt)
      {
        if (Adressen == null)
          throw new NullReferenceException(nameof(Adressen));
        // Only the shown collection loses the address; _adressenAll still holds it, so a later
        // RefreshGrid lists it again.
        Adressen.Remove(SelectedAdresse);
      }
    }

    #region IDisposable

    public void Dispose()
    {

    }

    #endregion
  }
}
