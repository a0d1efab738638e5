/*
 * Code-behind for a window that adds an entry through AddSchlüsselViewModel for the building id it
 * is given. The model is built in the constructor and bound as DataContext. Both create buttons go
 * through Anlegen, which calls AddSchlüssel and shows any exception in a message box instead of
 * letting it escape. F1 opens the help topic for this dialog.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib.DB;
using Lib.Enums;
using Lib.Tasks;
using Lib.ViewModels;
using Lib.Annotations;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaktionslogik für DlgAddSchlüssel.xaml
    /// </summary>
    public partial class DlgAddSchlüssel
    {
        private readonly AddSchlüsselViewModel _model;

        public DlgAddSchlüssel(Database database, int gebäudeId)
        {
            // The wait cursor covers view model creation, which may query the database, and the
            // finally resets it even if the view model constructor throws.
            Mouse.OverrideCursor = Cursors.Wait;
            InitializeComponent();
            try
            {
                _model = new AddSchlüsselViewModel(database, gebäudeId);
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Closes only when Anlegen returns true, so after a failed attempt the dialog stays open
        /// with the user's input intact.
        /// </summary>
        private void BtnAnlegenUndSchliessen_OnClick(object sender, RoutedEventArgs e)
        {
            if (Anlegen())
            {
                Close();
            }
        }

        /// <summary>
        /// Leaves the dialog open after a successful create, so the user can add another entry
        /// straight away.
        /// </summary>
        private void BtnAnlegen_OnClick(object sender, RoutedEventArgs e)
        {
            Anlegen();
        }

        private void BtnSchliessen_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Returns true when AddSchlüssel completes and false when any exception was caught and
        /// shown; the finally clears the wait cursor on both paths.
        /// </summary>
        private bool Anlegen()
        {
            try
            {
                // This exception is caught below and shown like any other failure, so Anlegen
                // returns false rather than throwing.
                if (_model == null) throw new NullReferenceException(nameof(_model));

                Mouse.OverrideCursor = Cursors.Wait;

                _model.AddSchlüssel();

                return true;
            }
            catch (Exception exception)
            {
                ShowException(exception);
                return false;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.AddSchlüssel);
        }

        private void DlgAddSchlüssel_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Marking F1 as handled stops the key event from being processed further once help
                // has been opened.
                e.Handled = true;
                ShowHelp();
            }
        }
        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }
    }
}
