/*
 * Edits only the data-protection dates and the restriction text of an Adresse, writing straight
 * through to it. Each setter ignores an equal value, stores the new one on the address and raises
 * its property name. EinschränkungenEnabled follows the consent signing date.
 */
using System;
using Lib.Model;

namespace Lib.ViewModels.frmAdresse
{
    public class AdressedatenschutzViewModel : BaseViewModel
    {
        private readonly Adresse _adresse;

        /// <summary>
        /// Changes go directly to the given Adresse; a null adresse fails on the first property
        /// access.
        /// </summary>
        public AdressedatenschutzViewModel(Adresse adresse)
        {
            _adresse = adresse;
        }

        public DateTime? EinwilligungGedrucktAm
        {
            get => _adresse.EinwilligungGedrucktAm;
            set
            {
                // Nullable equality treats two nulls, or two equal dates, as no change.
                if (value.Equals(_adresse.EinwilligungGedrucktAm)) return;
                _adresse.EinwilligungGedrucktAm = value;
                OnPropertyChanged(nameof(EinwilligungGedrucktAm));
            }
        }

        public DateTime? EinwilligungUnterschriebenAm
        {
            get => _adresse.EinwilligungUnterschriebenAm;
            set
            {
                if (value.Equals(_adresse.EinwilligungUnterschriebenAm)) return;
                _adresse.EinwilligungUnterschriebenAm = value;
                OnPropertyChanged(nameof(EinwilligungUnterschriebenAm));
                // EinschränkungenEnabled depends on this date, so it is re-announced with it.
                OnPropertyChanged(nameof(EinschränkungenEnabled));
            }
        }

        public DateTime? VerschwiegenheitGedrucktAm
        {
            get => _adresse.VerschwiegenheitGedrucktAm;
            set
            {
                if (value.Equals(_adresse.VerschwiegenheitGedrucktAm)) return;
                _adresse.VerschwiegenheitGedrucktAm = value;
                OnPropertyChanged(nameof(VerschwiegenheitGedrucktAm));
            }
        }

        public DateTime? VerschwiegenheitUnterschriebenAm
        {
            get => _adresse.VerschwiegenheitUnterschriebenAm;
            set
            {
                if (value.Equals(_adresse.VerschwiegenheitUnterschriebenAm)) return;
                _adresse.VerschwiegenheitUnterschriebenAm = value;
                OnPropertyChanged(nameof(VerschwiegenheitUnterschriebenAm));
            }
        }

        public DateTime? AuskunftErteiltAm
        {
            get => _adresse.AuskunftErteiltAm;
            set
            {
                if (value.Equals(_adresse.AuskunftErteiltAm)) return;
                _adresse.AuskunftErteiltAm = value;
                OnPropertyChanged(nameof(AuskunftErteiltAm));
            }
        }

        public string Einschränkungen
        {
            get => _adresse.Einschränkungen;
            set
            {
                // Unlike AdresseViewModel, this class has no EinschränkungVorhanden flag, so only
                // this name is raised.
                if (value == _adresse.Einschränkungen) return;
                _adresse.Einschränkungen = value;
                OnPropertyChanged(nameof(Einschränkungen));
            }
        }

        /// <summary>
        /// True once a consent signing date is set; null disables restriction entry.
        /// </summary>
        public bool EinschränkungenEnabled => EinwilligungUnterschriebenAm != null;
    }
}
