/*
 * Holds one tax rate as a type id, a percentage and a validity range, with a shallow copy and a
 * display string showing the dates and type id.
 */
using System;
using Lib.Annotations;
using Lib.ViewModels;

namespace Lib.Model;

[Serializable]
public class Mwst : EditableViewModel
{
    public int MwstTypId { get; set; }

    public double Prozent { get; set; }

    public DateTime Von { get; set; }

    public DateTime Bis { get; set; }

    [NotNull]
    public Periode Periode => new(Von, Bis);

    [NotNull]
    public Mwst ShallowCopy() => (Mwst)MemberwiseClone();

    public override string ToString() => $"{Von:d} - {Bis:d}: {MwstTypId}";
}
