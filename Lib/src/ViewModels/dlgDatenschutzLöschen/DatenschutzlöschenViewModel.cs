/*
 * Drives the data-protection deletion dialog. LoadData builds one AdresseModel per address,
 * attaches the contracts that GetVerträge judged deletable, and keeps the result in _adressenAll;
 * SetFilter copies the subset chosen by the filter flags into the bound Adressen collection.
 * LöscheDaten then acts on the user's selection in one transaction: it alters bookings, unlinks
 * selected contracts and flags their persons, deletes selected addresses with their documents, and
 * reloads the lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.dlgDatenschutzLöschen;

public class DatenschutzlöschenViewModel : INotifyPropertyChanged
{
    [NotNull] private readonly Database _database;
    public Database Database => _database;

    private bool _auswahlGrün;
    private bool _filterMitVertrag;
    private bool _filterOhneVertrag;
    private bool _filterAlle;
    /// <summary>
    /// The full unfiltered list; Adressen only ever holds a filtered copy of its items.
    /// </summary>
    [NotNull] private readonly List<AdresseModel> _adressenAll;

    [NotNull] public ObservableCollection<AdresseModel> Adressen { get; }
    /// <summary>
    /// Starts at Alle, the enum's default value, so the first LoadData fills Adressen unfiltered.
    /// </summary>
    private Filter _filter;

    public DatenschutzlöschenViewModel()
    {
        _database = Global.Database ?? throw new NullReferenceException("Global.Database");
        Adressen = new ObservableCollection<AdresseModel>();
        _adressenAll = new List<AdresseModel>();

        LoadData();

        // Order matters: AuswahlGrün runs while Adressen still holds every address, so green
        // addresses and all listed contracts are preselected before FilterMitVertrag narrows the
        // view.
        AuswahlGrün = true;
        FilterMitVertrag = true;
    }

    public bool AuswahlGrün
    {
        get => _auswahlGrün;
        set
        {
            if (value == _auswahlGrün) return;
            _auswahlGrün = value;
            SetGrün(value);
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Rebuilds Adressen only when the filter changes or neu forces it after a reload. Alle matches
    /// no case and keeps the full list, while FindAll returns new lists, so _adressenAll itself is
    /// never altered.
    /// </summary>
    private void SetFilter(Filter filter, bool neu = false)
    {
        if (filter != _filter || neu)
        {
            var all = _adressenAll;
            switch (filter)
            {
                case Filter.MitVertrag:
                    all = all.FindAll(x => x != null && x.Verträge.Count > 0);
                    break;
                case Filter.OhneVertrag:
                    all = all.FindAll(x => x != null && x.Verträge.Count == 0);
                    break;
            }

            // Adressen has no setter, so the same collection is refilled and bindings keep
            // pointing at it.
            Adressen.Clear();
            foreach (var adressenModel in all)
            {
                Adressen.Add(adressenModel);
            }

            _filter = filter;
        }
    }

    /// <summary>
    /// The three flags act like radio buttons: setting one true applies its filter, while setting
    /// it false leaves the current view unchanged.
    /// </summary>
    public bool FilterMitVertrag
    {
        get => _filterMitVertrag;
        set
        {
            if (value == _filterMitVertrag) return;
            _filterMitVertrag = value;
            OnPropertyChanged();

            if (value)
            {
                SetFilter(Filter.MitVertrag);
            }
        }
    }

    public bool FilterOhneVertrag
    {
        get => _filterOhneVertrag;
        set
        {
            if (value == _filterOhneVertrag) return;
            _filterOhneVertrag = value;
            OnPropertyChanged();

            if (value)
            {
                SetFilter(Filter.OhneVertrag);
            }
        }
    }

    public bool FilterAlle
    {
        get => _filterAlle;
        set
        {
            if (value == _filterAlle) return;
            _filterAlle = value;
            OnPropertyChanged();

            if (value)
            {
                SetFilter(Filter.Alle);
            }
        }
    }

    /// <summary>
    /// Acts only on addresses currently shown. Red addresses keep their own selection, but their
    /// contracts are set anyway. Deselecting a contract raises AuswahlAufgehoben and so clears its
    /// address too.
    /// </summary>
    private void SetGrün(bool value)
    {
        foreach (var adresseModel in Adressen)
        {
            if (adresseModel.IstGrün) adresseModel.IstAusgewählt = value;
            foreach (var vertrag in adresseModel.Verträge)
            {
                vertrag.IstAusgewählt = value;
            }
        }
    }

    private void ReloadData()
    {
        // Clearing first stops LoadData from appending duplicates.
        _adressenAll.Clear();
        LoadData();
    }

    private void LoadData()
    {
        var m = new AdressenManager(_database).Select();
        m.Sort(new Adresse.NameComparer());
        var verträge = GetVerträge();

        foreach (var adresse in m)
        {
            // Matches contracts to the address by AdresseId; a null AdresseId never matches.
            var vs = verträge.FindAll(x => x is {AdresseId: var aid} && aid == adresse.Id);
            if (vs.Count > 0)
            {
                // Prüfen, ob einer löschbar ist.
                var any = vs.Exists(x => x is {IstLöschbar: true});
                // Addresses whose contracts are all non-deletable are left out entirely; addresses
                // with no contract at all are kept.
                if (!any) continue;
            }

            var mm = new AdresseModel(adresse);
            var vssorted = vs.FindAll(x => x is {IstLöschbar: true}).OrderBy(x => x.Bezeichnung).ToList();
            mm.Verträge = vssorted;
            // Green only when no contract was filtered out. For example, 3 contracts with 2
            // deletable gives 2 != 3, so the address is red; 0 contracts gives 0 == 0, so it is
            // green.
            mm.IstLöschbar = mm.Verträge.Count == vs.Count;
            _adressenAll.Add(mm);
        }

        SetFilter(_filter, neu: true);
    }

    /// <summary>
    /// Any exception rolls back every change in the transaction and shows its message; the reload
    /// runs in both cases so the dialog matches the database.
    /// </summary>
    public void LöscheDaten()
    {
        try
        {
            _database.BeginTransaction();
            LöscheDaten_();
            _database.Commit();
        }
        catch (Exception ex)
        {
            _database.Rollback();
            System.Windows.Forms.MessageBox.Show(ex.Message);
        }

        ReloadData();
    }

    /// <summary>
    /// Anzahl der zur Löschung markierten Verträge und Adressen.
    /// </summary>
    /// <returns>(Verträge, Adressen)</returns>
    [NotNull]
    public Tuple<int, int> GetVerträgeAdressenZuLöschen()
    {
        // Walks only the filtered Adressen, the same set LöscheDaten_ processes, so selections on
        // hidden addresses are counted here no more than they are deleted.
        int countV = 0, countA = 0;
        foreach (var adresseModel in Adressen.Where(x => x != null))
        {
            if (adresseModel.IstAusgewählt) countA++;
            foreach (var vertrag in adresseModel.Verträge)
            {
                if (vertrag.IstAusgewählt) countV++;
            }
        }

        return new Tuple<int, int>(countV, countA);
    }

    /// <summary>
    /// Contracts are handled before their address because DeleteKomplett throws while any tenant or
    /// owner link to that address remains. All documents are loaded once so DeleteKomplett can look
    /// for shared file paths.
    /// </summary>
    private void LöscheDaten_()
    {
        var bm = new BuchungenManager(_database);
        var am = new AdressenManager(_database);
        var mm = new MieterManager(_database);
        var em = new EigentümerManager(_database);
        var dm = new DokumentenManager(_database).Select();
        var mAm = new MieteradressenManager(_database);
        var eAm = new EigentümeradressenManager(_database);
        foreach (var adressenModel in Adressen)
        {
// Verträge als gelöscht markieren
            foreach (var vertrag in adressenModel.Verträge)
            {
                if (vertrag.IstAusgewählt)
                {
                    // The person's booking account is passed to BuchungenVerfremden, its address
                    // links are removed, and the person row is flagged IstGelöscht and updated
                    // rather than removed.
                    var typ = vertrag.IstMieter ? BuchungskontoType.Mieter : BuchungskontoType.Eigentümer;
                    bm.BuchungenVerfremden(typ, vertrag.PersonId);
                    if (vertrag.IstMieter)
                    {
                        mAm.DeleteByMieter(vertrag.PersonId);
                        if (vertrag.Person is Mieter m)
                        {
                            m.IstGelöscht = true;
                            mm.Update(m);
                        }
                    }
                    else
                    {
                        eAm.DeleteByEigentümer(vertrag.PersonId);
                        if (vertrag.Person is Eigentümer e)
                        {
                            e.IstGelöscht = true;
                            em.Update(e);
                        }
                    }
                }
            }

            // Adresse löschen, falls gewünscht und keine Verträge mehr vorhanden
            if (adressenModel.IstAusgewählt)
            {
                // Throws if a link still exists, for example when one of the address's contracts
                // was left unselected, and that aborts the whole transaction.
                DeleteKomplett(am, adressenModel.Adresse, dm);
            }
        }
    }

    /// <summary>
    /// Refuses while tenant or owner links exist. For each of the address's documents that
    /// DokumentExistiert confirms, it deletes the file only if no other document record with a
    /// different Id uses the same Pfad. It then deletes the document records and marks the address
    /// Deleted through Update.
    /// </summary>
    public void DeleteKomplett(
        [NotNull] AdressenManager adressenManager,
        [NotNull] Adresse adresse,
        List<Dokument> alleDokuments
    )
    {
        if (new MieteradressenManager(Database).SelectByAdresse(adresse.Id).Count > 0)
        {
            throw new ApplicationException($"Zu der Adresse mit Id='{adresse.Id}' existieren noch Verträge!");
        }

        if (new EigentümeradressenManager(Database).SelectByAdresse(adresse.Id).Count > 0)
        {
            throw new ApplicationException($"Zu der Adresse mit Id='{adresse.Id}' existieren noch Verträge!");
        }

        var dm = new DokumentenManager(_database);
        var adressenDokumente = dm.SelectByParent(InfoTyp.Adresse, adresse.Id);
        // When no list is passed in, only the address's own documents are compared.
        var vergleichsDokumente = alleDokuments ?? adressenDokumente;
        foreach (var dokument in adressenDokumente)
        {
            if (!dm.DokumentExistiert(dokument)) continue;

            if (!vergleichsDokumente.Exists(x => x != null
                                                 && x.Pfad == dokument.Pfad
                                                 && x.Id != dokument.Id))
            {
                if (dokument.Pfad != null && System.IO.File.Exists(dokument.Pfad))
                {
                    System.IO.File.Delete(dokument.Pfad);
                }
            }
        }

        dm.DeleteByParent(InfoTyp.Adresse, adresse.Id);

        adresse.EditState = EditState.Deleted;
        adressenManager.Update(adresse);
    }

    /// <summary>
    /// Loads every table once, then builds one Vertrag per pair of a person and a linked address,
    /// tenants first. The display text joins building, apartment, role and period; when no
    /// apartment or building is found, their parts come out empty, as in ", , Mieter ...".
    /// </summary>
    [NotNull]
    public List<Vertrag> GetVerträge()
    {
        var list = new List<Vertrag>();
        var offenepostenManager = new OffenepostenManager(_database);
        var olps = offenepostenManager.Select();
        var gebäude = new GebäudenManager(_database).Select();
        var wohnungen = new WohnungenManager(_database).Select();
        var mieters = new MieterManager(_database).Select();
        var eigentümers = new EigentümerManager(_database).Select();
        var mieterAdressen = new MieteradressenManager(_database).Select();
        var eigentümerAdressen = new EigentümeradressenManager(_database).Select();

        foreach (var mieter in mieters)
        {
            List<MieterAdresse> adressen = mieterAdressen.FindAll(x => x is {MieterId: var mid} && mid == mieter.Id);
            if (adressen.Count > 0)
            {
                var w = wohnungen.Find(x => x is {Id: var id} && id == mieter.WohnungId);
                var g = gebäude.Find(x => x is {Id: var gid} && gid == w?.GebäudeId);
                var bez = g?.BezeichnungMitNummer + ", " + w?.BezeichnungMitNummer
                          + ", Mieter " + mieter.PeriodeString;
                foreach (var adresse in adressen)
                {
                    var vertrag = new Vertrag(mieter, adresse.AdresseId, bez);
                    vertrag.IstLöschbar = IstVertragLöschbar(true, mieter.Id, mieter.Bis, olps);
                    list.Add(vertrag);
                }
            }
        }

        foreach (var eigentümer in eigentümers)
        {
            var adressen = eigentümerAdressen.FindAll(x => x is {EigentümerId: var eid} && eid == eigentümer.Id);
            if (adressen.Count > 0)
            {
                var w = wohnungen.Find(x => x is {Id: var id} && id == eigentümer.WohnungId);
                var g = gebäude.Find(x => x is {Id: var gid} && gid == w?.GebäudeId);
                var bez = g?.BezeichnungMitNummer + ", " + w?.BezeichnungMitNummer
                          + ", Eigentümer " + eigentümer.PeriodeString;
                foreach (var adresse in adressen)
                {
                    var vertrag = new Vertrag(eigentümer, adresse.AdresseId, bez);
                    vertrag.IstLöschbar = IstVertragLöschbar(false, eigentümer.Id, eigentümer.Bis, olps);
                    list.Add(vertrag);
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Deletable only when all three checks pass. The contract must have ended more than ten years
    /// ago: an end date exactly ten years before today gives equality and returns false. The person
    /// must have no open items, and their booking account must have no bookings in the last ten
    /// years.
    /// </summary>
    private bool IstVertragLöschbar(bool istMieter, int personId, DateTime vertragBis,
        [NotNull] List<OffenePosten> offenePostens)
    {
        if (vertragBis.AddYears(10) >= DateTime.Today)
        {
            return false;
        }

        if (istMieter)
        {
            if (offenePostens.Exists(x => x is {MieterId: var id} && id == personId))
            {
                return false;
            }
        }
        else
        {
            if (offenePostens.Exists(x => x is {EigentümerId: var id} && id == personId))
            {
                return false;
            }
        }

        // The period runs from ten years before today with no end, so any booking dated in that
        // span blocks deletion.
        Periode p = new Periode(DateTime.Today.AddYears(-10), DateTime.MaxValue);
        var typ = istMieter ? BuchungskontoType.Mieter : BuchungskontoType.Eigentümer;
        var count = new BuchungenManager(_database).SelectByKontoUndPeriode(typ, personId, p).Count;
        return count == 0;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private enum Filter
    {
        Alle,
        MitVertrag,
        OhneVertrag
    }
}
