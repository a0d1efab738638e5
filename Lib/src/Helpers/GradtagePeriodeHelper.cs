/*
 * Precomputes one value per day of a Periode from GradtageHelper.GetGradtageDatum, together with
 * their total, and then answers lookups for a single date or a sub-period. The Koef methods divide
 * such a lookup by the total to give a share of the whole period. Every lookup reads the list
 * built in the constructor, so its dates and values stay as they were at construction unless a
 * caller edits the list.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Lib.Annotations;
using Lib.Model;
using Lib.Parameters;

namespace Lib.Helpers;

[Serializable]
public class GradtagePeriodeHelper
{
    [NotNull]
    private readonly List<GradtageDatum> _gradtagen;
    [NotNull]
    private readonly Periode _periode;

    public GradtagePeriodeHelper([NotNull] Periode periode, [NotNull] List<Mwst> mwstMaxPerioden)
    {
        _gradtagen = [];
        _periode = periode;
        MwstMaxPerioden = mwstMaxPerioden;
        long tage = periode.Tage;

        double gesamt = 0;
        DateTime von = periode.Von;
        // Entries run from Von, Von+1 day and so on, for periode.Tage days. If Tage is 0 the list
        // and the total are empty and 0, and the Koef methods then divide by 0.0, which gives NaN
        // or infinity instead of an exception.
        for (int i = 0; i < tage; i++)
        {
            DateTime datum = von.AddDays(i);
            double tagesGradtage = GradtageHelper.GetGradtageDatum(datum);
            _gradtagen.Add(new GradtageDatum(datum, tagesGradtage));
            gesamt += tagesGradtage;
        }
        GradtagePeriode = gesamt;
    }

    [NotNull]
    public Periode Periode => _periode;

    [NotNull]
    public List<Mwst> MwstMaxPerioden { get; set; }

    [NotNull]
    public List<GradtageDatum> GetCollection()
    {
        // This returns the internal list itself, not a copy. Edits made through it change later
        // lookups but leave GradtagePeriode, which was fixed in the constructor, unchanged.
        return _gradtagen;
    }

    public double GradtagePeriode { get; }

    public double GetGradtage(DateTime datum)
    {
        // Dates must match exactly, including time of day. A date outside the period or with a
        // different time part is not found and throws.
        GradtageDatum? gradtageDatum = _gradtagen.Find(x => x != null && x.Datum == datum);
        if (gradtageDatum == null)
            throw new ApplicationException($"Datum '{datum}' gibt es nicht in der Periode {_periode}");
        return gradtageDatum.Gradtage;
    }

    public double GetGradtage([NotNull] Periode periode)
    {
        if (periode.Von < _periode.Von || periode.Bis > _periode.Bis)
            throw new ApplicationException($"periode {periode} ist nicht vollständig in der Periode {_periode}");

        // Both ends are inclusive. For example, a sub-period from the 10th to the 12th sums three
        // daily entries.
        return _gradtagen.FindAll(x => x != null && x.Datum >= periode.Von && x.Datum <= periode.Bis).Sum(x => x.Gradtage);
    }

    public double GetGradtageKoef(DateTime datum)
    {
        // Example: a day value of 12 against a period total of 4000 gives a share of 0.003.
        return GetGradtage(datum) / GradtagePeriode;
    }

    public double GetGradtageKoef([NotNull] Periode periode)
    {
        return GetGradtage(periode) / GradtagePeriode;
    }
}
