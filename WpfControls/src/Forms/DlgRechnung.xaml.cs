/*
 * Edits an invoice for a given building in a modal dialog backed by DlgRechnungViewModel. The bank
 * account part lives in the MyBankkonto control. The window fills that control from the model's
 * Bankkonto and reads it back before saving or checking for changes. The model reports a new bank
 * account and errors through events this window subscribes to; the bank account handler is removed
 * again on Unloaded. Closing with changed data asks whether to save, and the user can cancel.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.Model;
using Lib.ViewModels;
using WpfElements;
using EventArgs = System.EventArgs;
using FocusManager = System.Windows.Input.FocusManager;

namespace WpfControls.Forms
{
   /// <summary>
   /// Interaction logic for DlgRechnung.xaml
   /// </summary>
   public partial class DlgRechnung
   {
      #region Private Variables

      [NotNull]
      private readonly DlgRechnungViewModel _model;


      #endregion

      #region public static Variables

      public static void ShowMe(Window owner, [NotNull] Gebäude gebäude, int? rechnungId)
      {

         DlgRechnung dlg = new DlgRechnung(gebäude, rechnungId)
         {
            Owner = owner
         };
         dlg.ShowDialog();
      }

      #endregion

      #region public Functions

      public DlgRechnung([NotNull] Gebäude gebäude, int? rechnungId)
      {
         try
         {
            Mouse.OverrideCursor = Cursors.Wait;
            InitializeComponent();
            // Hiding the buttons waits for SourceInitialized because the native window handle
            // exists only from then on.
            SourceInitialized += (sender, args) => { this.HideMinimizeAndMaximizeButtons(); };

            // MyBankkonto muss hier gefüllt werden. Beim Binding kommt es zu Fehlern,
            // weil IsReadOnly nicht funktioniert.
            MyBankkonto.Init(false, false);
            // The model must exist before AddEvents and the NeuesBankkonto call below, since both
            // use it.
            _model = new DlgRechnungViewModel(gebäude, rechnungId);
            _model.ExceptionPassiert += _model_ExceptionPassiert;
            DataContext = _model;
            AddEvents();
            // Fills the bank account control directly for the initial data. The same handler runs
            // later whenever the model raises NeuesBankkonto.
            NeuesBankkonto(this, EventArgs.Empty);
         }
         finally
         {
            Mouse.OverrideCursor = null;
         }
      }

      private void _model_ExceptionPassiert(object sender, ExceptionEventArgs e)
      {
         ShowException(e.Exception, "Fehler");
      }

      #endregion Ereignisse

      #region private Functions

      private void AddEvents()
      {
         _model.NeuesBankkonto += NeuesBankkonto;
      }

      private void RemoveEvents()
      {
         _model.NeuesBankkonto -= NeuesBankkonto;
      }

      private void NeuesBankkonto(object sender, EventArgs e)
      {
         // When the model has no Bankkonto, an empty Bankkonto is passed instead of null.
         Bankkonto bankkonto = _model.Bankkonto ?? new Bankkonto();
         MyBankkonto.FillForm(bankkonto);
      }

      private void XamEditor_OnGotFocus(object sender, RoutedEventArgs e)
      {
         // Selects the whole content when a masked editor gets focus; other senders are ignored.
         if (sender is Infragistics.Windows.Editors.XamMaskedEditor editor)
         {
            editor.SelectAll();
         }
      }


      private void DlgRechnung_OnUnloaded(object sender, RoutedEventArgs e)
      {
         RemoveEvents();
      }

      private void BtnAdresseAuswahl(object sender, RoutedEventArgs e)
      {
         // The handler is attached only while the modal picker is open and is removed right after.
         // Afterwards the static event holds no reference to this window, and picks made elsewhere
         // do not reach it.
         AdressauswahlViewModel.AdresseAusgewählt += AdresseAusgewählt;
         DlgAdressAuswahl.ShowMe(this);
         AdressauswahlViewModel.AdresseAusgewählt -= AdresseAusgewählt;
      }

      private void AdresseAusgewählt(object sender, [NotNull] AusgewählteAdresseEventArgs e)
      {
         _model.AdresseAusgewählt(e);
      }

      private void BtnOkUndClose(object sender, RoutedEventArgs e)
      {
         try
         {
            Speichern();
            // Reached only if saving succeeded. A failed save shows the error and keeps the
            // entered data in the window.
            Close();
         }
         catch (System.Exception exception)
         {
            ShowException(exception, "Fehler");
         }
      }

      private void Speichern()
      {
         // The bank account is read from the control each time, since it is not bound to the
         // model.
         Bankkonto bankkonto = MyBankkonto.GetBankkonto();
         _model.Speichern(bankkonto);
      }

      private void Btn_OkUndNeu(object sender, RoutedEventArgs e)
      {
         try
         {
            Speichern();
            // Saves first, then resets the model for another invoice while the dialog stays open.
            _model.NeueRechnung();
         }
         catch (System.Exception exception)
         {
            ShowException(exception, "Fehler");
         }
      }

      private void ShowHelp()
      {
         Hilfe.Show(HilfeId.ZahlungenRechnungen);
      }

      private void DlgRechnung_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
      {
         if (e.Key == Key.F1)
         {
            e.Handled = true;
            ShowHelp();
         }
      }

      private void ShowException(System.Exception ex, string header = "Fehler")
      {
         MessageBoxEx.ShowException(this, ex, header);
      }

      #endregion

      private void Window_Closing(object sender, [NotNull] System.ComponentModel.CancelEventArgs e)
      {
         try
         {
            // Moves keyboard focus off any editor before the data is read and compared.
            BtnClose.Focus();

            Bankkonto bankkonto = MyBankkonto.GetBankkonto();

            if (_model.DataChanged(bankkonto))
            {
               string msg = "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?";
               MessageBoxResult result = MessageBoxEx.Show(this, msg, "Daten speichern",
                  MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.None);
               // Yes saves and lets the window close, No closes without saving, and Cancel keeps
               // the window open.
               if (result == MessageBoxResult.Yes)
               {
                  Speichern();
               }
               else if (result == MessageBoxResult.Cancel)
               {
                  e.Cancel = true;
               }
            }
         }
         catch (System.Exception ex)
         {
            // Any failure, including a failed save after Yes, shows the error. The close is then
            // cancelled so entered data is kept.
            ShowException(ex, "Fehler");
            e.Cancel = true;
         }
      }



   }
}
