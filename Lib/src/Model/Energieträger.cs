/*
 * Links a Brennstoff id to an Abrechnungsinfo id with a numeric Anteil. Each setter stores the
 * value and notifies bound views only when it differs from the current value.
 */
#nullable enable
using Lib.ViewModels;

namespace Lib.Model;
public class Energieträger:EditableViewModel
{
    private int _abrechnungsinfoId;

    public int AbrechnungsinfoId
    {
        get => _abrechnungsinfoId;
        set
        {
            if (value == _abrechnungsinfoId) return;
            _abrechnungsinfoId = value;
            OnPropertyChanged("AbrechnungsinfoId");
            OnPropertyChanged("AbrechnungsinfoId");
        }
    }

    private int _brennstoffId;

    public int BrennstoffId
    {
        get => _brennstoffId;
        set
        {
            if (value == _brennstoffId) return;
            _brennstoffId = value;
            OnPropertyChanged("BrennstoffId");
            OnPropertyChanged("BrennstoffId");
        }
    }

    private double _anteil;

    public double Anteil
    {
        get => _anteil;
        set
        {
            // Stored as given; no range is checked here, so any double, including a negative one,
            // is accepted.
            if (value.Equals(_anteil)) return;
            _anteil = value;
            OnPropertyChanged("Anteil");
        }
    }
}
