/*
 * Shows the contents of a backup archive in a tree. The constructor builds an
 * ArchivInhaltViewModel from the archive path and the BackupHelper, makes it the DataContext and
 * binds the TreeView directly to its ArchivItems. All of this runs under a wait cursor that the
 * finally block resets. The close button only closes the window, and F1 opens help with
 * HilfeId.Nichts.
 */
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.Backup;
using Lib.Enums;
using Lib.Tasks;

namespace WpfControls.Forms
{
    /// <summary>
    /// Interaction logic for DlgArchivInhalt
    /// </summary>
    public partial class DlgArchivInhalt
    {
        public DlgArchivInhalt(string pathToArchiv, BackupHelper backupHelper)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                InitializeComponent();

                SourceInitialized += (sender, args) => { this.HideMinimizeAndMaximizeButtons(); };

                ArchivInhaltViewModel model = new ArchivInhaltViewModel(pathToArchiv, backupHelper);

                DataContext = model;

                // The tree gets its items in code rather than through the DataContext.
                TreeView.ItemsSource = model.ArchivItems;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        #region clicks

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion clicks

        #region help

        void ShowHelp()
        {
            Hilfe.Show(HilfeId.Nichts);
        }

        #endregion help

        private void DlgArchivInhalt_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key != Key.F1) return;

            e.Handled = true;
            ShowHelp();
        }
    }
}
