/*
 * Holds a bindable apartment list, set once through the constructor, and a selection that starts
 * null; both setters ignore a value equal to the current one, so repeated assignments raise no
 * notifications.
 */
using System;
using System.ComponentModel;

namespace Lib.ViewModels.frmBooking
{
   /// <summary>
   /// Holds the apartment list and the current selection. ValueChanged fires after PropertyChanged,
   /// and only when the selection really changes.
   /// </summary>
   public class WohnungenViewModel : BaseViewModel
   {
      private BindingList<WohnungViewModel> _wohnungen;
      private WohnungViewModel _wohnung;


      public event EventHandler<EventArgs> ValueChanged;

      public WohnungenViewModel(BindingList<WohnungViewModel> wohnungen)
      {
         Wohnungen = wohnungen;
      }

      public BindingList<WohnungViewModel> Wohnungen
      {
         get => _wohnungen;
         set
         {
            // BindingList does not override Equals, so this compares references: assigning a
            // different list with the same items still notifies.
            if (Equals(value, _wohnungen)) return;
            _wohnungen = value;
            OnPropertyChanged(nameof(Wohnungen));
         }
      }

      public WohnungViewModel Wohnung
      {
         get => _wohnung;
         set
         {
            if (Equals(value, _wohnung)) return;
            _wohnung = value;
            OnPropertyChanged(nameof(Wohnung));
            // Handlers read the new selection, because the field is assigned before this event
            // runs.
            ValueChanged?.Invoke(this, EventArgs.Empty);
         }
      }
   }
}
