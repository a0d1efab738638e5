/*
 * Links one case to one address, optionally in a role. Each of its three ids notifies only when it
 * actually changes.
 */
using Lib.ViewModels;

namespace Lib.Model
{
    public class VorgangAdresse : EditableViewModel
    {
        private int _vorgangId;
        private int _adresseId;
        private int? _rolleId;

        public int VorgangId
        {
            get => _vorgangId;
            set
            {
                if (value == _vorgangId) return;
                _vorgangId = value;
                OnPropertyChanged();
            }
        }
        public int AdresseId
        {
            get => _adresseId;
            set
            {
                if (value == _adresseId) return;
                _adresseId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Nullable: null means the link has no role. Setting null again is detected by the lifted
        /// == and raises no notification.
        /// </summary>
        public int? RolleId
        {
            get => _rolleId;
            set
            {
                if (value == _rolleId) return;
                _rolleId = value;
                OnPropertyChanged();
            }
        }
    }
}
