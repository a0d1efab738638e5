/*
 * A WPF user control for editing the Wirtschaftsplan of one Gebäude. It creates a
 * WirtschaftsplanViewModel, binds it as DataContext and loads a sorting sub-control from
 * configuration. The view model reports exceptions and questions through events, which the control
 * answers with message boxes. Closing goes through CanClose, which offers to save changed data
 * unless a close request was already issued, and CloseClick tells the host to close. Printing and
 * taking over Beschluss values first offer to save, and Dispose writes the sorting back to
 * configuration, disposes the model and detaches the handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lib;
using Lib.Annotations;
using Lib.Events;
using Lib.Interfaces;
using Lib.Model;
using Lib.Reports;
using Lib.ViewModels;
using Lib.ViewModels.frmWirtschaftsplan;
using WpfControls.Forms;
using WpfControls.Helpers;
using WpfElements;
using Mouse = System.Windows.Input.Mouse;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
// ReSharper disable MemberCanBePrivate.Global

namespace WpfControls.Controls
{
   public partial class CtrlWirtschaftsplan: IEditableData, IDisposable
   {
      /// <summary>
      /// Raised by Close and CloseForderungAusgeben. It is a public delegate field rather than an
      /// event, and it is null-checked before each call.
      /// </summary>
      public EventHandler<EventArgs> CloseClick;

      /// <summary>
      /// Set only by CloseForderungAusgeben and never reset; once true, CanClose returns true
      /// without asking about unsaved changes.
      /// </summary>
      private bool _closeForderungAusgegeben;
      [NotNull]
      private readonly WirtschaftsplanViewModel _model;
      [NotNull]
      private readonly CtrlSortierungUmlagekonten _ctrlSortierung;

      public CtrlWirtschaftsplan()
      {
         try
         {
            Mouse.OverrideCursor = Cursors.Wait;
            InitializeComponent();

            // Fails at once if the named XAML element is missing after InitializeComponent, so
            // _ctrlSortierung is never null afterwards.
            _ctrlSortierung = MyCtrlSortierungUmlagekonten ?? throw new NullReferenceException("MyCtrlSortierungUmlagekonten");
            
            _model = new WirtschaftsplanViewModel();
            // Handlers are attached before _model.Ini runs, so any ExceptionPassiert or
            // MyFrageMessage raised during Ini already reaches a message box.
            AddEvents();

            DataContext = _model;
            _model.Ini();
            _ctrlSortierung.Ini(Lib.Global.Konfig.WirtschaftsplanSortierungUmlagekonten, true);
         }
         finally
         {
            // Runs even when construction throws, so the wait cursor never stays set.
            Mouse.OverrideCursor = null;
         }
      }

      public void Dispose()
      {
         // The current sorting is persisted before the model is disposed, so the next instance
         // starts with the same order.
         Lib.Global.Konfig.WirtschaftsplanSortierungUmlagekonten = _ctrlSortierung.GetSortierung();
         _model.Dispose();
         RemoveEvents();
      }

      public int GetGebäudeId()
      {
         // Throws if the model has no Gebäude yet.
         return _model.Gebäude.Id;
      }

      public void SetGebäudeId(int gebäudeId)
      {
         _model.SetGebäudeId(gebäudeId);
      }

      public bool DataChanged()
      {
         return _model.DataChanged();
      }

      /// <summary>
      /// Returns whether closing may proceed: Yes saves and closes, No discards and closes, Cancel
      /// keeps the control open. Unchanged data, an issued close request, or any other dialog
      /// result all fall through to true.
      /// </summary>
      public bool CanClose()
      {
         if (!_closeForderungAusgegeben)
         {
            if (DataChanged())
            {
               MessageBoxResult r = MessageBoxEx.Show(Window.GetWindow(this),
                                                      "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?", Text,
                                                      MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
               switch (r)
               {
                  case MessageBoxResult.Yes:
                     return SaveData();
                  case MessageBoxResult.No:
                     return true;
                  case MessageBoxResult.Cancel:
                     return false;
               }
            }
         }

         return true;
      }

      /// <summary>
      /// Unlike CloseForderungAusgeben, this does not set the close flag. Exceptions thrown while
      /// saving are shown rather than passed on.
      /// </summary>
      public void Close()
      {
         try
         {
            if (CanClose())
            {
               CloseClick?.Invoke(this, EventArgs.Empty);
            }
         }
         catch (Exception ex)
         {
            ShowException(ex);
         }
      }

      /// <summary>
      /// Always returns true; a failing save surfaces as an exception from _model.SaveData.
      /// </summary>
      public bool SaveData()
      {
         _model.SaveData(true);
         return true;
      }

      /// <summary>
      /// Closes without the save prompt, so unsaved changes are dropped.
      /// </summary>
      public void CloseOhneFrage()
      {
         CloseForderungAusgeben();
      }

      public string Text
      {
         get
         {
            return "Wirtschaftsplan";
         }
      }

      private void AddEvents()
      {
         _model.ExceptionPassiert += ModelOnExceptionPassiert;
         _model.MyFrageMessage += Model_MyFrageMessage;
      }

      private void RemoveEvents()
      {
         _model.ExceptionPassiert -= ModelOnExceptionPassiert;
         _model.MyFrageMessage -= Model_MyFrageMessage;
      }
      /// <summary>
      /// The cast keeps the numeric value, so Lib.Enums.MessageboxResult must number Yes, No and
      /// Cancel as WPF's MessageBoxResult does.
      /// </summary>
      private void Model_MyFrageMessage(object sender, [NotNull] FrageEventArgs e)
      {
         var r = MessageBoxEx.Show(Window.GetWindow(this), e.Message, e.Header, e.MitCancel ? MessageBoxButton.YesNoCancel : MessageBoxButton.YesNo);
         e.Result = (Lib.Enums.MessageboxResult)r;
      }

      private void ModelOnExceptionPassiert(object sender, [NotNull] ExceptionEventArgs e)
      {
         ShowException(e.Exception);
      }

      private void CloseForderungAusgeben()
      {
         // The flag is set before CloseClick fires, so any CanClose call made while handling the
         // event returns true without prompting again.
         _closeForderungAusgegeben = true;
         CloseClick?.Invoke(this, EventArgs.Empty);
      }

      /// <summary>
      /// Asks about saving once through CanClose, then closes with the flag set so the prompt is
      /// not repeated.
      /// </summary>
      private void BtnAbbrechen_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            if (CanClose())
            {
               CloseForderungAusgeben();
            }
         }
         catch (Exception ex)
         {
            ShowException(ex);
         }
      }

      private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         try
         {
            // When the view model flags that the Gebäude selection must be undone, the selection
            // is reverted here. The reverted selection fires this handler again, which is harmless
            // once the flag is cleared.
            if (_model.GebäudeAuswahlZurück)
            {
               _model.SetGebäudeZurück();
            }
         }
         catch (Exception ex)
         {
            ShowException(ex);
         }
      }

      private void BtnOk_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            // Saves without asking; if saving throws, CloseForderungAusgeben is skipped and the
            // control stays open.
            SaveData();
            CloseForderungAusgeben();
         }
         catch (Exception ex)
         {
            ShowException(ex);
         }
      }

      private void BtnPrint_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            Mouse.OverrideCursor = Cursors.Wait;
            // Yes saves first, No prints from the stored data without the edits, and Cancel
            // aborts. The finally block still clears the wait cursor after Cancel.
            if (DataChanged())
            {
               MessageBoxResult r = MessageBoxEx.Show(Window.GetWindow(this),
                                                      "Die Änderungen müssen gespeichert werden, da sie sonst nicht im Ausdruck berücksichtigt werden können. Sollen die Änderungen vor dem Druck gespeichert werden?",
                                                      "Änderungen speichern",
                                                      MessageBoxButton.YesNoCancel);
               switch (r)
               {
                  case MessageBoxResult.Yes:
                     SaveData();
                     break;
                  case MessageBoxResult.Cancel:
                     return;
               }
            }

            // The report file is written before CreateReport builds the report from it.
            _model.SaveReportFile();
            CreateReport();
         }
         catch (Exception ex)
         {
            ShowException(ex);
         }
         finally
         {
            Mouse.OverrideCursor = null; //Wait wieder entfernen
         }
      }

      /// <summary>
      /// Builds the print output for the current Gebäude. An Einzelwirtschaftsplan is computed and
      /// saved first; otherwise the report runs on the Gebäude id and the NullwerteAusblenden
      /// setting.
      /// </summary>
      private void CreateReport()
      {
         if (_model.Gebäude == null) throw new NullReferenceException("_model.Gebäude");

         var optionenBasis = new DruckOptionen
                             {
                                GebäudeId = _model.Gebäude.Id, Archivieren = _model.Archivieren
                             };

         Window window = Window.GetWindow(this);
         if (window == null) throw new NullReferenceException(nameof(window));

         Report report = _model.Report ?? throw new NullReferenceException("_model.Report");
         if (_model.IstEinzelwirtschaftsplan)
         {
            var o = new Lib.Abrechnung.Abrechnungsoptionen(_model.Gebäude.Id, true, null, false, false);
            var abr = new Lib.Abrechnung.Wirtschaftsplan(Lib.Global.Database, o);
            try
            {
               // The calculation's questions and messages are routed to dialogs only while DoWork
               // and Save run. The finally block detaches them even when DoWork fails or throws.
               abr.FrageMessage += Abr_FrageMessage;
               abr.InfoMessage += Abr_InfoMessage;

               // A false result ends printing silently, without saving or creating a report.
               if (!abr.DoWork()) return;

               abr.Save();
            }
            finally
            {
               abr.FrageMessage -= Abr_FrageMessage;
               abr.InfoMessage -= Abr_InfoMessage;
            }

            var optionen = _model.GetWirtschaftpsplanOptionen();
            // Takes the sorting from the live sub-control rather than from the stored
            // configuration, so unsaved reordering is printed.
            optionen.SortierungUmlagekonten = _ctrlSortierung.GetSortierung();

            ReportHelper.EinzelwirtschaftsplanDoWork(window, report, false, optionenBasis, abr, optionen);
         }
         else
         {
            ReportHelper.WirtschaftsplanDoWork(window, report, false, optionenBasis, _model.NullwerteAusblenden);
         }
      }

      private void Abr_InfoMessage(object sender, [NotNull] InfomessageEventArgs e)
      {
         MessageBoxEx.Show(Window.GetWindow(this), e.Message, "Einzelwirtschaftsplan",
                                                     MessageBoxButton.OK, MessageBoxImage.Exclamation);
      }

      private void Abr_FrageMessage(object sender, [NotNull] FrageEventArgs e)
      {
         // Stores the raw WPF result value, for example 6 for Yes and 7 for No.
         e.IntResult = (int)MessageBoxEx.Show(Window.GetWindow(this), e.Message, "Einzelwirtschaftsplan",
                                  MessageBoxButton.YesNo,
                                  e.Ausrufezeichen ? MessageBoxImage.Exclamation : MessageBoxImage.Question);
      }

      private void BtnBeschlüsswerte_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            Mouse.OverrideCursor = Cursors.Wait;
            // Uses the same save prompt as printing. Cancel returns before SaveOptionen and before
            // the dialog opens.
            if (DataChanged())
            {
               MessageBoxResult r = MessageBoxEx.Show(Window.GetWindow(this),
                                                      "Die Änderungen müssen gespeichert werden, da sie sonst nicht im Ausdruck berücksichtigt werden können. Sollen die Änderungen vor dem Druck gespeichert werden?",
                                                      "Änderungen speichern",
                                                      MessageBoxButton.YesNoCancel);
               switch (r)
               {
                  case MessageBoxResult.Yes:
                     SaveData();
                     break;
                  case MessageBoxResult.Cancel:
                     return;
               }
            }
            _model.SaveOptionen();

            // Checked only after saving, so a missing Gebäude is reported through ShowException
            // once the changes are stored.
            if (_model.Gebäude == null) throw new NullReferenceException("_model.Gebäude");

            DlgBeschlusswerteÜbernehmen.ShowDialog(Window.GetWindow(this), Lib.Global.Database, _model.Gebäude.Id);
         }
         catch (Exception ex)
         {
            ShowException(ex);
         }
         finally
         {
            Mouse.OverrideCursor = null; //Wait wieder entfernen
         }
      }

      private void BtnHilfe_Click(object sender, RoutedEventArgs e)
      {
         ShowHelp();
      }

      private void ShowHelp()
      {
         Hilfe.Show(Lib.Enums.HilfeId.Wirtschaftsplan);
      }

      private void Ctrl_OnKeyDown(object sender, [NotNull] System.Windows.Input.KeyEventArgs e)
      {
         if (e.Key == System.Windows.Input.Key.F1)
         {
            // Marking the key handled stops F1 from routing further, so help opens only once.
            e.Handled = true;
            ShowHelp();
         }
      }

      /// <summary>
      /// Shows any exception in a dialog owned by the hosting window, with "Fehler" as the default
      /// caption.
      /// </summary>
      private void ShowException(Exception ex, string caption = "Fehler")
      {
         MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
      }
   }
}
