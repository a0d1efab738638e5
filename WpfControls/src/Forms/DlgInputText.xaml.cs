/*
 * Shows a modal single-line text prompt and hands the entered text back to the caller. EditText
 * builds the window, the view model receives title, prompt, default text and maximum length and
 * becomes the DataContext, and the static caller reads Result once ShowDialog returns. OK copies
 * the model's InputText into Result, while cancel or closing the window leaves Result null. A
 * separate button opens the configured shop link, and F1 opens help.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms
{
    #region public partial class DlgInputText : Window
    public partial class DlgInputText : Window
    {
        #region public static string EditText(Window owner, string title, string prompt, string defaultInput, int maxLength)
        /// <summary>
        /// Blocks until the window closes, so Result is already settled when it is read: the
        /// entered text after OK, otherwise null.
        /// </summary>
        public static string EditText(Window owner, string title, string prompt, string defaultInput, int maxLength)
        {
            var dlg = new DlgInputText(title, prompt, defaultInput, maxLength) { Owner = owner };
            dlg.ShowDialog();
            return dlg.Result;
        }
        #endregion

        #region private readonly InputtextViewModel _model;
        [NotNull]
        private readonly InputtextViewModel _model;
        #endregion

        #region public string Result
        public string Result { get; private set; }
        #endregion

        #region public DlgInputText(string title, string prompt, string defaultInput, int maxLength)
        public DlgInputText(string title, string prompt, string defaultInput, int maxLength)
        {
            try
            {
                // The wait cursor covers window setup, and the finally block clears it even when
                // InitializeComponent or the model throws.
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                _model = new InputtextViewModel();
                _model.SetEingabe(title, prompt, defaultInput, maxLength);
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        #endregion

        #region Click-Handler
        #region private void BtnBestellen_Click(object sender, RoutedEventArgs e)
        private void BtnBestellen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var url = Global.AppSettings.ShopLinkUrl;
                // A missing link is turned into an exception so it goes through the same catch and
                // message box as a failing Process.Start.
                if (url == null) throw new NullReferenceException(url);

                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
        #endregion

        #region private void BtnOk_Click(object sender, RoutedEventArgs e)
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Result must be set before Close, because the static caller reads it as soon as
                // ShowDialog returns.
                Result = _model.InputText;
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
        #endregion

        #region private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            Result = null;
            Close();
        }
        #endregion
        #endregion

        #region private void ShowHelp()
        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.ReportVerwaltung);
        }
        #endregion

        #region private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            // F1 is marked handled so other elements do not also react to the key.
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }
        #endregion

        #region private void ShowException(Exception ex, string header = "Fehler")
        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }
        #endregion
    }
    #endregion
}
