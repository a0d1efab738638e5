/*
 * Shows the list of booking rules held by a view model and lets the user add, edit or delete them.
 * The view model is created from the database passed in and becomes the DataContext, so the XAML
 * bindings read the list and the current selection from it. Adding and editing open a modal
 * DlgBuchungsregel, and afterwards BuchungsregelEdited is called so the model can pick up the
 * changes. Deleting goes straight to the model. F1 opens the help page, and every exception from a
 * handler is shown in a message box instead of ending the program.
 */
using System;
using System.Windows;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms.Kontoauszug
{
    public partial class DlgBuchungsregeln : Window
    {
        /// <summary>
        /// Assigned once in the constructor and readonly, so the handlers use it without null
        /// checks.
        /// </summary>
        [NotNull]
        private readonly BuchungsregelnViewModel _model;

        public DlgBuchungsregeln(Database database)
        {
            this.InitializeComponent();
            // The minimize button is hidden from SourceInitialized on, when the native window
            // exists.
            this.SourceInitialized += (sender, args) => this.HideMinimizeButton();
            
            // The model is set as DataContext right after it is built, so the bindings resolve
            // against it from the start.
            _model=new BuchungsregelnViewModel(database);
            this.DataContext = _model;
        }

        /// <summary>
        /// A double click on the grid does the same as the Bearbeiten button and edits the selected
        /// rule.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                EditRegel();
            }
            catch (Exception ex)
            {
                this.ShowException(ex);
            }
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                this.ShowException(ex);
            }
        }

        private void BtnHinzufügen_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The rule dialog is opened without a FillRule call, so it is not prefilled with
                // any rule.
                var dlg = new DlgBuchungsregel(null);
                dlg.Owner = this;
                dlg.ShowDialog();
                // Called whether the dialog was confirmed or cancelled, because the result of
                // ShowDialog is not checked.
                _model.BuchungsregelEdited();
            }
            catch (Exception ex)
            {
                this.ShowException(ex);
            }
        }

        private void EditRegel()
        {
            // With no selected rule this does nothing. Otherwise the dialog is filled from the
            // selected item's Original, not from the item itself.
            var d = _model.Buchungsregel;
            if (d != null)
            {
                var dlg = new DlgBuchungsregel(null);
                dlg.FillRule(d.Original);
                dlg.Owner = this;
                dlg.ShowDialog();
                _model.BuchungsregelEdited();
            }
        }

        private void BtnBearbeiten_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                EditRegel();
            }
            catch (Exception ex)
            {
                this.ShowException(ex);
            }
        }

        private void BtnLöschen_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.DeleteRegel();
            }
            catch (Exception ex)
            {
                this.ShowException(ex);
            }
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.BuchenVorschrift);
        }

        private void DlgBuchungsregeln_OnKeyDown(object sender, [NotNull] System.Windows.Input.KeyEventArgs e)
        {
            // ReSharper disable once InvertIf
            if (e.Key == System.Windows.Input.Key.F1)
            {
                // Marking the key as handled stops F1 from being routed any further.
                e.Handled = true;
                this.ShowHelp();
            }
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }
    }
}
