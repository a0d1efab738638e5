/*
 * One node of the explorer tree, holding a label, expand and selection state, and child nodes.
 * Each of these raises a change notification only when its value actually changes. Original holds
 * the model behind the node and has no notification.
 */
using System.Collections.ObjectModel;

namespace Lib.ViewModels.ctrlExplorer
{
    public class ItemViewModel : BaseViewModel
    {
        private string _bezeichnung;
        private bool _isExpanded;
        private ObservableCollection<ItemViewModel> _objekte;
        private bool _isSelected;

        public string Bezeichnung
        {
            get { return _bezeichnung; }
            set
            {
                if (value == _bezeichnung) return;
                _bezeichnung = value;
                OnPropertyChanged(nameof(Bezeichnung));
            }
        }

        /// <summary>
        /// True only when Original is a string. ExplorerHelper's nodes hold models or null, so this
        /// is false for all of them.
        /// </summary>
        public bool IstKategorie => Original is string;
        
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value == _isExpanded) return;
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }
        
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected) return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Changes made after binding are not announced to the view.
        /// </summary>
        public object Original { get; set; }

        public ObservableCollection<ItemViewModel> Objekte
        {
            get { return _objekte; }
            set
            {
                if (Equals(value, _objekte)) return;
                _objekte = value;
                OnPropertyChanged(nameof(Objekte));
            }
        }
    }
}
