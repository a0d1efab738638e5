/*
 * Models one entry belonging to a Vorgang, with a type id, an order number, a description, due and
 * done dates and a flag. Each setter notifies only when the value changes. CompareTo sorts by
 * OrderNr and falls back to Id when the order numbers tie.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Lib.ViewModels;

namespace Lib.Model;
public class Aktivität : EditableViewModel, IComparable<Aktivität>
{
    private int _vorgangId;
    public int VorgangId
    {
        get => _vorgangId;
        set
        {
            if (value == _vorgangId) return;
            _vorgangId = value;
            OnPropertyChanged("VorgangId");
        }
    }

    private int _aktivitätsartId;
    public int AktivitätsartId
    {
        get => _aktivitätsartId;
        set
        {
            if (value == _aktivitätsartId) return;
            _aktivitätsartId = value;
            OnPropertyChanged("AktivitätsartId");
        }
    }

    private int _orderNr;
    public int OrderNr
    {
        get => _orderNr;
        set
        {
            if (value == _orderNr) return;
            _orderNr = value;
            OnPropertyChanged("OrderNr");
        }
    }

    private string? _beschreibung;
    /// <summary>
    /// The 255 limit is a data-annotation attribute only; the setter itself accepts longer text, so
    /// the limit applies only where attributes are validated.
    /// </summary>
    [MaxLength(255)]
    public string? Beschreibung
    {
        get => _beschreibung;
        set
        {
            if (value == _beschreibung) return;
            _beschreibung = value;
            OnPropertyChanged("Beschreibung");
        }
    }

    private DateTime? _fälligAm;
    public DateTime? FälligAm
    {
        get => _fälligAm;
        set
        {
            // Nullable.Equals treats two nulls as equal and a null against a date as different, so
            // clearing an already empty date sends no notification.
            if (Nullable.Equals(value,_fälligAm)) return;
            _fälligAm = value;
            OnPropertyChanged("FälligAm");
        }
    }

    private DateTime? _erledigtAm;
    public DateTime? ErledigtAm
    {
        get => _erledigtAm;
        set
        {
            // Same null handling as FälligAm: setting a date on an empty value, or clearing a set
            // date, always notifies.
            if (Nullable.Equals(value,_erledigtAm)) return;
            _erledigtAm = value;
            OnPropertyChanged("ErledigtAm");
        }
    }

    private bool _istTermin;
    public bool IstTermin
    {
        get => _istTermin;
        set
        {
            if (value == _istTermin) return;
            _istTermin = value;
            OnPropertyChanged("IstTermin");
        }
    }

    public int CompareTo(Aktivität? other)
    {
        var compareTo = OrderNr.CompareTo(other!.OrderNr);
        // Example: OrderNr 3 against 3 falls through to Id, so Id 7 sorts before Id 9. OrderNr 2
        // against 5 returns a negative result without looking at Id.
        if (compareTo == 0) compareTo = Id.CompareTo(other.Id);
        return compareTo;
    }
}
