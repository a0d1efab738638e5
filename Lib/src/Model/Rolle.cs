/*
 * Models a named role with a system flag. Equality and hash code use only Bezeichnung, so two
 * roles with the same name but different Ids count as equal in sets and lookups. The static
 * factories build the two built-in system roles with fixed negative Ids.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Lib.ViewModels;

namespace Lib.Model;
[Serializable]
public class Rolle : EditableViewModel, IComparable<Rolle>
{
    private string? _bezeichnung;
    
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

    private bool _istSystem;
    public bool IstSystem
    {
        get => _istSystem;
        set
        {
            if (value == _istSystem) return;
            _istSystem = value;
            OnPropertyChanged("IstSystem");
            // IsEnabled is derived from IstSystem, so its change is announced here as well.
            OnPropertyChanged("IsEnabled");
        }
    }

    public bool IsEnabled => !IstSystem;

    public int CompareTo(Rolle? other)
    {
        // Compares names by current-culture rules; Id plays no part in the order.
        return string.Compare(_bezeichnung, other!.Bezeichnung, StringComparison.CurrentCulture);
    }

    public override string? ToString()
    {
        return Bezeichnung;
    }

    public static Rolle GetMieterRolle()
    {
        var rolle = new Rolle
        {
            Id = -1,
            Bezeichnung = "Mieter",
            IstSystem = true
        };
        return rolle;
    }
    public static Rolle GetEigentümerRolle()
    {
        var rolle = new Rolle
        {
            Id = -2,
            Bezeichnung = "Eigentümer",
            IstSystem = true
        };
        return rolle;
    }

    public override int GetHashCode()
    {
        // A null name hashes like an empty string, which matches Equals, where null and empty
        // names are also equal.
        return (Bezeichnung??"").GetHashCode();
    }

    public override bool Equals(object? obj)
    {
        if (obj is Rolle rolle)
            return (Bezeichnung??"").Equals(rolle.Bezeichnung??"");
        return false;    
    }
}
