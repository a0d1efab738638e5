/*
 * Edits the deposits of one tenant. LoadData reads them ordered by date, wraps each in a
 * KautionView subscribed to BetragChanged, and SaldoText is recomputed whenever an amount changes
 * or a row is removed. SaveData writes back only records whose EditState is not Unchanged, after
 * stamping the tenant Id on them. RemoveEvents detaches the handlers before a reload and in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lib.DB;
using Lib.Enums;
using Lib.Extensions;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.dlgKautionen;

public class KautionenViewModel : BaseViewModel
{
    private readonly Database _database;
    private BindingList<KautionView> _kautionen;
    private string _saldoText;

    public int MieterId { get; }

    public KautionenViewModel(Database database, int mieterId)
    {
        _database = database;
        MieterId = mieterId;
        LoadData(mieterId);
    }

    public BindingList<KautionView> Kautionen
    {
        get => _kautionen;
        set
        {
            if (Equals(value, _kautionen)) return;
            _kautionen = value;
            OnPropertyChanged();
        }
    }

    public String SaldoText
    {
        get => _saldoText;
        set
        {
            if (value == _saldoText) return;
            _saldoText = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Adds a blank deposit dated today only when no empty row exists yet, so repeated clicks still
    /// leave a single blank row.
    /// </summary>
    public void KautionHinzufügen()
    {
        var l = _kautionen.ToList();
        var empty = l.Exists(x => x.IsEmpty);
        if (!empty)
        {
            var kaution = GetNewKaution(new Kaution { Datum = DateTime.Today });
            Kautionen.Add(kaution);
        }
    }

    public void KautionLöschen(KautionView view)
    {
        // An Id of 0 means the record was never stored, so only stored deposits are marked
        // Deleted, and that update is written right away rather than in SaveData.
        if (view.Id != 0)
        {
            var kaution = view.Original;
            kaution.EditState = EditState.Deleted;
            var kautionManager = new KautionManager(_database);
            kautionManager.Update(kaution);
        }

        // The handler is detached before removal so the dropped view no longer triggers saldo
        // updates.
        view.BetragChanged -= BetragChanged;
        Kautionen.Remove(view);
        SetBetragText();
    }

    public void RefreshData()
    {
        // Handlers on the old views are removed before LoadData replaces the list.
        RemoveEvents();
        LoadData(MieterId);
    }

    public void SaveData()
    {
        var changed = GetChanges();
        foreach (var view in changed)
        {
            // Every changed record gets this tenant's Id, so newly added deposits are linked to
            // the tenant.
            view.MieterId = MieterId;
        }

        if (changed.Count > 0)
        {
            var manager = new KautionManager(_database);
            manager.Update(changed);
        }
    }

    private void RemoveEvents()
    {
        foreach (KautionView kaution in Kautionen)
        {
            kaution.BetragChanged -= BetragChanged;
        }
    }

    private List<Kaution> GetChanges()
    {
        var changed = _kautionen
            .Select(x => x.Original)
            .Where(x => x.EditState != EditState.Unchanged)
            .ToList();

        return changed;
    }

    private void LoadData(int mieterId)
    {
        var data = GetData(mieterId);
        Kautionen = new BindingList<KautionView>(data);
        SetBetragText();
    }

    private KautionView GetNewKaution(Kaution kaution)
    {
        var view = new KautionView(kaution);
        view.BetragChanged += BetragChanged;
        return view;
    }

    private void BetragChanged(object sender, EventArgs e)
    {
        SetBetragText();
    }

    private void SetBetragText()
    {
        double total = 0;
        foreach (var kaution in Kautionen)
        {
            total += kaution.Betrag;
        }

        // The "C" format uses the current culture's currency; for example, amounts 500 and 250.5
        // give a total of 750.5 in local currency form.
        string sum = total.ToString("C");
        SaldoText = $"Saldo: {sum}";
    }

    private BindingList<KautionView> GetData(int mieterId)
    {
        var manager = new KautionManager(_database);
        var kautionen = manager.SelectByMieter(mieterId);
        var list = new BindingList<KautionView>();

        foreach (var view in kautionen.OrderBy(x => x.Datum).ToList())
        {
            list.Add(GetNewKaution(view));
        }

        return list;
    }

    public void Dispose()
    {
        RemoveEvents();
    }
}
