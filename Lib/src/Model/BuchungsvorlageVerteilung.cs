/*
 * Models one line that distributes a template onto an Umlagekonto, with an amount and a quantity.
 * The display properties read the linked Umlagekonto: its name with number, and a quantity string
 * only when that account reports LagerfähigAll.
 */
using System;
using Lib.ViewModels;

namespace Lib.Model;
public class BuchungsvorlageVerteilung : EditableViewModel
{
    private int _buchunngsvorlageId;
    public int BuchunngsvorlageId
    {
        get => _buchunngsvorlageId;
        set
        {
            if (value == _buchunngsvorlageId) return;
            _buchunngsvorlageId = value;
            OnPropertyChanged("BuchunngsvorlageId");
        }
    }

    private int _umlagekontoId;
    public int UmlagekontoId
    {
        get => _umlagekontoId;
        set
        {
            if (value == _umlagekontoId) return;
            _umlagekontoId = value;
            OnPropertyChanged("UmlagekontoId");
        }
    }

    private double _betrag;
    public double Betrag
    {
        get => _betrag;
        set
        {
            if (value.Equals(_betrag)) return;
            _betrag = value;
            OnPropertyChanged("Betrag");
        }
    }

    private double _menge;
    public double Menge
    {
        get => _menge;
        set
        {
            if (value.Equals(_menge)) return;
            _menge = value;
            OnPropertyChanged("Menge");
        }
    }

    private Umlagekonto? _umlagekonto;

    public Umlagekonto? Umlagekonto
    {
        get => _umlagekonto;
        set
        {
            // Uses object Equals, so assigning the same instance again is ignored. Whether a
            // different but equal account is ignored depends on Umlagekonto's own Equals.
            if (Equals(value, _umlagekonto)) return;
            _umlagekonto = value;
            OnPropertyChanged("Umlagekonto");
        }
    }

    /// <summary>
    /// Computed on each read and never announced by any setter here; setting Umlagekonto raises
    /// only its own name.
    /// </summary>
    public string? UmlagekontoBezeichnung => Umlagekonto?.BezeichnungMitNummer;

    public string MengeString => GetMengeString();
    
    private string GetMengeString()
    {
        string ergebnis = "";
        // A missing Umlagekonto counts as false through the null-coalescing default, which yields
        // an empty string.
        if ((Umlagekonto?.LagerfähigAll??false))
        {
            var menge = Menge;
            // Appends the unit to the custom numeric format, so four decimal places are always
            // shown. For example, Menge 2.5 with unit m³ gives 2.5000 m³, with the decimal
            // separator taken from the culture.
            ergebnis = menge.ToString("0.0000 " + Umlagekonto?.Verbrauchseinheit);
        }
        return ergebnis;
    }
}
