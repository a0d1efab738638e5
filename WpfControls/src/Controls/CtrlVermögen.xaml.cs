/*
 * Edits the asset entries (Gebäudevermögen) of one building in a grid bound to a
 * CtrlVermögenViewModel, which holds the data and does all loading, checking and saving. A host
 * calls LoadData, SetBis, DataOk, DataChanged and SaveData; this class only adds grid selection, a
 * confirmation before deleting and the button that opens an allocation-account report for the
 * building.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Lib.Annotations;
using Lib.Extensions;
using Lib.Interfaces;
using Lib.Model;
using Lib.ViewModels.frmGebäude;
using WpfControls.Forms;
using WpfElements;
using Cursors = System.Windows.Input.Cursors;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;
using UserControl = System.Windows.Controls.UserControl;

namespace WpfControls.Controls
{
    /// <summary>
    /// Interaktionslogik für CtrlVermögen.xaml
    /// </summary>
    public partial class CtrlVermögen
    {
        [NotNull]
        private readonly CtrlVermögenViewModel _model;
        public CtrlVermögen()
        {
            InitializeComponent();
            _model = new CtrlVermögenViewModel();
            DataContext = _model;
        }

        /// <summary>
        /// A null id is passed on to the view model unchanged.
        /// </summary>
        public void LoadData(int? gebäudeId)
        {
            _model.LoadData(gebäudeId);
        }

        public void SetBis(DateTime bis)
        {
             // Passes the end date on to the view model; what it limits is decided there.
             _model.SetBis(bis);
        }

        public bool DataChanged()
        {
            return _model.DataChanged();
        }

        public bool DataOk()
        {
            return _model.DataOk();
        }

        public void SaveData()
        {
            _model.SaveData();
        }

        private void AddItem(object sender, RoutedEventArgs e)
        {
            try
            {
                // The new entry becomes the active row and is scrolled into view so it can be
                // edited at once.
                Gebäudevermögen neu = _model.AddItem();
                if (DataGrid != null)
                {
                    DataGrid.ActiveDataItem = neu;
                    DataGrid.BringDataItemIntoView(neu, false);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }        
        }

        private void DeleteItem(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the view model has no selected entry, the grid's active row is used, but only
                // if it is a Gebäudevermögen.
                if (_model.VermögenItem == null)
                {
                    if (DataGrid?.ActiveDataItem != null)
                    {
                        if (DataGrid.ActiveDataItem is Gebäudevermögen vermögen) _model.VermögenItem = vermögen;
                    }
                }

                if (_model.VermögenItem != null)
                {
                    MessageBoxResult res = MessageBoxEx.Show(Window.GetWindow(this),
                        "Soll das Feld '" + _model.VermögenItem.Bezeichnung + "' jetzt aus dem Vermögen gelöscht werden?",
                        "Löschen", MessageBoxButton.YesNo);
                    if (res == MessageBoxResult.Yes)
                    {
                        _model.RemoveItem();
                    }
                }
                else throw new ApplicationException("Wählen Sie eine Zeile zum Löschen!");
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnUmlagekonten_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                // Without a building id the button does nothing.
                if (_model.GebäudeId != null)
                {
                    DlgUmlagekontenVermögensbericht.ShowMe(Window.GetWindow(this), _model.GebäudeId.Value);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBoxEx.ShowException(System.Windows.Window.GetWindow(this), ex, caption);
        }

    }
}
