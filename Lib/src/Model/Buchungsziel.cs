/*
 * Models a named target that sorts by Bezeichnung under current-culture rules and displays as that
 * Bezeichnung.
 */
using System;
using Lib.ViewModels;

namespace Lib.Model;
[Serializable]
public class Buchungsziel:EditableViewModel, IComparable<Buchungsziel>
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

    public int CompareTo(Buchungsziel? other)
    {
        // A null Bezeichnung sorts before any named entry.
        return string.Compare(Bezeichnung, other!.Bezeichnung, StringComparison.CurrentCulture);
    }
    public override string? ToString()
    {
        return Bezeichnung;
    }
}
