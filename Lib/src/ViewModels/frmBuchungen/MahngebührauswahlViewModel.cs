/*
 * Lets a user pick a dunning level and fills Betrag with the fee stored for that level. The fees
 * are loaded once from the database in the constructor, and Betrag can still be overwritten
 * afterwards.
 */
using Lib.Annotations;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.frmBuchungen
{
    public class MahngebührauswahlViewModel : BaseViewModel
    {
        [NotNull]
        private readonly Mahngebühren _mahngebühren;

        private Mahnstufen _mahnstufe;
        private double     _betrag;

        public MahngebührauswahlViewModel()
        {
            _mahngebühren = new MahngebührenManager(Global.Database).SelectById();

            // If the field already equals Mahnstufe1, the setter returns early, so the explicit
            // call makes sure Betrag is filled.
            Mahnstufe = Mahnstufen.Mahnstufe1;
            MahnstufeChanged();
        }

        public Mahnstufen Mahnstufe
        {
            get => _mahnstufe;
            set
            {
                if (value == _mahnstufe) return;
                _mahnstufe = value;
                OnPropertyChanged(nameof(Mahnstufe));
                MahnstufeChanged();
            }
        }

        public double Betrag
        {
            get => _betrag;
            set
            {
                if (value.Equals(_betrag)) return;
                _betrag = value;
                OnPropertyChanged(nameof(Betrag));
            }
        }

        private void MahnstufeChanged()
        {
            // Each level copies its stored fee, replacing any hand-entered amount on every level
            // change. A level outside these three leaves Betrag unchanged.
            switch (Mahnstufe)
            {
                case Mahnstufen.Mahnstufe1:
                    Betrag = _mahngebühren.Gebühren1;
                    break;
                case Mahnstufen.Mahnstufe2:
                    Betrag = _mahngebühren.Gebühren2;
                    break;
                case Mahnstufen.Mahnstufe3:
                    Betrag = _mahngebühren.Gebühren3;
                    break;
            }
        }
    }
}
