/*
 * Code-behind for a WPF control that shows bank statements for one bank account, bound to a
 * BankauszügeViewModel that it creates itself and uses as its DataContext. The host chooses the
 * account with SetBankkonto. Button clicks either call the view model, open a dialog, or raise
 * DoImport, DoSammelImport or Buchen so the host does the work. Each handler catches exceptions
 * and shows them in a message box owned by the containing window. Dispose releases the view model
 * and removes the exception subscription.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Lib.Annotations;
using Lib.Events;
using Lib.Model;
using Lib.ViewModels;
using WpfControls.Forms;
using WpfControls.Forms.Kontoauszug;
using WpfElements;

namespace WpfControls.Controls
{
    public partial class CtrlBankauszüge:IDisposable
    {
        /// <summary>
        /// Created once in the constructor and never replaced; it is both the binding source and
        /// the source of the ExceptionPassiert event.
        /// </summary>
        [NotNull]
        private readonly BankauszügeViewModel _model;

        public event EventHandler<BankkontoEventArgs> DoImport;
        public event EventHandler<EventArgs> DoSammelImport;
        public event EventHandler<KontoauszugpositionEventArgs> Buchen;

        public CtrlBankauszüge()
        {
            InitializeComponent();

            // The model must exist before AddEvents subscribes to it and before it becomes the
            // DataContext.
            _model = new BankauszügeViewModel();

            AddEvents();

            DataContext = _model;
        }

        /// <summary>
        /// Exceptions raised while disposing are shown in a message box and are not passed on to
        /// the caller.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _model.Dispose();
                RemoveEvents();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void AddEvents()
        {
            _model.ExceptionPassiert += Model_ExceptionPassiert;
        }

        private void RemoveEvents()
        {
            _model.ExceptionPassiert -= Model_ExceptionPassiert;
        }

        /// <summary>
        /// Errors reported by the view model are routed to the same message box as errors caught in
        /// this control.
        /// </summary>
        private void Model_ExceptionPassiert(object sender, [NotNull] ExceptionEventArgs e)
        {
            ShowException(e.Exception);

        }

        public void SetBankkonto(int bankkontoId)
        {
            Lib.Logger.Log($"CtrlBankauszüge.SetBankkonto({bankkontoId})");
            _model.SetBankkonto(bankkontoId);
        }

        private void BtnLöschen_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.DeleteKontoauszug();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Kontoauszug löschen");
            }
        }

        private void BtnDateiEinlesen_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                DlgImportKontoauszügeDatei.ShowDialog(Window.GetWindow(this));
            }
            catch (Exception ex)
            {
                ShowException(ex, "DateiEinlesen");
            }
        }

        private void BtnSammelimport_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The event carries no account, so the handler decides what to import; with no
                // subscriber the click does nothing.
                DoSammelImport?.Invoke(this, EventArgs.Empty);

            }
            catch (Exception ex)
            {
                ShowException(ex, "Sammelimport");
            }
        }

        private void BtnImport_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The click is silently ignored unless a handler is attached and an account is
                // selected; the handler receives the wrapped account's Original.
                if (DoImport!=null)
                    if (_model.Bankkonto != null)
                    {
                        var args = new BankkontoEventArgs(_model.Bankkonto.Original);
                        DoImport(this, args);
                    }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Import Bankauszüge");
            }
        }

        private void BtnDetails_OnClick(object sender, RoutedEventArgs e)
        {
            ShowDetails();
        }

        private void Grid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ShowDetails();
        }

        private void CsvDateiEinlesen(object sender, RoutedEventArgs e)
        {
            try
            {
                // An account must be chosen and its IBAN must be valid before the CSV dialog
                // opens; otherwise the ApplicationException text is shown by the catch below.
                if (_model.Bankkonto?.OriginalBankkonto == null) throw new ApplicationException("Wählen Sie ein Bankkonto aus!");
                var bk = _model.Bankkonto.OriginalBankkonto;
                if (!bk.IbanIsValid) throw new ApplicationException($"IBAN '{bk.Iban}' bei dem Bankkonto '{bk.DisplayTextohneSaldo}' ist nicht gültig!");

                DlgCsvImportKontoauszüge.ShowMe(Window.GetWindow(this), _model.Bankkonto.OriginalBankkonto);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Shared by the Details button and a double-click on the grid; it does nothing while no
        /// statement is selected.
        /// </summary>
        private void ShowDetails()
        {
            try
            {
                if (_model.Kontoauszug?.Original!=null)
                {
                    var win = new DlgKontoauszugPositionen(_model.Kontoauszug.Original.Id)
                    {
                        Owner = Window.GetWindow(this)
                    };
                    // ShowDialog blocks until the modal dialog closes, so the handler is attached
                    // only while the dialog is open and booking requests from it pass to
                    // Win_Buchen.
                    win.Buchen += Win_Buchen;
                    win.ShowDialog();
                    win.Buchen -= Win_Buchen;
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void Win_Buchen(object sender, KontoauszugpositionEventArgs e)
        {
            try
            {
                // Passes on the dialog's sender and arguments unchanged, so the host sees the
                // dialog, not this control, as the sender.
                Buchen?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// The owner is whichever window contains this control, and "Fehler" is the caption unless
        /// the caller supplies one.
        /// </summary>
        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);

        }

       
    }
}
