/*
 * Holds only the enabled state of a dialog's OK button and raises a notification only when that
 * state actually changes.
 */
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels
{
    public class DlgAvvViewModel : BaseViewModel
    {
        private bool _okEnabled;
        public bool OkEnabled
        {
            get => _okEnabled;
            set
            {
                if (value == _okEnabled) return;
                _okEnabled = value;
                OnPropertyChanged();
            }
        }
    }
}
