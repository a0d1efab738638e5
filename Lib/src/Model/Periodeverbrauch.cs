/*
 * Records one Wohnung's heating and warm-water consumption for one Abrechnungsperiode. Both values
 * are nullable, so an empty reading stays distinct from zero. The ids and readings notify on
 * change, while Person and Abrechnungsperiode are plain references.
 */
#nullable enable
using Lib.ViewModels;

namespace Lib.Model;
public class Periodeverbrauch:EditableViewModel
{
    private int _abrechnungsperiodeId;
    public int AbrechnungsperiodeId
    {
        get => _abrechnungsperiodeId;
        set
        {
            if (value == _abrechnungsperiodeId) return;
            _abrechnungsperiodeId = value;
            OnPropertyChanged("AbrechnungsperiodeId");
        }
    }

    private int _wohnungId;
    public int WohnungId
    {
        get => _wohnungId;
        set
        {
            if (value == _wohnungId) return;
            _wohnungId = value;
            OnPropertyChanged("WohnungId");
        }
    }

    private double? _verbrauchHeizung;
    public double? VerbrauchHeizung
    {
        get => _verbrauchHeizung;
        set
        {
            // Nullable Equals makes null against 0 a change, so clearing a reading of 0 still
            // notifies.
            if (value.Equals(_verbrauchHeizung)) return;
            _verbrauchHeizung = value;
            OnPropertyChanged("VerbrauchHeizung");
        }
    }

    private double? _verbrauchWarmwasser;
    public double? VerbrauchWarmwasser
    {
        get => _verbrauchWarmwasser;
        set
        {
            if (value.Equals(_verbrauchWarmwasser)) return;
            _verbrauchWarmwasser = value;
            OnPropertyChanged("VerbrauchWarmwasser");
        }
    }

    /// <summary>
    /// Plain properties without notification; this class does not update them when WohnungId or
    /// AbrechnungsperiodeId change.
    /// </summary>
    public IPerson? Person { get; set; }
    public Abrechnungsperiode? Abrechnungsperiode { get; set; }
}
