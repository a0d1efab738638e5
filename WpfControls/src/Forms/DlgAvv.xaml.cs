/*
 * Presents an RTF text taken from the resources and lets the user accept or decline it. AvvOk
 * shows the dialog modally and returns Result. Only the OK button sets Result to true, so closing
 * the window any other way leaves it false. On load, the resource string is encoded as UTF-8 into
 * a stream and loaded into the RichTextBox. OkEnabled is set only after that load succeeds.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.ViewModels;
using WpfElements;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaction logic for DlgAvv
    /// </summary>
    public partial class DlgAvv
    {
        [NotNull]
        readonly DlgAvvViewModel _model;

        /// <summary>
        /// Public field read by AvvOk after ShowDialog returns; it defaults to false.
        /// </summary>
        public bool Result;

        public static bool AvvOk(Window owner)
        {
            var dlgAvv = new DlgAvv
            {
                Owner = owner
            };
            dlgAvv.ShowDialog();

            return dlgAvv.Result;
        }

        public DlgAvv()
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                InitializeComponent();
                SourceInitialized += (sender, args) => { this.HideMinimizeAndMaximizeButtons(); };
                _model = new DlgAvvViewModel();
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            Result = true;
            Close();
        }

        private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            Result = false;
            Close();
        }

        private void DlgAvv_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The resource is a string, so it is turned into bytes for the stream-based Load.
                var stream = new MemoryStream(Encoding.UTF8.GetBytes(Properties.Resources.Avv));

                RichTextBox.Selection.Load(stream, DataFormats.Rtf ?? throw new NullReferenceException("DataFormats.Rtf"));
                // Reached only if Load did not throw; after a failure OkEnabled keeps the view
                // model's value and the exception is shown instead.
                _model.OkEnabled = true;
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        void ShowHelp()
        {
            Hilfe.Show(HilfeId.Nichts);
        }

        private void DlgAvv_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key != Key.F1) return;

            e.Handled = true;
            ShowHelp();
        }

        void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }
    }
}
