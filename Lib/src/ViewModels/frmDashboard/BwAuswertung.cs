/*
 * Holds the income and expense totals for one Gebäude and exposes their difference as Summe,
 * raising change notifications so a bound view stays current. Ini copies all three values from
 * another instance in place, so an item already shown in a list can be refreshed without being
 * replaced.
 */
using System.Runtime.CompilerServices;
using Lib.Model;

namespace Lib.ViewModels.frmDashboard
{
  public class BwAuswertung : BaseViewModel
  {
    private decimal _einnahmen;

    private decimal _ausgaben;

    private Gebäude _gebäude;

    public BwAuswertung(Gebäude gebäude)
    {
        Gebäude = gebäude;
    }

    public void Ini(BwAuswertung bwAuswertung)
    {
        Gebäude = bwAuswertung.Gebäude;
        Einnahmen = bwAuswertung.Einnahmen;
        Ausgaben = bwAuswertung.Ausgaben;
    }

    public Gebäude Gebäude
    {
        get => _gebäude;
        set
        {
            if (Equals(value, _gebäude))
                return;
            _gebäude = value;
            OnPropertyChanged();
        }
    }

    public decimal Einnahmen
    {
        get => _einnahmen;
        set
        {
            if (value == _einnahmen)
                return;
            _einnahmen = value;
            OnPropertyChanged();
            // Summe has no field or setter of its own, so its change has to be announced from both
            // inputs.
            OnPropertyChanged("Summe");
        }
    }

    public decimal Ausgaben
    {
        get => _ausgaben;
        set
        {
            if (value == _ausgaben)
                return;
            _ausgaben = value;
            OnPropertyChanged();
            OnPropertyChanged("Summe");
        }
    }
    
    public decimal Summe
    {
        // Computed on each read, e.g. Einnahmen 500 and Ausgaben 200 give 300; a negative result
        // means expenses exceed income.
        get { return Einnahmen - Ausgaben; }
    }
  }
}
