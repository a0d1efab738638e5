/*
 * Holds period data as change-notifying objects. Abrechnungsinfo stores two factors tied to a
 * period id, and Abrechnungsperiode stores a building id, a date range, flags and a remark. Each
 * setter returns early on an unchanged value and otherwise raises OnPropertyChanged with the
 * property name, so bound views refresh only on real changes. The static factories build a period
 * and fill Bezeichnung from the formatted date range. CompareTo orders periods by start date.
 */
#nullable enable
using System;
using Lib.ViewModels;

namespace Lib.Model;
[Serializable]
public class Abrechnungsinfo:EditableViewModel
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

    private double _primärenergiefaktor;
    public double Primärenergiefaktor
    {
        get => _primärenergiefaktor;
        set
        {
            // double.Equals treats NaN as equal to NaN, so setting NaN again raises no
            // notification.
            if (value.Equals(_primärenergiefaktor)) return;
            _primärenergiefaktor = value;
            OnPropertyChanged("Primärenergiefaktor");
        }
    }

    private double _klimafaktor;
    public double Klimafaktor
    {
        get => _klimafaktor;
        set
        {
            if (value.Equals(_klimafaktor)) return;
            _klimafaktor = value;
            OnPropertyChanged("Klimafaktor");
        }
    }
}

[Serializable]
public class Abrechnungsperiode : EditableViewModel, IComparable<Abrechnungsperiode>
{
    /// <summary>
    /// Plain auto-property, so changing GebäudeId raises no property-change notification, unlike
    /// the other fields.
    /// </summary>
    public int GebäudeId { get; set; }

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

    private DateTime _von;
    public DateTime Von
    {
        get => _von;
        set
        {
            if (value.Equals(_von)) return;
            _von = value;
            OnPropertyChanged("Von");
        }
    }

    private DateTime _bis;
    public DateTime Bis
    {
        get => _bis;
        set
        {
            if (value.Equals(_bis)) return;
            _bis = value;
            OnPropertyChanged("Bis");
        }
    }

    private bool _istHeizung;
    public bool IstHeizung
    {
        get => _istHeizung;
        set
        {
            if (value == _istHeizung) return;
            _istHeizung = value;
            OnPropertyChanged("IstHeizung");
        }
    }

    private bool _istAktiv;
    public bool IstAktiv
    {
        get => _istAktiv;
        set
        {
            if (value == _istAktiv) return;
            _istAktiv = value;
            OnPropertyChanged("IstAktiv");
        }
    }

    private bool _jahresabschlussDurchgeführt;
    public bool JahresabschlussDurchgeführt
    {
        get => _jahresabschlussDurchgeführt;
        set
        {
            if (value == _jahresabschlussDurchgeführt) return;
            _jahresabschlussDurchgeführt = value;
            OnPropertyChanged("JahresabschlussDurchgeführt");
        }
    }

    private string? _bemerkung;
    public string? Bemerkung
    {
        get => _bemerkung;
        set
        {
            if (value == _bemerkung) return;
            _bemerkung = value;
            OnPropertyChanged("Bemerkung");
        }
    }

    /// <summary>
    /// Formats both dates with the current culture's short date pattern and joins them with a
    /// hyphen. The value follows Von and Bis, but no notification is raised for this property
    /// itself.
    /// </summary>
    public string? DefaultBezeichnung => $"{Von:d}-{Bis:d}";

    /// <summary>
    /// Builds a new Periode from the current Von and Bis on every read. Later edits to the dates
    /// show up on the next read, but an object that was already returned does not follow them.
    /// </summary>
    public Periode Periode => new Periode(Von, Bis);

    public Abrechnungsinfo? Abrechnungsinfo { get; set; }

    public int CompareTo(Abrechnungsperiode? other)
    {
        // Orders by Von only, so two periods with the same start compare as equal whatever their
        // Bis.
        return DateTime.Compare(Von, other!.Von);
    }

    public override string ToString()
    {
        return Bezeichnung;
    }

    public static Abrechnungsperiode GetNewAbrechnungsperiode(int gebäudeId, DateTime von, DateTime bis, bool istHeizung)
    {
        Abrechnungsperiode abrechnungsperiode =
            new()
            {
                GebäudeId = gebäudeId,
                Von = von,
                Bis = bis,
                IstHeizung = istHeizung,
            };
        // Bezeichnung is assigned after the initializer so that DefaultBezeichnung reads the Von
        // and Bis values that were just set.
        abrechnungsperiode.Bezeichnung = abrechnungsperiode.DefaultBezeichnung;
        return abrechnungsperiode;
    }
    public static Abrechnungsperiode GetNewAbrechnungsperiodeAktuell(int gebäudeId, bool istHeizung)
    {
        // Spans the whole calendar year of the local date at call time, from 1 January through 31
        // December.
        var von = new DateTime(DateTime.Today.Year, 1, 1);
        var bis = new DateTime(DateTime.Today.Year, 12, 31);
        return GetNewAbrechnungsperiode(gebäudeId, von, bis, istHeizung);
    }

    public Abrechnungsperiode ShallowCopy()
    {
        // MemberwiseClone copies field values, so the copy refers to the same Abrechnungsinfo
        // instance as the original.
        return (Abrechnungsperiode)MemberwiseClone();
    }
}
