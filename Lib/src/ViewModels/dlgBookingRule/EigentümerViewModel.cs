/*
 * Pairs each owner with the apartment it belongs to, so a combo box can show both. GetCollection
 * looks up, for each non-null owner, the apartment whose Id equals the owner's WohnungId and wraps
 * the two together. Each item exposes the owner's Id, a combined display text and the wrapped
 * owner.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.dlgBookingRule;

public class EigentümerViewModel : IComboViewModel
{
    [NotNull] private readonly Eigentümer _eigentümer;
    [NotNull] private readonly Wohnung _wohnung;

    public EigentümerViewModel([NotNull] Eigentümer eigentümer, [NotNull] Wohnung wohnung)
    {
        _eigentümer = eigentümer;
        _wohnung = wohnung;
    }

    public int Id => _eigentümer.Id;

    /// <summary>
    /// The display text is the owner's Bezeichnung, then " - ", then the apartment's
    /// BezeichnungMitNummer.
    /// </summary>
    public string Bezeichnung => _eigentümer.Bezeichnung + " - " + _wohnung.BezeichnungMitNummer;

    [Browsable(false)]
    public Eigentümer Original => _eigentümer;

    public override string ToString() => Bezeichnung ?? "";

    [NotNull]
    public static List<EigentümerViewModel> GetCollection(
        [NotNull] IEnumerable<Eigentümer> eigentümers,
        [NotNull] List<Wohnung> wohnungen)
    {
        var result = new List<EigentümerViewModel>();

        // Null owners are skipped, and the result keeps the order of the input sequence.
        foreach (var eigentümer in eigentümers.Where(x => x != null))
        {
            var w = wohnungen.Find(x => x != null && x.Id == eigentümer.WohnungId);
            result.Add(new EigentümerViewModel(eigentümer, w));
        }

        return result;
    }
}
