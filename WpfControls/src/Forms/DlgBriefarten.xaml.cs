/*
 * A modal dialog listing the letter types through DlgBriefartenViewModel, with buttons to add a
 * type via DlgBriefart, delete one, and close. The view model asks questions and reports errors
 * through events that this window turns into message boxes. On closing the window first asks the
 * view model to save its data and then disposes it; if saving fails, the window stays open.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Lib.Enums;
using Lib.Events;
using Lib.ViewModels.Serienbriefe;
using WpfControls.Elements;
using WpfElements;
using MessageBox = System.Windows.MessageBox;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaktionslogik für DlgBriefarten.xaml
    /// </summary>
    public partial class DlgBriefarten
    {
        #region ShowMe

        public static void ShowMe(Window owner)
        {
            var dlg = new DlgBriefarten { Owner = owner };
            dlg.ShowDialog();
        }

        #endregion

        #region Instance-Variables

        private readonly DlgBriefartenViewModel _model;

        #endregion

        #region Constructors

        public DlgBriefarten()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                // Runs once the native window handle exists, on SourceInitialized.
                SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();
                _model = new DlgBriefartenViewModel();
                _model.FrageMessage += Model_FrageMessage;
                _model.ExceptionPassiert += Model_ExceptionPassiert;
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Model_ExceptionPassiert(object sender, ExceptionEventArgs e)
        {
            ShowException(e.Exception, "Fehler");
        }

        /// <summary>
        /// Shows the view model's question with Yes/No/Cancel and returns the choice as the integer
        /// value of the MessageBoxResult in e.IntResult.
        /// </summary>
        private void Model_FrageMessage(object sender, FrageEventArgs e)
        {
            var res = MessageBoxEx.Show(this, e.Message, e.Header, MessageBoxButton.YesNoCancel,
                MessageBoxImage.Question);
            e.IntResult = (int)res;
        }

        #endregion

        #region Event-Handlers

        private void BtnNeu(object sender, RoutedEventArgs e)
        {
            try
            {
                // The new letter type is created against the same database instance the view model
                // uses.
                var dlg = new DlgBriefart(_model.Database) { Owner = this };
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Neue Briefart");
            }
        }

        private void BtnLöschen(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.Löschen();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Briefart löschen");
            }
        }


        /// <summary>
        /// Runs for every way of closing the window, so pending changes are always passed to
        /// SaveData.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Focus is moved to Btn before saving, so an input control losing focus can push
                // its pending value into its binding first.
                FocusManager.SetFocusedElement(this, Btn);
                _model.SaveData();
                // Dispose is reached only after SaveData succeeded; on an error the close is
                // cancelled and the model stays usable.
                _model.Dispose();
            }
            catch (Exception ex)
            {
                e.Cancel = true;
                ShowException(ex, "Fehler");
            }
        }

        #endregion

        #region Methoden

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.SerienbriefeNeu);
        }

        private void DlgBriefarten_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                ShowHelp();
                // Marked handled so F1 is not processed further.
                e.Handled = true;
            }
        }

        private void BtnSchliessen(object sender, RoutedEventArgs e)
        {
            // Goes through Window_Closing, so closing via this button also saves.
            Close();
        }

        #endregion

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }
    }
}
