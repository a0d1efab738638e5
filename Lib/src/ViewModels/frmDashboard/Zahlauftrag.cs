/*
 * Holds the payment-order totals for one building on the dashboard: supplier transfers, user
 * transfers and user direct debits. Each setter compares with the stored value and raises change
 * notification only when it differs, so bound views refresh just on real changes.
 */
using System;
using Lib.DB;
using Lib.Model;

namespace Lib.ViewModels.frmDashboard
{
   public class Zahlauftrag : BaseViewModel
   {
      private double _überweisungenLieferanten;
      private double _überweisungenNutzer;
      private double _lastschriftenNutzer;
      private Gebäude _gebäude;

      public Zahlauftrag(Gebäude gebäude)
      {
         Gebäude = gebäude;
      }

      /// <summary>
      /// Copies another instance's building and totals through the setters, so only properties
      /// whose values differ raise notifications; other must be non-null.
      /// </summary>
      public void Ini(Zahlauftrag other)
      {
         Gebäude = other.Gebäude;
         ÜberweisungenLieferanten = other._überweisungenLieferanten;
         ÜberweisungenNutzer = other._überweisungenNutzer;
         LastschriftenNutzer = other._lastschriftenNutzer;
      }

      public Gebäude Gebäude
      {
         get => _gebäude;
         set
         {
            // The static Equals treats two nulls as equal and otherwise uses the building's own
            // Equals.
            if (Equals(value, _gebäude)) return;
            _gebäude = value;
            OnPropertyChanged(nameof(Gebäude));
         }
      }

      public double ÜberweisungenLieferanten
      {
         get => _überweisungenLieferanten;
         set
         {
            if (_überweisungenLieferanten.Equals(value)) return;
            _überweisungenLieferanten = value;
            OnPropertyChanged(nameof(ÜberweisungenLieferanten));
         }
      }

      public double ÜberweisungenNutzer
      {
         get => _überweisungenNutzer;
         set
         {
            if (_überweisungenNutzer.Equals(value)) return;
            _überweisungenNutzer = value;
            OnPropertyChanged(nameof(ÜberweisungenNutzer));
         }
      }

      public double LastschriftenNutzer
      {
         get => _lastschriftenNutzer;
         set
         {
            if (_lastschriftenNutzer.Equals(value)) return;
            _lastschriftenNutzer = value;
            OnPropertyChanged(nameof(LastschriftenNutzer));
         }
      }
   }
}
