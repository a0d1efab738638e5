/*
 * Dialog that adds info categories of a given InfoTyp through a NewInfoCategorieViewModel bound as
 * DataContext. OK and Add both insert through InsertData. OK then closes the window; Add clears
 * Bezeichnung so the next entry can be typed. Errors come back from the model as a string and are
 * shown in a message box, and each button catches exceptions so they are shown to the user.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms
{
    public partial class DlgInfoCategorie : Window
    {
        [NotNull]
        private readonly NewInfoCategorieViewModel _model;

        public DlgInfoCategorie(Database database, InfoTyp typ)
        {
            try
            {
                // The wait cursor covers InitializeComponent and model creation. The finally block
                // resets it even when construction throws; the exception still propagates to the
                // caller.
                Mouse.OverrideCursor = Cursors.Wait;

                InitializeComponent();

                _model = new NewInfoCategorieViewModel(database, typ);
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
                if (InsertData())
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnAdd_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if(InsertData())
                {
                    // Bezeichnung is cleared only after a successful insert. On failure the text
                    // stays so it can be corrected.
                    _model.Bezeichnung = "";
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private bool InsertData()
        {
            // A null result means the insert succeeded; any other string is the error text shown
            // to the user.
            string res = _model.InsertCategorie();

            if (res != null)
            {
                MessageBoxEx.Show(this, res, "Fehler");
            }

            return res == null;
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.Nichts);
        }

        private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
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
