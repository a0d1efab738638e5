/*
 * Edits a tax category's name, notifying only when the name really changes, and sorts categories
 * by name using the current culture.
 */
using System;
using Lib.ViewModels;

namespace Lib.Model;

public class Steuerkategorie : EditableViewModel, IComparable<Steuerkategorie>
{
    private string _bezeichnung;

    public string Bezeichnung
    {
        get
        {
            return _bezeichnung;
        }
        set
        {
            if (!(value == _bezeichnung))
            {
                _bezeichnung = value;
                OnPropertyChanged("Bezeichnung");
            }
        }
    }

    /// <summary>
    /// The order follows the current UI culture.
    /// </summary>
    public int CompareTo(Steuerkategorie other) => string.Compare(
        Bezeichnung,
        other.Bezeichnung,
        StringComparison.CurrentCulture);
}
