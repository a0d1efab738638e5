/*
 * Models a reusable booking template for one building and one bank account, with a name, an
 * amount, a booking text and a Beleg. It also holds navigation objects and a list of distribution
 * lines. Setters notify only on change, and CompareTo and BezeichnungMitDaten serve sorting and
 * display.
 */
using System;
using System.Collections.Generic;
using Lib.ViewModels;

namespace Lib.Model;
public class Buchungsvorlage : EditableViewModel, IComparable<Buchungsvorlage>
{
    private int _gebäudeId;
    public int GebäudeId
    {
        get => _gebäudeId;
        set
        {
            if (value == _gebäudeId) return;
            _gebäudeId = value;
            OnPropertyChanged("GebäudeId");
        }
    }

    private int _bankkontoId;
    public int BankkontoId
    {
        get => _bankkontoId;
        set
        {
            if (value == _bankkontoId) return;
            _bankkontoId = value;
            OnPropertyChanged("BankkontoId");
        }
    }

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

    private string? _buchungstext;
    public string? Buchungstext
    {
        get => _buchungstext;
        set
        {
            if (value == _buchungstext) return;
            _buchungstext = value;
            OnPropertyChanged("Buchungstext");
        }
    }

    private string? _beleg;
    public string? Beleg
    {
        get => _beleg;
        set
        {
            if (value == _beleg) return;
            _beleg = value;
            OnPropertyChanged("Beleg");
        }
    }

    /// <summary>
    /// These objects are set separately from GebäudeId and BankkontoId, and this class does not
    /// keep them in sync with those ids.
    /// </summary>
    public Gebäude? Gebäude { get; set; }

    public Bankkonto? Bankkonto { get; set; }

    /// <summary>
    /// Null until it is assigned, so callers reading the distribution lines must allow for a
    /// missing list.
    /// </summary>
    public List<BuchungsvorlageVerteilung>? Verteilungen { get; set; }

    /// <summary>
    /// Formats the amount as currency in the current culture. A null Beleg or Buchungstext shows as
    /// empty quotes, for example Beleg:''.
    /// </summary>
    public string? BezeichnungMitDaten => $"{Bezeichnung} ({Betrag:C})    Beleg:'{Beleg}'    Text:'{Buchungstext}'";

    public int CompareTo(Buchungsvorlage? other)
    {
        // With current-culture comparison, a null Bezeichnung sorts before any non-null one.
        return string.Compare(Bezeichnung, other!.Bezeichnung, StringComparison.CurrentCulture);
    }
}
