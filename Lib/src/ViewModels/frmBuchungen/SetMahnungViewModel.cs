/*
 * Edits the reminder level and reminder date of one open item. The constructor copies Mahnstufe
 * and Mahndatum from the OffenePosten into bindable properties, and DatenÜbernehmen writes both
 * back to that same object.
 */
using System;
using Lib.Annotations;
using Lib.Model;

namespace Lib.ViewModels.frmBuchungen
{
    public class SetMahnungViewModel : BaseViewModel
    {
        [NotNull] private readonly OffenePosten _offenePosten;

        private int _mahnstufe;

        private DateTime _datum;

        public SetMahnungViewModel([NotNull] OffenePosten op)
        {
            _offenePosten = op;

            Mahnstufe = op.Mahnstufe;
            Datum     = op.Mahndatum;
        }


        /// <summary>
        /// Until this is called the open item keeps its old values, so leaving the form without
        /// calling it discards the edits.
        /// </summary>
        public void DatenÜbernehmen()
        {
            _offenePosten.Mahnstufe = Mahnstufe;
            _offenePosten.Mahndatum = Datum;
        }

        public int Mahnstufe
        {
            get
            {
                return _mahnstufe;
            }
            set
            {
                if (value == _mahnstufe)
                {
                    return;
                }

                _mahnstufe = value;
                OnPropertyChanged("Mahnstufe");
            }
        }


        public DateTime Datum
        {
            get
            {
                return _datum;
            }
            set
            {
                if (value.Equals(_datum))
                {
                    return;
                }

                _datum = value;
                OnPropertyChanged("Datum");
            }
        }
    }
}
