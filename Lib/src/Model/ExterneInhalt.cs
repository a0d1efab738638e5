/*
 * Stores a named piece of content (Bezeichnung, Inhalt) whose setters notify only on real changes,
 * and tells whether the content is an HTTP reference.
 */
using Lib.Helpers;

namespace Lib.Model
{
    public class ExterneInhalt : ViewModels.EditableViewModel
    {
        #region externe Member
        private string _bezeichnung;
        private string _inhalt;
        #endregion

        #region Properties
        public string Bezeichnung
        {
            get { return _bezeichnung; }
            set
            {
                if (value == _bezeichnung) return;
                _bezeichnung = value;
                OnPropertyChanged("Bezeichnung");
            }
        }

        public string Inhalt
        {
            get { return _inhalt; }
            set
            {
                if (value == _inhalt) return;
                _inhalt = value;
                OnPropertyChanged("Inhalt");
            }
        }

        /// <summary>
        /// Evaluated from the current Inhalt on every read via UriHelper.IstDasHttp; the Inhalt
        /// setter raises no notification for IstHttp.
        /// </summary>
        public bool IstHttp => UriHelper.IstDasHttp(Inhalt);
        #endregion
    }
}
