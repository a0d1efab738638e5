/*
 * Records an actual and a target balance at a given date for one Wohnung and one Gebäudekonto.
 * Entries sort by that date. Setters notify only on change, and GebäudekontoBezeichnung is a plain
 * display field without notification.
 */
using System;
using Lib.ViewModels;

namespace Lib.Model;
[Serializable]
public class RücklagenBestand : EditableViewModel, IComparable<RücklagenBestand>
{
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

    private int _gebäudekontoId;
    public int GebäudekontoId
    {
        get => _gebäudekontoId;
        set
        {
            if (value == _gebäudekontoId) return;
            _gebäudekontoId = value;
            OnPropertyChanged("GebäudekontoId");
        }
    }

    private DateTime _bestandAm;
    public DateTime BestandAm
    {
        get => _bestandAm;
        set
        {
            // DateTime.Equals compares ticks only, so the same tick value with a different Kind
            // counts as unchanged and raises nothing.
            if (value.Equals(_bestandAm)) return;
            _bestandAm = value;
            OnPropertyChanged("BestandAm");
        }
    }

    private double _bestandIst;
    public double BestandIst
    {
        get => _bestandIst;
        set
        {
            // double.Equals treats NaN as equal to NaN, so setting NaN again raises nothing.
            if (value.Equals(_bestandIst)) return;
            _bestandIst = value;
            OnPropertyChanged("BestandIst");
        }
    }

    private double _bestandSoll;

    public double BestandSoll
    {
        get => _bestandSoll;
        set
        {
            if (value.Equals(_bestandSoll)) return;
            _bestandSoll = value;
            OnPropertyChanged("BestandSoll");
        }
    }

    public string? GebäudekontoBezeichnung { get; set; }

    public int CompareTo([Lib.Annotations.NotNull] RücklagenBestand? other)
    {
        // Orders by BestandAm ascending. Entries with the same date and time compare as equal
        // whatever their amounts or ids.
        return BestandAm.CompareTo(other!.BestandAm);
    }
}
