/*
 * Collects a licence number in a modal dialog and registers it. The nested view model holds the
 * entered number and a hint text and is bound as DataContext; BtnOk_OnClick calls Registriere,
 * which either succeeds or throws. Success sets the flag that the static Registrieren returns once
 * ShowDialog ends. Any error is shown in a message box and the dialog stays open. F1 opens the
 * help page for licence entry.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib.Config;
using Lib.Enums;
using static Lib.Global;
using Lib.Helpers;
using Lib.Tasks;
using Lib.ViewModels;
using Lib.Annotations;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaktionslogik für DlgLizenzeingabe.xaml
    /// </summary>
    public partial class DlgLizenzeingabe : Window
    {
        public class MyViewModel : BaseViewModel
        {
            private string _hinweistext;
            private string _lizenznummer;

            public MyViewModel()
            {
                Hinweistext = "Hinweis: Wenn Sie Fragen zu Ihrer Lizenznummer haben, wenden Sie sich\nan uns unter 0800 - 000 00 0000";
            }

            public string Hinweistext
            {
                get { return _hinweistext; }
                set
                {
                    // Repeating the same value returns early, so PropertyChanged fires only when
                    // the text actually changes.
                    if (value == _hinweistext) return;
                    _hinweistext = value;
                    OnPropertyChanged("Hinweistext");
                }
            }

            public string Lizenznummer
            {
                get { return _lizenznummer; }
                set
                {
                    // Setting the same number twice raises one notification, not two.
                    if (value == _lizenznummer) return;
                    _lizenznummer = value;
                    OnPropertyChanged("Lizenznummer");
                }
            }

            /// <summary>
            /// Checks run in order: non-empty, different from the stored licence, valid for the
            /// current flavour, then registration through MeldungHelper. The licence is stored in
            /// RegSettings and the registry only after all of these succeed. Returns true or
            /// throws, never false.
            /// </summary>
            public bool Registriere()
            {
                if (string.IsNullOrEmpty(Lizenznummer))
                {
                    throw new ApplicationException("Bitte eine Lizenznummer eingeben!");
                }

                // String == is ordinal and case-sensitive, so the stored number typed in a
                // different case passes this check.
                if (Lizenznummer == Lib.Global.RegSettings.Lizenz)
                {
                    throw new ApplicationException("Lizenznummer ist schon vorhanden!");
                }
                
                if (!LizenzHelper.IstLizensnummerOk(Lizenznummer, Lib.Global.AppSettings.Flavour))
                {
                    throw new ApplicationException("Lizenznummer ist nicht korrekt!");
                }

                // Registrieren reports failure by returning the exception; it is rethrown here so
                // BtnOk_OnClick shows it.
                Exception exception = MeldungHelper.Registrieren(Lizenznummer);
                if (exception != null)
                {
                    throw exception;
                }

                // The in-memory setting is updated before the registry write, so both hold the new
                // number only after SetLizenz also returns.
                Lib.Global.RegSettings.Lizenz = Lizenznummer;
                RegistryReader.SetLizenz(Lizenznummer);
                ResetSettings();

                return true;
            }
        }

        /// <summary>
        /// Returns true only after a successful registration; closing without one returns false.
        /// </summary>
        public static bool Registrieren(Window owner)
        {
            var dlg = new DlgLizenzeingabe { Owner = owner };
            dlg.ShowDialog();

            return dlg._registrierungOk;
        }

        [NotNull]
        private readonly MyViewModel _model;
        /// <summary>
        /// Defaults to false and becomes true only when Registriere returns.
        /// </summary>
        private bool _registrierungOk;

        public DlgLizenzeingabe()
        {
            try
            {
                // The finally resets the cursor even if InitializeComponent or the view model
                // constructor throws.
                Mouse.OverrideCursor = Cursors.Wait;

                InitializeComponent();
                _model = new MyViewModel();

                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Registration may take a while, so the wait cursor is set; the finally clears it
                // on success and on error.
                Mouse.OverrideCursor = Cursors.Wait;

                // If Registriere throws, the dialog stays open and the flag keeps its previous
                // value.
                _registrierungOk = _model.Registriere();

                if (_registrierungOk)
                {
                    MessageBoxEx.Show(this,
                        "Herzlichen Glückwunsch! Sie haben die Vollversion " +
                        Lib.Global.AppSettings.AppName + " freigeschaltet!",
                        "Testversion", MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                }
                // Close is reached only after Registriere returned. Because it never returns
                // false, the dialog closes here only after a successful registration.
                Close();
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

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception raised while closing is shown instead of escaping the click
                // handler.
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnBestellen_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the ordering page in an external process; a failure to start it is shown
                // as an error, and the dialog stays open.
                ProcessHelper.StartProcess("https://www.support-portal.example/kundenservice/");
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        #region Hilfe

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.LizenzEingabe);
        }

        private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Marked handled so F1 is not routed to further handlers.
                e.Handled = true;
                ShowHelp();
            }
        }

        #endregion

        #region Helper

        private void ShowException(Exception ex, string header = "Fehler")
        {
            // The message box is owned by this dialog and uses the default header unless another
            // is passed.
            MessageBoxEx.ShowException(this, ex, header);
        }

        #endregion


    }
}
