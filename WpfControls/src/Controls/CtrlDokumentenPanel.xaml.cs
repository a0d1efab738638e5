/*
 * Shows the documents attached to one parent record in a grid bound to a DokumentenPanelViewModel,
 * and lets the user open, add, edit and delete them. The host must call LoadDokuments to choose
 * the parent before the list has anything to show. Opening passes the stored file path to the
 * operating system, while adding and editing go through a modal edit dialog. Every user action
 * catches its own exceptions and shows them in a message box owned by the host window, so an error
 * never leaves the control.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lib.Enums;
using Lib.Model;
using Lib.ViewModels;
using Lib.Annotations;
using WpfControls.Forms;
using WpfElements;

namespace WpfControls.Controls
{
    public partial class CtrlDokumentenPanel : UserControl, IDisposable
    {
        #region Private Felder

        [NotNull]
        private readonly DokumentenPanelViewModel _model;

        #endregion Private Felder

        #region Constructors

        /// <summary>
        /// The view model is created here and set as DataContext, so the XAML bindings for the grid
        /// and its selected row read from it.
        /// </summary>
        public CtrlDokumentenPanel()
        {
            InitializeComponent();
            _model = new DokumentenPanelViewModel();
            DataContext = _model;
        }

        /// <summary>
        /// An error while disposing the view model is shown to the user instead of being thrown to
        /// the caller.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _model.Dispose();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        #endregion Constructors

        #region Setup

        /// <summary>
        /// Passes the parent type and its id, which may be null, straight to the view model.
        /// </summary>
        public void LoadDokuments(InfoTyp parentTyp, int? parentId)
        {
            if (_model == null) throw new NullReferenceException(nameof(_model));
            _model.SetParent(parentTyp, parentId);
        }

        #endregion Setup

        #region Ereignisse

        private void DataGrid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Nothing happens when no row is selected or the selected document has no path.
                if (_model.SelectedItem?.Original.Pfad != null)
                    OpenDokument(_model.SelectedItem.Original.Pfad);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void OpenDokument([NotNull] string pfad)
        {
            try
            {
                // The existence check comes first so that a missing file produces a message that
                // names the path.
                if (!File.Exists(pfad))
                    throw new ApplicationException($"Die Datei '{pfad}' existiert nicht!");
                Process.Start(pfad);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnDokumentHinzufügen(object sender, RoutedEventArgs e)
        {
            try
            {
                // The view model may return null, and in that case no dialog is opened.
                var dokument = _model.GetNewDokument();
                if (dokument != null)
                    DokumentBearbeiten(dokument);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Dokument hinzufügen");
            }
        }

        private void BtnDokumentLöschen(object sender, [NotNull] RoutedEventArgs e)
        {
            try
            {
                // The row is found through the clicked button's Tag. Nothing happens unless the
                // original source is a Button whose Tag holds a DokumentViewModel.
                if (e.OriginalSource is Button button && button.Tag is DokumentViewModel dokument)
                {
                    var msg = $"Wollen Sie den Dokument '{dokument.Original.Bezeichnung}' wirklich löschen?";
                    if (MessageBoxEx.Show(Window.GetWindow(this), msg, "Dokument löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        _model.DokumentLöschen(dokument);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnEdit(object sender, [NotNull] RoutedEventArgs e)
        {
            try
            {
                if (e.OriginalSource is Button button && button.Tag is DokumentViewModel dokument)
                    DokumentBearbeiten(dokument.Original);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        #endregion Ereignisse

        #region Sonstiges

        private void DokumentBearbeiten(Dokument dok)
        {
            // Owner ties the modal dialog to the window that hosts this control. ShowDialog blocks
            // until the dialog closes.
            var dlg = new DlgDokumentBearbeiten(dok) { Owner = Window.GetWindow(this) };
            dlg.ShowDialog();
        }

        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }

        #endregion Sonstiges
    }
}
