/*
 * Links an Adresse to a Gebäude under a Rolle by their ids, with a free remark. Each setter stores
 * the value and notifies only when it differs from the current one.
 */
using Lib.ViewModels;

namespace Lib.Model;
public class GebäudeAdresse : EditableViewModel
{
    private int _gebäudeId;
    public int GebäudeId 
    { 
        get => _gebäudeId;
        set
        {
            // Ids are compared by value, so assigning the same id again raises nothing.
            if (value == _gebäudeId) return;
            _gebäudeId = value;
            OnPropertyChanged("GebäudeId");
        }
    }

    private int _adresseId;
    public int AdresseId
    {
        get => _adresseId;
        set
        {
            if (value == _adresseId) return;
            _adresseId = value;
            OnPropertyChanged("AdresseId");
        }
    }

    private int _rolleId;
    public int RolleId
    {
        get => _rolleId;
        set
        {
            if (value == _rolleId) return;
            _rolleId = value;
            OnPropertyChanged("RolleId");
        }
    }

    private string? _bemerkung;
    public string? Bemerkung
    {
        get => _bemerkung;
        set
        {
            // string == compares by content, so assigning a different instance with the same text
            // raises nothing, while going from null to an empty string counts as a change.
            if (value == _bemerkung) return;
            _bemerkung = value;
            OnPropertyChanged("Bemerkung");
        }
    }
}
