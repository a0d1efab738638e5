/*
 * Keeps the editable list of contacts attached to one building, each contact being an address
 * paired with a role. Setting GebäudeId reloads the stored building-address rows into
 * _originalGebäudeAdressen and wraps them as view models in Kontakte. AddKontakt and RemoveKontakt
 * then change only Kontakte. SaveData compares Kontakte against the stored rows, validates the
 * roles, and passes new, changed and deleted rows to GebäudeAdressenManager in one list. The
 * constructor subscribes to static manager events that refresh addresses and roles, so Dispose
 * must be called to unsubscribe.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.frmGebäude;

public class CtrlGebäudeAdressenViewModel : BaseViewModel
{
    private readonly Database _database;
    private ObservableCollection<Rolle>? _rollen;
    /// <summary>
    /// Every address, loaded in the constructor and again when the address manager reports a
    /// finished update; AddKontakt and the contact view models look addresses up here.
    /// </summary>
    private List<Adresse> _adressenAll;
    /// <summary>
    /// Rows as loaded for the current building. GetChangedList compares against them to find
    /// removed contacts, so GebäudeId must have been set before DataChanged or SaveData run.
    /// </summary>
    private List<GebäudeAdresse>? _originalGebäudeAdressen;
    private int? _gebäudeId;
    private ObservableCollection<GebäudeAdresseViewModel>? _kontakte;
    private GebäudeAdresseViewModel? _kontakt;

    public CtrlGebäudeAdressenViewModel()
    {
        _database = Global.Database;

        _adressenAll = new AdressenManager(_database).Select(false);

        FillRollen();

        // The handlers are attached to static events, so they stay attached after this instance is
        // no longer used until Dispose removes them.
        AddEvents();
    }

    public void LoadData(int? gebäudeId)
    {
        GebäudeId = gebäudeId;
    }

    /// <summary>
    /// Returns false without any change when adresseId is not in the cached address list. The new
    /// row starts with RolleId 0, so a role must be set before CheckGebäudeAdressen accepts it.
    /// </summary>
    public bool AddKontakt(int adresseId)
    {
        bool added = false;

        Adresse? adresse = _adressenAll.Find(x => x.Id == adresseId);

        if (adresse != null)
        {
            Kontakte.Add(new GebäudeAdresseViewModel(new GebäudeAdresse { RolleId = 0, AdresseId = adresse.Id }, adresse));
            added = true;
        }

        return added;
    }

    public void RemoveKontakt()
    {
        // The contact is removed only after the user confirms a question that names the selected
        // contact's address.
        if (Kontakte != null && AntwortIstPositiv("Möchten sie den Kontakt '" + Kontakt!.Adresse.Bezeichnung + "' wirklich entfernen?"))
        {
            Kontakte.Remove(Kontakt);
        }
    }

    /// <summary>
    /// Never returns false: invalid data surfaces as an ApplicationException thrown by
    /// CheckGebäudeAdressen, and SaveData lets that exception propagate.
    /// </summary>
    public bool DataOk()
    {
        CheckGebäudeAdressen();

        return true;
    }

    public bool DataChanged()
    {
        return GetChangedList().Count > 0;
    }

    /// <summary>
    /// Because DataOk throws on invalid rows, nothing is written unless every contact has a role
    /// and no address-role pair repeats.
    /// </summary>
    public void SaveData(int gebäudeId)
    {
        if (DataChanged() && DataOk())
        {
            List<GebäudeAdresse> list = GetChangedList();

            // New rows receive the building id passed in here before the manager writes the list.
            foreach (GebäudeAdresse x in list.FindAll(x => x.EditState == EditState.New))
            {
                x.GebäudeId = gebäudeId;
            }

            if (list.Count > 0)
            {
                new GebäudeAdressenManager(_database).Update(list);
            }
        }
    }

    private void CheckGebäudeAdressen()
    {
        List<GebäudeAdresse> list = Kontakte.Select(x => x.Original).ToList();

        // RolleId 0 is the value AddKontakt starts with, so any contact still at 0 fails this
        // check.
        if (list.FindAll(x => x.RolleId == 0).Count > 0)
        {
            throw new ApplicationException("Die Rollen müssen ausgefüllt sein!");
        }

        // Example: two contacts with AdresseId 5 and RolleId 2 give one distinct pair against a
        // count of 2, so this throws. The same address with roles 2 and 3 passes.
        if (list.Select(x => new
        {
            x.AdresseId,
            x.RolleId
        }).Distinct().Count() < list.Count)
        {
            throw new ApplicationException("Ein Kontakt kann eine Rolle nur einmal haben!");
        }
    }

    private List<GebäudeAdresse> GetChangedList()
    {
        List<GebäudeAdresse> list = Kontakte.Select(x => x.Original).ToList();
        List<GebäudeAdresse> result = [];

        // Stored rows whose Id no longer appears among the current contacts count as removed and
        // are flagged Deleted in place. DataChanged also calls this method, so the flagging
        // happens there too.
        foreach (GebäudeAdresse x in _originalGebäudeAdressen!.FindAll(x => !list.Exists(y => y.Id == x.Id)))
        {
            x.EditState = EditState.Deleted;
            result.Add(x);
        }

        // Current rows that are new or edited are added after the deletions.
        List<GebäudeAdresse> l = list.FindAll(x => x.EditState != EditState.Unchanged);

        result.AddRange(l);

        return result;
    }

    public void Dispose()
    {
        RemoveEvents();
    }

    public int? GebäudeId
    {
        get => _gebäudeId;
        // There is no equality check here, so assigning the same id still reloads from the
        // database and replaces Kontakte, discarding unsaved edits.
        set
        {
            _gebäudeId = value;
            OnPropertyChanged(nameof(GebäudeId));
            GebäudeChanged();
        }
    }

    public ObservableCollection<GebäudeAdresseViewModel>? Kontakte
    {
        get => _kontakte;
        set
        {
            if (Equals(value, _kontakte)) 
                return;
            
            _kontakte = value;
            OnPropertyChanged(nameof(Kontakte));
        }
    }

    public GebäudeAdresseViewModel? Kontakt
    {
        get => _kontakt;
        set
        {
            if (Equals(value, _kontakt)) 
                return;
            
            _kontakt = value;
            OnPropertyChanged(nameof(Kontakt));
            OnPropertyChanged(nameof(KontaktLöschenEnabled));
        }
    }

    public bool KontaktLöschenEnabled => Kontakt != null;

    private void GebäudeChanged()
    {
        try
        {
            // The originals must be reloaded together with Kontakte, because GetChangedList
            // compares one against the other.
            _originalGebäudeAdressen = GetGebäudeAdressen();

            Kontakte = GetGebäudeKontakte(_originalGebäudeAdressen);
        }
        catch (Exception exception)
        {
            OnException(exception);
        }
    }

    public ObservableCollection<Rolle>? Rollen
    {
        get => _rollen;
        set
        {
            if (Equals(value, _rollen)) 
                return;

            _rollen = value;
            OnPropertyChanged(nameof(Rollen));
        }
    }

    private List<GebäudeAdresse> GetGebäudeAdressen()
    {
        // With a null id there are no stored rows, so every added contact counts as new.
        if (GebäudeId.HasValue)
        {
            return new GebäudeAdressenManager(_database).SelectByGebäude(GebäudeId.Value);
        }
        return [];
    }

    private ObservableCollection<GebäudeAdresseViewModel> GetGebäudeKontakte(List<GebäudeAdresse> gebäudeAdressen)
    {
        return new ObservableCollection<GebäudeAdresseViewModel>(GebäudeAdresseViewModel.GetList(_adressenAll, gebäudeAdressen));
    }

    private void AddEvents()
    {
        AdressenManager.UpdateTransactionBeendet += AdressenManager_UpdateTransactionBeendet;
        RollenManager.UpdateTransactionBeendet += RollenManager_UpdateTransactionBeendet;
    }

    private void RemoveEvents()
    {
        AdressenManager.UpdateTransactionBeendet -= AdressenManager_UpdateTransactionBeendet;
        RollenManager.UpdateTransactionBeendet -= RollenManager_UpdateTransactionBeendet;
    }

    private void AdressenManager_UpdateTransactionBeendet(object? sender, EventArgs e)
    {
        _adressenAll = new AdressenManager(_database).Select(false);

        // Rebuilds the view models from the current, possibly edited rows instead of the database.
        // Unsaved contact edits therefore survive while the address data is refreshed.
        Kontakte = GetGebäudeKontakte(GetAktuelleGebäudeAdressen());
    }

    private void RollenManager_UpdateTransactionBeendet(object? sender, EventArgs e)
    {
        FillRollen();
    }

    private void FillRollen()
    {
        // A default-constructed Rolle is placed ahead of the sorted roles.
        List<Rolle> list = [new Rolle()];
        list.AddRange(new RollenManager(_database).SelectSortiert());

        Rollen = new ObservableCollection<Rolle>(list);
    }

    private List<GebäudeAdresse> GetAktuelleGebäudeAdressen()
    {
        return [.. Kontakte.ToList().Select(x => x.Original)];
    }
}
