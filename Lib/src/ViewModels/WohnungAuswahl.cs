/*
 * Wraps a Wohnung with a selection flag, so a list of apartments can be ticked and each change to
 * the tick is reported through PropertyChanged.
 */
using Lib.Annotations;
using Lib.Model;
namespace Lib.ViewModels
{
    public class WohnungAuswahl : BaseViewModel
    {      
        private readonly Wohnung _wohnung;
        private bool _ausgewählt;

        public WohnungAuswahl([NotNull] Wohnung wohnung, bool ausgewählt)
        {
            _wohnung = wohnung;
            // Assigned to the field directly, so the initial value raises no PropertyChanged.
            _ausgewählt = ausgewählt;
        }

        public WohnungAuswahl()
        {
        }

        public bool Ausgewählt
        {
            get => _ausgewählt;
            set
            {
                if (value == _ausgewählt) return;
                _ausgewählt = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Bezeichnung and Id read through to the Wohnung passed to the first constructor.
        /// </summary>
        public string Bezeichnung => _wohnung.BezeichnungMitNummer;

        public int Id => _wohnung.Id;
    }
}
