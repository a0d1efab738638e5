/*
 * Models a named type with a system flag, and IsEnabled is the inverse of IstSystem. It displays
 * and sorts by its name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Lib.ViewModels;

namespace Lib.Model;
public class Aktivitätsart : EditableViewModel, IComparable<Aktivitätsart>
{
    private string? _bezeichnung;
    [MaxLength(50)]
    public string? Bezeichnung
    {
        get => _bezeichnung;
        set
        {
            if (value == _bezeichnung) return;
            _bezeichnung = value;
            OnPropertyChanged("Bezeichnung");
        }
    }

    /// <summary>
    /// Plain property with no notification, so a binding to IsEnabled is not refreshed when this
    /// changes.
    /// </summary>
    public bool IstSystem { get; set; }

    public bool IsEnabled => !IstSystem;

    public override string? ToString()
    {
        return Bezeichnung;
    }

    public int CompareTo(Aktivitätsart? other)
    {
        // The same instance compares as 0, and a null other sorts before this instance. Names
        // compare by current-culture rules, so the order can differ between locales.
        if (ReferenceEquals(this, other)) return 0;
        if (other == null) return 1;
        return string.Compare(_bezeichnung, other._bezeichnung, StringComparison.CurrentCulture);
    }
}
