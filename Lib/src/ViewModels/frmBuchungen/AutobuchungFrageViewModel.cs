/*
 * Shows the details of an existing receivable. The constructor copies month, apartment, account
 * and booking type from a ForderungVorhandenEventArgs into four bindable string properties and
 * keeps the args object itself in Args. Each setter calls OnPropertyChanged only when the new
 * value differs from the stored one.
 */
using Lib.Annotations;
using Lib.Events;

namespace Lib.ViewModels.frmBuchungen
{
    public class AutobuchungFrageViewModel : BaseViewModel
    {
        private string _monat;

        private string _wohnung;

        private string _konto;

        private string _einnahmeart;


        public AutobuchungFrageViewModel([NotNull] ForderungVorhandenEventArgs e)
        {
            // Args is set first and holds the whole event object. The four properties below are
            // copies taken once here, and nothing in this class writes edits to them back into
            // Args.
            Args = e;
            Monat = e.Monat;
            Wohnung = e.Wohnung;
            Konto = e.Konto;
            // Einnahmeart takes its value from the args' Buchart member.
            Einnahmeart = e.Buchart;
        }


        [NotNull]
        public ForderungVorhandenEventArgs Args { get; set; }

        public string Monat
        {
            get
            {
                return _monat;
            }
            set
            {
                if (value == _monat)
                {
                    return;
                }

                _monat = value;
                OnPropertyChanged("Monat");
            }
        }

        public string Wohnung
        {
            get
            {
                return _wohnung;
            }
            set
            {
                if (value == _wohnung)
                {
                    return;
                }

                _wohnung = value;
                OnPropertyChanged("Wohnung");
            }
        }

        public string Konto
        {
            get
            {
                return _konto;
            }
            set
            {
                if (value == _konto)
                {
                    return;
                }

                _konto = value;
                OnPropertyChanged("Konto");
            }
        }


        public string Einnahmeart
        {
            get
            {
                return _einnahmeart;
            }
            set
            {
                if (value == _einnahmeart)
                {
                    return;
                }

                _einnahmeart = value;
                OnPropertyChanged("Einnahmeart");
            }
        }
    }
}
