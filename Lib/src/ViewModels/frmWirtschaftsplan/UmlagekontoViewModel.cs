/*
 * Wraps Umlagekonto objects for display in a grid. Reads and writes of the balance and plan
 * figures go straight to the wrapped object, so edits made in the grid change the model itself.
 * GetList orders the accounts so that sub-accounts sit directly after the heating account.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.frmWirtschaftsplan;

public class UmlagekontoViewModel([NotNull] Umlagekonto umlagekonto)
{
    [Browsable(false)]
    [NotNull]
    public Umlagekonto Original { get; } = umlagekonto;

    public string Nummer => Original.Nummer;

    public string Bezeichnung => Original.Bezeichnung;

    public bool Umlagefähig => Original.Umlagefähig;

    [DisplayName("Saldo Vorjahr")]
    public double SaldoVorjahr
    {
        get => Original.SaldoVorjahr;
        set => Original.SaldoVorjahr = value;
    }

    [DisplayName("WP Vorjahr")]
    public double WpVorjahr
    {
        get => Original.WpVorjahr;
        set => Original.WpVorjahr = value;
    }

    [DisplayName("WP Neu")]
    public double WpNeu
    {
        get => Original.WpAktJahr;
        set => Original.WpAktJahr = value;
    }

    [NotNull]
    public static List<UmlagekontoViewModel> GetList([NotNull] List<Umlagekonto> umlagekontos)
    {
        List<Umlagekonto> hauptkonten = umlagekontos.FindAll(x => x != null && !x.IstUnterkonto);
        List<Umlagekonto> unterkonten = umlagekontos.FindAll(x => x != null && x.IstUnterkonto);

        // If no main account has IstHeizanlage set, Find yields null and IndexOf returns -1, so
        // the sub-accounts are inserted at the front.
        Umlagekonto heizkonto = hauptkonten.Find(x => x != null && x.IstHeizanlage)!;
        int index = hauptkonten.IndexOf(heizkonto);
        // Example: main accounts [A, H, B], where H is the heating account, give index 1, so
        // sub-accounts U1 and U2 go in at position 2, giving [A, H, U1, U2, B].
        hauptkonten.InsertRange(index + 1, unterkonten);

        List<UmlagekontoViewModel> result = [];

        foreach (Umlagekonto x in hauptkonten)
        {
            result.Add(new UmlagekontoViewModel(x));
        }

        return result;
    }

    public static BindingList<UmlagekontoViewModel> GetCollection([NotNull] List<Umlagekonto> umlagekontos)
    {
        return new BindingList<UmlagekontoViewModel>(GetList(umlagekontos));
    }
}
