/*
 * Shows a modal notice that a feature needs a higher edition of the program, with the feature name
 * in the text, and offers to open the online shop. The view model chooses the text once, based on
 * Settings.IsQuickimmo. The shop button reads the shop URL from the flavour settings, starts it as
 * a process and closes the dialog.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Config;
using Lib.Enums;
using Lib.Tasks;
using WpfElements;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaktionslogik für DlgPlusOnly.xaml
    /// </summary>
    public partial class DlgPlusOnly
    {
        public static void ShowMe(Window owner, string plusFunktion)
        {
            var dlg = new DlgPlusOnly(plusFunktion) { Owner = owner };
            dlg.ShowDialog();
        }

        public DlgPlusOnly(string plusFunktion)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();
                var mymodel = new MyViewModel(plusFunktion);
                DataContext = mymodel;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void BtnOnlineShop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The shop address always comes from the qiPlus flavour settings, whichever
                // edition is running; any failure to read it or to start the process is shown and
                // the dialog stays open.
                var settings = FlavourReader.GetSettings(Flavour.qiPlus);
                ProcessHelper.StartProcess(settings.ShopLinkUrl);
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.Nichts);
        }

        private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key != Key.F1) return;

            e.Handled = true;
            ShowHelp();
        }

        /// <summary>
        /// Not a BaseViewModel and raises no change notifications; LabelText is set once in the
        /// constructor and never changes afterwards.
        /// </summary>
        public class MyViewModel
        {
            public MyViewModel(string plusFunktion)
            {
                // plusFunktion is inserted verbatim into either message.
                if (Settings.IsQuickimmo)
                {
                    LabelText = $@"Die Funktionalität '{plusFunktion}'  ist in Quickimmobilie plus vorhanden. Wenn Sie diese Funktionalität nutzen möchten, aktualisieren Sie bitte auf Tallatix QuickImmobilie plus. Ihre bereits eingegebenen Daten aus Quickimmobile werden dabei übernommen. Alle weiteren Informationen erhalten Sie in unserem Online-Shop.";
                }
                else
                {
                    LabelText = $@"Die Funktionalität '{plusFunktion}' ist erst ab der Plus-Version der Tallatix hausverwaltung verfügbar. Wenn Sie sich über die weiteren Vorteile der Plus-Version informieren oder auf diese Version aktualisieren möchten, besuchen Sie bitte unseren Online-Shop.";
                }
            }

            public string LabelText { get; }
        }
    }
}
