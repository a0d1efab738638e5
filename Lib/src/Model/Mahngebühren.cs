/*
 * Holds the settings for three dunning levels, each with a day count, title, text and fee, plus a
 * flag for using the building's bank. Each level is stored in its own fields and exposed through
 * numbered properties (Tage1, Titel1, Text1, Gebühren1 and so on), so code addressing a level must
 * pick the matching suffix. Every setter skips unchanged values and notifies under its public
 * property name. Nothing here checks that the day counts rise from level to level or that fees are
 * non-negative.
 */
using System.ComponentModel;

namespace Lib.Model
{
    public class Mahngebühren : ViewModels.EditableViewModel
    {
        /// <summary>
        /// Browsable(false) hides this key from property grids that honour System.ComponentModel
        /// attributes; it is a plain auto-property and does not notify.
        /// </summary>
        [Browsable(false)]
        public string StringId { get; set; }

        #region Member
        /// <summary>
        /// Day counts for levels 1 to 3; they are stored independently, with no ordering enforced
        /// between them.
        /// </summary>
        private int _tage1;
        private int _tage2;
        private int _tage3;
        /// <summary>
        /// Backing fields are named by level (_mahnstufeNTitel), while the public properties are
        /// named Titel1 to Titel3, so the notification strings use the property names.
        /// </summary>
        private string _mahnstufe1Titel;
        private string _mahnstufe2Titel;
        private string _mahnstufe3Titel;
        private string _mahnstufe1Text;
        private string _mahnstufe2Text;
        private string _mahnstufe3Text;
        /// <summary>
        /// Fees per level as doubles; their setters use Equals, so NaN set twice notifies only
        /// once.
        /// </summary>
        private double _mahnstufe1Gebühren;
        private double _mahnstufe2Gebühren;
        private double _mahnstufe3Gebühren;
        private bool _bankVomGebäude;
        #endregion
        #region Properties
        /// <summary>
        /// Notifies with the literal "Tage1"; a renamed property would need this string changed by
        /// hand.
        /// </summary>
        public int Tage1
        {
            get { return _tage1; }
            set
            {
                if (value == _tage1) return;
                _tage1 = value;
                OnPropertyChanged("Tage1");
            }
        }

        public int Tage2
        {
            get { return _tage2; }
            set
            {
                if (value == _tage2) return;
                _tage2 = value;
                OnPropertyChanged("Tage2");
            }
        }

        public int Tage3
        {
            get { return _tage3; }
            set
            {
                if (value == _tage3) return;
                _tage3 = value;
                OnPropertyChanged("Tage3");
            }
        }

        /// <summary>
        /// Exposes _mahnstufe1Titel; the property name differs from the field name, and bindings
        /// use the property name.
        /// </summary>
        public string Titel1
        {
            get { return _mahnstufe1Titel; }
            set
            {
                if (value == _mahnstufe1Titel) return;
                _mahnstufe1Titel = value;
                OnPropertyChanged("Titel1");
            }
        }

        public string Titel2
        {
            get { return _mahnstufe2Titel; }
            set
            {
                if (value == _mahnstufe2Titel) return;
                _mahnstufe2Titel = value;
                OnPropertyChanged("Titel2");
            }
        }

        public string Titel3
        {
            get { return _mahnstufe3Titel; }
            set
            {
                if (value == _mahnstufe3Titel) return;
                _mahnstufe3Titel = value;
                OnPropertyChanged("Titel3");
            }
        }

        /// <summary>
        /// Level texts follow the same pattern as the titles: an equality guard, then one
        /// notification.
        /// </summary>
        public string Text1
        {
            get { return _mahnstufe1Text; }
            set
            {
                if (value == _mahnstufe1Text) return;
                _mahnstufe1Text = value;
                OnPropertyChanged("Text1");
            }
        }

        public string Text2
        {
            get { return _mahnstufe2Text; }
            set
            {
                if (value == _mahnstufe2Text) return;
                _mahnstufe2Text = value;
                OnPropertyChanged("Text2");
            }
        }

        public string Text3
        {
            get { return _mahnstufe3Text; }
            set
            {
                if (value == _mahnstufe3Text) return;
                _mahnstufe3Text = value;
                OnPropertyChanged("Text3");
            }
        }

        /// <summary>
        /// Equals on double is used so that NaN compares as unchanged, unlike ==.
        /// </summary>
        public double Gebühren1
        {
            get { return _mahnstufe1Gebühren; }
            set
            {
                if (value.Equals(_mahnstufe1Gebühren)) return;
                _mahnstufe1Gebühren = value;
                OnPropertyChanged("Gebühren1");
            }
        }

        public double Gebühren2
        {
            get { return _mahnstufe2Gebühren; }
            set
            {
                if (value.Equals(_mahnstufe2Gebühren)) return;
                _mahnstufe2Gebühren = value;
                OnPropertyChanged("Gebühren2");
            }
        }

        public double Gebühren3
        {
            get { return _mahnstufe3Gebühren; }
            set
            {
                if (value.Equals(_mahnstufe3Gebühren)) return;
                _mahnstufe3Gebühren = value;
                OnPropertyChanged("Gebühren3");
            }
        }

        /// <summary>
        /// The only setter in this class that uses nameof, so it stays correct if the property is
        /// renamed.
        /// </summary>
        public bool BankVomGebäude
        {
            get { return _bankVomGebäude; }
            set
            {
                if (value == _bankVomGebäude) return;
                _bankVomGebäude = value;
                OnPropertyChanged(nameof(BankVomGebäude));
            }
        }
        #endregion
    }
}
