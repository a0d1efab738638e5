/*
 * Edits an object type's name and a flag for whether it is a flat. Both setters raise a change
 * notification only when the value really changes, and instances sort by name.
 */
using System;
using System.ComponentModel;
using Lib.ViewModels;

namespace Lib.Model;

[Serializable]
public class Objekttyp : EditableViewModel, IComparable<Objekttyp>
{
    private string _bezeichnung;
    private bool _istWohnung;

    public string Bezeichnung
    {
        get
        {
            return _bezeichnung;
        }
        set
        {
            // Returning early on an equal value keeps bound views from receiving notifications
            // when nothing changed.
            if (value == _bezeichnung)
            {
                return;
            }
            _bezeichnung = value;
            OnPropertyChanged("Bezeichnung");
        }
    }

    [DisplayName("Ist eine Wohnung?")]
    public bool IstWohnung
    {
        get
        {
            return _istWohnung;
        }
        set
        {
            if (value == _istWohnung)
            {
                return;
            }
            _istWohnung = value;
            OnPropertyChanged("IstWohnung");
        }
    }

    public int CompareTo(Objekttyp other)
    {
        // Sorting uses the current culture, so the order of umlauts and case depends on the UI
        // culture.
        return string.Compare(Bezeichnung, other.Bezeichnung, StringComparison.CurrentCulture);
    }

    public override string ToString()
    {
        return Bezeichnung;
    }
}
