/*
 * Dialog for editing the rent-increase text of one Wohnungskosten entry through a
 * DlgMieterhöhungstextViewModel. UpdateMieterhöhung shows it modally and returns true only if OK
 * ran UpdateWohnungskosten without throwing. Cancelling or closing the window another way returns
 * false.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib.Annotations;
using Lib.Enums;
using WpfElements;

namespace WpfControls.Forms.Wohnung
{
    public partial class DlgMieterhöhungstext : Window
    {
        [NotNull]
        private readonly Lib.ViewModels.wohnung.DlgMieterhöhungstextViewModel _model;
        /// <summary>
        /// Defaults to false, so closing the window with its title bar also reports no change.
        /// </summary>
        private bool _res;

        public static bool UpdateMieterhöhung(Window owner, [NotNull] Lib.Model.Wohnungskosten wohnungskosten)
        {
            DlgMieterhöhungstext dlg = new DlgMieterhöhungstext(wohnungskosten){Owner = owner};
            dlg.ShowDialog();

            return dlg._res;
        }

        public DlgMieterhöhungstext([NotNull] Lib.Model.Wohnungskosten wohnungskosten)
        {
            InitializeComponent();

            // Hiding the buttons is deferred to SourceInitialized, which WPF raises once the
            // native window handle exists.
            SourceInitialized += (sender, args) =>
            {
                this.HideMinimizeAndMaximizeButtons();
            };

            _model = new Lib.ViewModels.wohnung.DlgMieterhöhungstextViewModel(wohnungskosten);
            DataContext = _model;
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            _res = false;
            Close();
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.WohnungKosten);
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.UpdateWohnungskosten();
                // _res is set only after the update returned normally. If it throws, the window
                // stays open and _res keeps its previous value.
                _res = true;
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void DlgMieterhöhungstext_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                // Marking the key as handled keeps F1 from being processed further once help is
                // shown.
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
