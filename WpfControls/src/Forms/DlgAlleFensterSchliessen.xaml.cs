/*
 * Asks the user what to do when windows with unsaved data are still open, and returns the choice
 * as an AlleFensterSchliessenOptionen. GibEntscheidung creates the dialog with the main window as
 * owner, shows it modally and reads Entscheidung from the nested view model once ShowDialog
 * returns. The view model starts at NichtsAuswählen and builds the message from the forms string.
 * Cancel sets Abbrechen, while OK only closes and leaves Entscheidung as it stands.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using WpfElements;
using Button = System.Windows.Controls.Button;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaction logic for DlgAlleFensterSchliessen
    /// </summary>
    public partial class DlgAlleFensterSchliessen
    {
        /// <summary>
        /// Blocks until the dialog closes. Global.MainWindow is cast to Window, so it must be one.
        /// </summary>
        public static AlleFensterSchliessenOptionen GibEntscheidung(string forms)
        {
            var dlgAlleFensterSchliessen = new DlgAlleFensterSchliessen(forms) { Owner = (Window)Global.MainWindow };

            dlgAlleFensterSchliessen.ShowDialog();

            // The window is already closed here, but its _model is still referenced, so the
            // decision can be read after the dialog is gone.
            return dlgAlleFensterSchliessen._model.Entscheidung;
        }

        [NotNull]
        readonly MyViewModel _model;

        public DlgAlleFensterSchliessen(string forms)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                InitializeComponent();
                _model = new MyViewModel(forms);
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        #region clicks

        /// <summary>
        /// Cancel replaces any choice made in the view with Abbrechen.
        /// </summary>
        void CancelClick(object sender, RoutedEventArgs e)
        {
            _model.Entscheidung = AlleFensterSchliessenOptionen.Abbrechen;
            Close();
        }

        /// <summary>
        /// OK does not set Entscheidung; the result is whatever value the view model holds at this
        /// point.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion clicks

        #region help

        void ShowHelp()
        {
            Hilfe.Show(HilfeId.AlleFensterSchliessen);
        }

        #endregion help

        private void DlgAlleFensterSchliessen_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key != Key.F1) return;

            e.Handled = true;
            ShowHelp();
        }

        public class MyViewModel : Lib.ViewModels.BaseViewModel
        {
            #region properties

            string _text;

            public string Text
            {
                get { return _text; }
                set
                {
                    // The equality checks skip redundant notifications; assigning the same text
                    // twice raises PropertyChanged only once.
                    if (value == _text) return;
                    _text = value;
                    OnPropertyChanged("Text");
                }
            }

            AlleFensterSchliessenOptionen _entscheidung;

            public AlleFensterSchliessenOptionen Entscheidung
            {
                get { return _entscheidung; }
                set
                {
                    if (value == _entscheidung) return;
                    _entscheidung = value;
                    OnPropertyChanged("Entscheidung");
                }
            }

            #endregion properties

            public MyViewModel(string forms)
            {
                // Starting value; it stays the result if nothing changes it, for example when the
                // window is closed from its title bar.
                Entscheidung = AlleFensterSchliessenOptionen.NichtsAuswählen;
                // The forms string is inserted in parentheses on its own line, followed by a blank
                // line and the question.
                Text = $"Es sind noch Fenster mit nicht gespeicherten Daten geöffnet:{Environment.NewLine}" +
                    $"({forms}).{Environment.NewLine}{Environment.NewLine}" +
                    $"Sollen die Daten in diesen Fenstern gespeichert und die Fenster geschlossen werden?";
            }
        }
    }
}
