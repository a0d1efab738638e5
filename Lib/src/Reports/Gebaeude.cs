/*
 * Report view of a building, built with a primary constructor from a model building and an area
 * value. The period dates are read from the model's NK and HK billing periods on each access.
 * Fläche is the number passed in at construction, not a value taken from the model.
 */
namespace Lib.Reports;

using System;
using System.ComponentModel;
using Lib.Annotations;

[Serializable]
public class Gebäude([NotNull] Model.Gebäude gebäude, double fläche)
{
    [Browsable(false)]
    [NotNull]
    public Model.Gebäude Original { get; } = gebäude;

    public int Id => Original.Id;

    public string Bezeichnung => Original.Bezeichnung ?? "";

    public string BezeichnungMitNummer => Original.BezeichnungMitNummer;

    public DateTime NkPeriodeVon => Original.AbrechnungsperiodeNebenkosten.Von;

    public DateTime NkPeriodeBis => Original.AbrechnungsperiodeNebenkosten.Bis;

    public DateTime HkPeriodeVon => Original.AbrechnungsperiodeHeizkosten.Von;

    public DateTime HkPeriodeBis => Original.AbrechnungsperiodeHeizkosten.Bis;

    public string Nummer => Original.Nummer ?? "";

    public string Ort => Original.Ort ?? "";

    public string Plz => Original.Plz ?? "";

    public string Strasse => Original.Strasse ?? "";

    public double Fläche { get; } = fläche;
}
