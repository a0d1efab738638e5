/*
 * Holds the import items for a collective import, or for one bank account's statements when a
 * Bankkonto is given, and keeps the OK button's label and enabled state in step with which items
 * are ticked for import. RefreshButtons recounts on each change reported by the helper or by the
 * currently selected item. Only the selected item is watched: the SelectedItem setter moves the
 * PropertyChanged subscription from the old item to the new one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Lib.Annotations;
using Lib.DB;
using Lib.Model;
using Lib.Parameters;
using Lib.Tasks;

namespace Lib.ViewModels
{
    public class SammelImportViewModel : BaseViewModel
    {

        private string _title;
        #region Felder
        private string _btnOkBezeichnung = "dynamische Bezeichnung";
        private bool _btnOkEnabled;
        private readonly Bankkonto _bankkonto;
        private SammelimportItem _selectedItem;
        #endregion
        public SammelImportViewModel(Database database, Bankkonto bankkonto)
        {

            var helper = new SammelimportHelper(database);
            _bankkonto = bankkonto;

            // Daten must be filled before RefreshButtons runs, because RefreshButtons reads it.
            Daten = bankkonto == null ? helper.GetData() : helper.GetData(bankkonto);
            helper.PropertyChanged += HelperPropertyChanged;
            RefreshButtons();
            Title = bankkonto == null ? "Sammelimport" : "Import Bankauszüge";
        }

        private void HelperPropertyChanged(object sender, EventArgs e)
        {
            RefreshButtons();
        }

        private void RefreshButtons()
        {
            // The property pattern skips null entries and keeps only items with Import set.
            // Example: with no bank account and three ticked items, the label reads "3 Bankkonten
            // im Stapel abrufen" and the button is enabled; with none ticked, the button is
            // disabled.
            var auswahl = Daten.FindAll(x => x is {Import:true});
            var anz = auswahl.Count;
            var bezeichnung= _bankkonto == null ? $"{anz} Bankkonten im Stapel abrufen" : "Konto abrufen";
            BtnOkBezeichnung = bezeichnung;
            BtnOkEnabled = anz > 0;
        }


        #region Properties

        [NotNull]
        public List<SammelimportItem> Daten { get; }

        public SammelimportItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(value, _selectedItem))
                {
                    return;
                }
                // Unsubscribing before the field changes detaches the old item, which would
                // otherwise keep triggering refreshes after it is deselected.
                RemovePositionEreignisse();

                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));

                AddPositionEreignisse();
            }
        }

        private void AddPositionEreignisse()
        {
            if (_selectedItem != null)
            {
                _selectedItem.PropertyChanged += SelectedItemOnPropertyChanged;
            }
        }

        private void RemovePositionEreignisse()
        {
            if (_selectedItem != null)
            {
                _selectedItem.PropertyChanged -= SelectedItemOnPropertyChanged;
            }
        }

        /// <summary>
        /// Any property change on the selected item causes a refresh, not only a change to Import.
        /// </summary>
        private void SelectedItemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshButtons();
        }

        public string BtnOkBezeichnung
        {
            get => _btnOkBezeichnung;
            private set
            {
                if (value == _btnOkBezeichnung)
                {
                    return;
                }
                _btnOkBezeichnung = value;
                OnPropertyChanged();
            }
        }
        public string Title
        {
            get => _title;
            set
            {
                if (value == _title)
                {
                    return;
                }
                _title = value;
                OnPropertyChanged();
            }
        }

        public bool BtnOkEnabled
        {
            get => _btnOkEnabled;
            private set
            {
                if (value == _btnOkEnabled)
                {
                    return;
                }
                _btnOkEnabled = value;
                OnPropertyChanged();
            }
        }
        #endregion
    }
}
