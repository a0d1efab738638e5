/*
 * Modal dialog for one external content entry. Its view model is built from the given id, which is
 * null when called from the add button, and bound as the data context. Save writes through the
 * view model and closes the dialog. If saving fails, the dialog stays open, shows the error and
 * returns focus to TxtBezeichnung. The file button lets the user pick a file whose path becomes
 * the view model's Inhalt.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lib;
using Lib.Enums;
using Lib.Tasks;
using Lib.ViewModels.frmDashboard;
using Microsoft.Win32;
using WpfElements;
using Lib.Annotations;
using MessageBox = WpfElements.MessageBoxEx;

namespace WpfControls.Controls.Dashboard
{
    public partial class DlgExterneInhalt
    {
        [NotNull] private readonly ExterneInhaltViewModel _model;

        public DlgExterneInhalt(int? id)
        {
            InitializeComponent();
            _model = new ExterneInhaltViewModel(id);
            DataContext = _model;
        }

        private void BtnSave_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.Save();
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
                FocusManager.SetFocusedElement(this, TxtBezeichnung);
            }
        }

        private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnOpenFile_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new OpenFileDialog();
                // The path is assigned only when ShowDialog returns true. A cancel returns false
                // or null and leaves Inhalt unchanged.
                if (dlg.ShowDialog(this) == true)
                    _model.Inhalt = dlg.FileName;
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBox.ShowException(this, ex, caption);
        }
    }
}
