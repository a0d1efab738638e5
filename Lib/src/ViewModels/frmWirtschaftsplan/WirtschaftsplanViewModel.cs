/*
 * Drives the economic-plan form: it lists the active buildings, loads the selected building's
 * allocation accounts into a grid, and saves the accounts the user edited. Ini must run after
 * construction. It reads the rounding options from configuration, fills the building list and
 * selects a default building, which loads the grid, and then loads the report and its files for
 * the chosen plan type. Switching buildings while edits are unsaved raises MyFrageMessage to ask
 * whether to save. A refused switch stays pending until SetGebäudeZurück restores the previous
 * building. Dispose writes the rounding options back to configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Annotations;
using Lib.Config;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Model;
using Lib.Optionen;

namespace Lib.ViewModels.frmWirtschaftsplan;

public class WirtschaftsplanViewModel : BaseViewModel
{
    public event EventHandler<FrageEventArgs>? MyFrageMessage;

    private readonly Database _database;
    /// <summary>
    /// Holds the building to return to after a refused switch.
    /// </summary>
    private Gebäude? _vorGebäude;
    /// <summary>
    /// All accounts of the current building, unfiltered. The grid may show only a subset, but
    /// DataChanged and SaveData work on this full list.
    /// </summary>
    private List<Umlagekonto>? _umlagekonten;
    private ObservableCollection<Gebäude>? _gebäuden;
    private Gebäude? _gebäude;
    private bool _nullwerteAusblenden;
    private ObservableCollection<UmlagekontoViewModel>? _umlagekonten1;
    private bool _istEinzelwirtschaftsplan;
    private bool _druckGesamt;
    private Rundungstyp _rundungstyp;
    private Rundungszahl _rundungszahl;
    private ObservableCollection<ReportFile>? _reportFiles;
    private ReportFile? _reportFile;
    private bool _archivieren;

    public WirtschaftsplanViewModel()
    {
        _database = Global.Database;

        // These defaults last only until Ini, where LoadOptionen overwrites the rounding values
        // from configuration.
        DruckGesamt = true;
        Rundungszahl = Rundungszahl.Eins;
    }

    public void Ini()
    {
        LoadOptionen();
        FillGebäuden();
        // Called directly because the IstEinzelwirtschaftsplan setter returns early while the
        // value stays false, so the report would otherwise never load.
        IstEinzelwirtschaftsplanChanged();
    }

    public void SetGebäudeId(int gebäudeId)
    {
        // Ids that are not in the list are ignored. Otherwise the assignment goes through the
        // Gebäude setter, so unsaved edits still prompt.
        Gebäude? g = Gebäuden?.FirstOrDefault(x => x.Id == gebäudeId);

        if (g != null)
        {
            Gebäude = g;
        }
    }

    public void SaveReportFile()
    {
        if (Report != null && ReportFile != null)
        {
            Report.ReportfileId = ReportFile.Id;

            // The report is written only when its edit state is no longer Unchanged.
            if (Report.EditState != EditState.Unchanged)
            {
                new ReportManager(_database).Update(Report);
            }
        }
    }

    public void Dispose()
    {
        SaveOptionen();
    }

    public bool Archivieren
    {
        get => _archivieren;
        set
        {
            if (value == _archivieren) 
                return;
            
            _archivieren = value;
            OnPropertyChanged(nameof(Archivieren));
        }
    }

    public Report? Report { get; private set; }

    public ObservableCollection<Gebäude>? Gebäuden
    {
        get => _gebäuden;
        set
        {
            if (Equals(value, _gebäuden))
                return;

            _gebäuden = value;
            OnPropertyChanged(nameof(Gebäuden));
        }
    }

    public Gebäude? Gebäude
    {
        get => _gebäude;
        set
        {
            // Second step of a refused switch: SetGebäudeZurück assigns the previous building,
            // which is stored and announced without reloading the grid, so the unsaved edits
            // remain.
            if (GebäudeAuswahlZurück)
            {
                GebäudeAuswahlZurück = false;
                _gebäude = value;
                OnPropertyChanged(nameof(Gebäude));
            }
            else
            {
                if (Equals(value, _gebäude))
                    return;

                GebäudeAuswahlZurück = false;

                // ChangingErlaubt may prompt and save. The grid is reloaded for the new building
                // only when the switch is allowed.
                if (ChangingErlaubt())
                {
                    _gebäude = value;
                    OnPropertyChanged(nameof(Gebäude));
                    GebäudeChanged();
                }
                else
                {
                    // On refusal the new value is still stored and announced. The flag and
                    // _vorGebäude let SetGebäudeZurück put the old building back.
                    GebäudeAuswahlZurück = true;
                    _vorGebäude = _gebäude;
                    _gebäude = value;
                    OnPropertyChanged(nameof(Gebäude));
                }
            }
        }
    }

    /// <summary>
    /// True between a refused switch and the SetGebäudeZurück call that undoes it.
    /// </summary>
    public bool GebäudeAuswahlZurück { get; private set; }

    public ObservableCollection<UmlagekontoViewModel>? Umlagekonten
    {
        get => _umlagekonten1;
        set
        {
            if (Equals(value, _umlagekonten1))
                return;

            _umlagekonten1 = value;
            OnPropertyChanged(nameof(Umlagekonten));
        }
    }

    public bool NullwerteAusblenden
    {
        get => _nullwerteAusblenden;
        set
        {
            if (value == _nullwerteAusblenden) 
                return;
            
            _nullwerteAusblenden = value;
            OnPropertyChanged(nameof(NullwerteAusblenden));
            NullwerteAusblendenChanged();
        }
    }

    public bool IstEinzelwirtschaftsplan
    {
        get => _istEinzelwirtschaftsplan;
        set
        {
            if (value == _istEinzelwirtschaftsplan) 
                return;
            
            _istEinzelwirtschaftsplan = value;
            OnPropertyChanged(nameof(IstEinzelwirtschaftsplan));
            IstEinzelwirtschaftsplanChanged();
        }
    }

    public bool DruckGesamt
    {
        get => _druckGesamt;
        set
        {
            if (value == _druckGesamt) 
                return;

            _druckGesamt = value;
            OnPropertyChanged(nameof(DruckGesamt));
        }
    }

    public Rundungstyp Rundungstyp
    {
        get => _rundungstyp;
        set
        {
            if (value == _rundungstyp) 
                return;

            _rundungstyp = value;
            OnPropertyChanged(nameof(Rundungstyp));
            // RundungszahlVisible is derived from Rundungstyp, so its change is announced here as
            // well.
            OnPropertyChanged(nameof(RundungszahlVisible));
        }
    }

    public bool RundungszahlVisible => Rundungstyp != Rundungstyp.NichtRunden;

    public Rundungszahl Rundungszahl
    {
        get => _rundungszahl;
        set 
        {
            if (value == _rundungszahl) 
                return;

            _rundungszahl = value;
            OnPropertyChanged(nameof(Rundungszahl));
        }
    }

    public ObservableCollection<ReportFile>? ReportFiles
    {
        get => _reportFiles;
        set 
        {
            if (Equals(value, _reportFiles)) 
                return;

            _reportFiles = value;
            OnPropertyChanged(nameof(ReportFiles));
        }
    }

    public ReportFile? ReportFile
    {
        get => _reportFile;
        set 
        {
            if (Equals(value, _reportFile)) 
                return;
            
            _reportFile = value;
            OnPropertyChanged(nameof(ReportFile));
        }
    }

    private void IstEinzelwirtschaftsplanChanged()
    {
        try
        {
            string name = IstEinzelwirtschaftsplan ? "Einzelwirtschaftsplan" : "Wirtschaftsplan";

            // The report name follows the plan type. A missing report throws, and that exception
            // goes to OnException like any other failure in this method.
            Report = new ReportManager(_database).SelectByName(name, true);

            if (Report == null)
            {
                throw new NullReferenceException(nameof(Report));
            }

            List<ReportFile> list = new ReportfileManager(_database).SelectByReport(Report.Id);

            ReportFiles = new ObservableCollection<ReportFile>(list);

            // Preselects the file the report already points to, or null when none matches.
            ReportFile = ReportFiles.FirstOrDefault(x => x != null && x.Id == Report.ReportfileId);
        }
        catch (Exception exception)
        {
            OnException(exception);
        }
    }

    private void NullwerteAusblendenChanged()
    {
        // Only reapplies the filter to the cached accounts without reading the database, so
        // unsaved edits remain.
        FillGrid(false);
    }

    /// <summary>
    /// Allows the switch when nothing has changed. With changes and a listener attached, Cancel
    /// refuses the switch, Yes saves without refilling the grid, and any other answer lets the
    /// switch go ahead, after which the reload drops the edits. With no listener the switch is
    /// allowed and the edits are dropped the same way. Any exception refuses the switch.
    /// </summary>
    private bool ChangingErlaubt()
    {
        bool erlaubt = true;

        try
        {
            if (DataChanged())
            {
                string message = "Wirtschaftsplan für das aktuelle Gebäude wurde geändert. Sollen die Änderungen gespeichert werden?";

                if (MyFrageMessage != null)
                {
                    FrageEventArgs e = new(message, "Änderungen speichern", false)
                    {
                        MitCancel = true
                    };

                    MyFrageMessage(this, e);

                    if (e.Result == MessageboxResult.Cancel)
                    {
                        erlaubt = false;
                    }
                    else if (e.Result == MessageboxResult.Yes)
                    {
                        // No refill here, because the setter reloads the grid for the new building
                        // right after this returns.
                        SaveData(false);
                    }
                }
            }
        }
        catch (Exception exception)
        {
            OnException(exception);
            erlaubt = false;
        }

        return erlaubt;
    }

    private void GebäudeChanged()
    {
        try
        {
            FillGrid(true);
        }
        catch (Exception exception)
        {
            OnException(exception);
        }
    }

    private void FillGrid(bool fromDatabase)
    {
        if (Gebäude != null)
        {
            // The database is read when asked for or when nothing is cached yet; otherwise only
            // the filter is reapplied.
            if (fromDatabase || _umlagekonten == null)
            {
                _umlagekonten = new UmlagekontenManager(_database).SelectByGebäude(Gebäude.Id);
                // Sorted by Umlagekonto's default comparison before GetList moves the sub-accounts
                // behind the heating account.
                _umlagekonten.Sort();
            }

            List<Umlagekonto> l;

            if (NullwerteAusblenden)
            {
                // Accounts with WpLeer set are hidden from the grid but stay in _umlagekonten.
                l = _umlagekonten.FindAll(x => x != null && !x.WpLeer);
            }
            else
            {
                l = _umlagekonten;
            }

            // The view models wrap the cached objects, so grid edits change _umlagekonten directly
            // and are seen by DataChanged.
            Umlagekonten = new ObservableCollection<UmlagekontoViewModel>(UmlagekontoViewModel.GetList(l));
        }
    }

    public bool DataChanged()
    {
        // Returns false until some building has loaded accounts.
        if (_umlagekonten != null)
        {
            return _umlagekonten.Exists(x => x != null && x.EditState != EditState.Unchanged);
        }
        return false;
    }

    /// <summary>
    /// Throws when no accounts were loaded. Only rows that are not Unchanged go to the manager.
    /// With mitFill set, the accounts are then reloaded from the database, so the grid shows the
    /// stored state.
    /// </summary>
    public void SaveData(bool mitFill)
    {
        if (_umlagekonten == null)
        {
            throw new NullReferenceException(nameof(_umlagekonten));
        }

        List<Umlagekonto> l = _umlagekonten.FindAll(x => x != null && x.EditState != EditState.Unchanged);
        new UmlagekontenManager(_database).Update(l);

        if (mitFill)
        {
            FillGrid(true);
        }
    }

    private void FillGebäuden()
    {
        List<Gebäude> list = new GebäudenManager(_database).SelectSortiertAktive();

        if (list.Count == 0)
        {
            throw new ApplicationException("Es gibt keine Gebäuden. Bearbeitung ist nicht möglich!");
        }

        Gebäuden = new ObservableCollection<Gebäude>(list);

        // This assignment runs through the Gebäude setter, which loads the grid. If the default id
        // is not among the active buildings, no building is selected.
        Gebäude = Gebäuden.FirstOrDefault(x => x != null && x.Id == GetDefaultGebäudeId());
    }

    /// <summary>
    /// Uses the globally set building id when there is one; otherwise the first listed building.
    /// </summary>
    private int GetDefaultGebäudeId()
    {
        if (Global.GebäudeId.HasValue)
        {
            return Global.GebäudeId.Value;
        }
        if (Gebäuden == null)
        {
            throw new NullReferenceException(nameof(Gebäuden));
        }
        if (Gebäuden.Count == 0 || Gebäuden[0] == null)
        {
            throw new NullReferenceException("Gebäuden.Count == 0 || Gebäuden[0] == null");
        }
        return Gebäuden[0].Id;
    }

    /// <summary>
    /// Acts only after a refused switch. The reassignment takes the setter's first branch, which
    /// clears the flag.
    /// </summary>
    public void SetGebäudeZurück()
    {
        if (GebäudeAuswahlZurück)
        {
            Gebäude = _vorGebäude;
        }
    }

    private void LoadOptionen()
    {
        ConfigManager konfig = Global.Konfig;

        Rundungstyp = konfig.WirtschaftsplanRundungstyp;
        Rundungszahl = konfig.WirtschaftsplanRundungszahl;
    }

    public void SaveOptionen()
    {
        ConfigManager konfig = Global.Konfig;

        konfig.WirtschaftsplanRundungstyp = Rundungstyp;
        konfig.WirtschaftsplanRundungszahl = Rundungszahl;
    }

    [NotNull]
    public WirtschaftpsplanOptionen GetWirtschaftpsplanOptionen()
    {
        // Rundungszahl is passed as the integer value of its enum member.
        return new WirtschaftpsplanOptionen
        {
            Rundungstyp = Rundungstyp,
            Rundungszahl = (int)Rundungszahl,
            NurGesamt = DruckGesamt
        };
    }
}
