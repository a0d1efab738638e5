/*
 * Edits a booking's text and income type on local copies, leaving the booking unchanged until
 * BuchungFüllen writes them back.
 */
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;

namespace Lib.ViewModels.frmBuchungen
{
    public class EinnahmeBearbeitenViewModel : BaseViewModel
    {
        [NotNull]
        private readonly Buchung _buchung;

        private string       _buchungstext;
        private EinnahmeArt _einnahmeart;

        public EinnahmeBearbeitenViewModel([NotNull] Buchung buchung)
        {
            _buchung = buchung;

            // Values are copied in through the setters; no handler can be attached yet, so these
            // notifications reach no one.
            Buchungstext = _buchung.Buchungstext;
            Einnahmeart = _buchung.Einnahmeart;
        }

        /// <summary>
        /// Read from the booking each time; IstMieter is simply its negation.
        /// </summary>
        public bool IstEigentümer => _buchung.IstEigentümer;

        public bool IstMieter => !IstEigentümer;

        public string Buchungstext
        {
            get => _buchungstext;
            set
            {
                if (value == _buchungstext) return;
                _buchungstext = value;
                OnPropertyChanged(nameof(Buchungstext));
            }
        }

        public EinnahmeArt Einnahmeart
        {
            get => _einnahmeart;
            set
            {
                if (value == _einnahmeart) return;
                _einnahmeart = value;
                OnPropertyChanged(nameof(Einnahmeart));
            }
        }

        /// <summary>
        /// Call this only once editing is accepted: it overwrites both fields on the booking that
        /// was passed in and returns that same instance.
        /// </summary>
        public Buchung BuchungFüllen()
        {
            _buchung.Buchungstext = Buchungstext;
            _buchung.Einnahmeart = Einnahmeart;

            return _buchung;
        }
    }
}
