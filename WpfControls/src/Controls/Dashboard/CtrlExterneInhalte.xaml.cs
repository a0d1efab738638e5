/*
 * Lists external content entries on the dashboard and lets the user open, add, edit or delete
 * them. The constructor creates the view model, makes it the data context and refreshes it. Add,
 * edit and double-click all go through OpenDialog, which shows the modal edit dialog with no id or
 * with the entry's Id. Hyperlinks start an external process, and deleting asks for confirmation
 * before the view model is called. Caught errors are shown in a message box owned by the
 * containing window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Lib;
using Lib.Annotations;
using Lib.Interfaces;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels;
using Lib.ViewModels.frmDashboard;
using WpfElements;
using MessageBox = WpfElements.MessageBoxEx;

namespace WpfControls.Controls.Dashboard
{
    public partial class CtrlExterneInhalte : IDisposable
    {
        [NotNull] private readonly ExterneInhalteViewModel _model;

        public CtrlExterneInhalte()
        {
            InitializeComponent();
            _model = new ExterneInhalteViewModel();
            DataContext = _model;
            _model.Refresh();
        }

        public void Dispose()
        {
            try
            {
                _model.Dispose();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void Control_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double-click with no selected entry does nothing.
                if (_model.SelectedInhalt != null) OpenDialog(_model.SelectedInhalt.Id);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void Hyperlink_OnRequestNavigate(object sender, [NotNull] RequestNavigateEventArgs e)
        {
            try
            {
                // A missing Uri is turned into an exception so that the catch below reports it.
                if (e.Uri == null) throw new NullReferenceException("CtrlExterneInhalte(e.Uri==null)!");
                // A local file URI is started from OriginalString, the text as written. Any other
                // Uri is started through ProcessStartInfo with its escaped absolute form.
                if (e.Uri.IsFile)
                {
                    System.Diagnostics.Process.Start(e.Uri.OriginalString);
                }
                else
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void BtnMandatLöschen_OnClick(object sender, [NotNull] RoutedEventArgs e)
        {
            // The entry to delete comes from the clicked button's Tag. A Tag that is not an
            // ExterneInhalt ends the handler without a message.
            if (e.OriginalSource is Button button)
            {
                if (button.Tag is ExterneInhalt inhalt)
                {
                    var msg = "Wollen Sie den Inhalt '" + inhalt.Bezeichnung + "' wirklich löschen?";
                    // Only a Yes answer deletes. Errors from the confirmation box itself are not
                    // caught in this handler.
                    if (MessageBox.Show(Window.GetWindow(this), msg, "Externen Inhalt löschen", MessageBoxButton.YesNo) ==
                            MessageBoxResult.Yes)
                        try
                        {
                            _model.InhaltLöschen(inhalt);
                        }
                        catch (Exception ex)
                        {
                            ShowException(ex, "Fehler");
                        }
                }
            }
        }

        private void BtnEdit_OnClick(object sender, [NotNull] RoutedEventArgs e)
        {
            if (e.OriginalSource is Button button)
            {
                if (button.Tag is ExterneInhalt inhalt) OpenDialog(inhalt.Id);
            }
        }

        private void BtnAdd_OnClick(object sender, RoutedEventArgs e)
        {
            OpenDialog(null);
        }

        /// <summary>
        /// BtnAdd_OnClick passes null, while the edit button and the double-click pass an existing
        /// entry's Id. The value reaches the dialog's view model unchanged.
        /// </summary>
        private void OpenDialog(int? id)
        {
            try
            {
                OpenDialog_(id);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void OpenDialog_(int? id)
        {
            try
            {
                var dlg = new DlgExterneInhalt(id) { Owner = Window.GetWindow(this) };
                // ShowDialog is modal, so this returns only after the dialog has closed. The owner
                // ties the dialog to the containing window.
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }


        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBox.ShowException(Window.GetWindow(this), ex, caption);
        }
    }
}
