/*
 * Pairs each non-null tenant with the apartment whose Id matches the tenant's WohnungId, for
 * display in a combo box. Each item exposes the tenant's Id, a text made from the tenant and
 * apartment names, and the wrapped tenant as Original.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.dlgBookingRule;

public class MieterViewModel : IComboViewModel
{
    [NotNull] private readonly Mieter _mieter;
    [NotNull] private readonly Wohnung _wohnung;

    public MieterViewModel([NotNull] Mieter mieter, [NotNull] Wohnung wohnung)
    {
        _mieter = mieter;
        _wohnung = wohnung;
    }

    public int Id => _mieter.Id;

    public string Bezeichnung => _mieter.Bezeichnung + " - " + _wohnung.BezeichnungMitNummer;

    /// <summary>
    /// Browsable(false) hides Original from components that honour the attribute, such as a
    /// PropertyGrid, so only Id and Bezeichnung show up there.
    /// </summary>
    [Browsable(false)]
    public Mieter Original => _mieter;

    public override string ToString() => Bezeichnung ?? "";

    [NotNull]
    public static List<MieterViewModel> GetCollection(
        [NotNull] IEnumerable<Mieter> mieters,
        [NotNull] List<Wohnung> wohnungen)
    {
        var result = new List<MieterViewModel>();

        foreach (var mieter in mieters.Where(x => x != null))
        {
            var w = wohnungen.Find(x => x != null && x.Id == mieter.WohnungId);
            result.Add(new MieterViewModel(mieter, w));
        }

        return result;
    }
}
