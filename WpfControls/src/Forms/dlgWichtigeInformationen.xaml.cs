/*
 * Shows a modal dialog of important information from a WichtigeInformationenViewModel; clicking a
 * hyperlink opens the active entry's Url and then marks that entry as read.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.ViewModels.dlgWichtigeInformationen;


namespace WpfControls.Forms
{
    /// <summary>
    /// Interaktionslogik für dlgWichtigeInformationen.xaml
    /// </summary>
    public partial class DlgWichtigeInformationen
    {
        /// <summary>
        /// Created in the constructor and bound as DataContext; the hyperlink handler reads its
        /// ActiveFaq.
        /// </summary>
        [NotNull] private readonly WichtigeInformationenViewModel _viewModel;

        /// <summary>
        /// Zeigt den Dialog an
        /// </summary>
        /// <param name="owner">Eigentümer des Dialogs</param>
        public static void ShowMe([NotNull] Window owner)
        {
            var dlg = new DlgWichtigeInformationen { Owner = owner };
            dlg.ShowDialog();
        }

        /// <summary>
        /// Erzeugt eine neue Instanz von DlgWichtigeInformationen
        /// </summary>
        public DlgWichtigeInformationen()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();

                this._viewModel = new WichtigeInformationenViewModel();
                this.DataContext = this._viewModel;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without an active entry, and the entry is marked as read only after
            // Process.Start returns without throwing.
            if (this._viewModel.ActiveFaq != null)
            {
                Process.Start(this._viewModel.ActiveFaq.Url);
                this._viewModel.SetAktiveItemReaded();
            }
        }
    }
}
