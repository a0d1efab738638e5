/*
 * Models a document category with a name limited to 30 characters by annotation and a system flag.
 * Categories sort by name under current-culture rules.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Lib.ViewModels;

namespace Lib.Model;
[Serializable]
public class DokumentKategorie : EditableViewModel, IComparable<DokumentKategorie>
{
    private string? _bezeichnung;
    
    [MaxLength(30)]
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
        }
    }

    /// <summary>
    /// Derived from IstSystem, whose setter raises only the name IstSystem, so a binding to
    /// IsEnabled gets no notification of its own when the flag changes.
    /// </summary>
    public bool IsEnabled => !IstSystem;

    public int CompareTo(DokumentKategorie? other)
    {
        // Culture-aware comparison puts a null Bezeichnung first.
        return string.Compare(Bezeichnung, other!.Bezeichnung, StringComparison.CurrentCulture);
    }
}
