/*
 * Hosts the appointment planner: the constructor builds a TerminplanerViewModel, links its events
 * to the UI and links the Outlook-style calendar control's events back to the model. Model events
 * drive the busy cursor, error dialogs, the display of refreshed appointments and grid column
 * sizing. Ribbon buttons are dispatched by their Id, and unknown Ids are passed on to the main
 * window. Edit, delete and mark-done actions all take the current appointment from GetTermin,
 * which reads from the calendar control in Outlook view and from the model in list view.
 * Exceptions from user actions are caught and shown in a message box instead of escaping.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Controls.Primitives;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Ribbon;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.Interfaces;
using Lib.Model;
using Lib.ViewModels.ctrlTerminplaner;
using WpfElements;
using WpfControls.Forms;

namespace WpfControls.Controls {
   /// <summary>
   /// Interaction logic for CtrlTerminplaner.xaml
   /// </summary>
   public partial class CtrlTerminplaner : IClickSupport, IDisposable {
      /// <summary>
      /// Created once in the constructor, used as the DataContext, and released in Dispose.
      /// </summary>
      private readonly TerminplanerViewModel _model;

      public EventHandler<EventArgs> CloseClick;

      public CtrlTerminplaner() {
         try {
            // The wait cursor covers component and model initialization. The finally block resets
            // it even when the constructor throws, and that exception still reaches the caller.
            Mouse.OverrideCursor = Cursors.Wait;

            InitializeComponent();

            _model = new TerminplanerViewModel();
            _model.ExceptionPassiert += _model_ExceptionPassiert;
            _model.CursorChanged += _model_CursorChanged;
            _model.TermineRefresh += _model_TermineRefresh;
            _model.AnsichtChanged += _model_AnsichtChanged;
            _model.VonChanged += _model_VonChanged;

            CtrlOutlook.SelectedTerminChanged += CtrlOutlook_SelectedTerminChanged;
            CtrlOutlook.SelectedPeriodeChanged += CtrlOutlook_SelectedPeriodeChanged;
            CtrlOutlook.Delete += CtrlOutlook_Delete;

            // The handlers are subscribed before Ini, so events the model raises while it loads
            // already reach them. DataContext is assigned only after initialization.
            _model.Ini(true);

            DataContext = _model;
         } finally {
            Mouse.OverrideCursor = null;
         }
      }

      private void CtrlOutlook_Delete(object sender, EventArgs e) {
         Delete();
      }

      private void CtrlOutlook_SelectedPeriodeChanged(object sender, Periode e) {
         _model.SetPeriode(e);
      }

      private void CtrlOutlook_SelectedTerminChanged(object sender, object e) {
         // A selection that is not a Termin, including null, clears ExterneTermin instead of
         // keeping the previous appointment.
         if (e is Termin t) _model.ExterneTermin = t;
         else _model.ExterneTermin = null;
      }

      private void _model_VonChanged(object sender, DatumEventArgs e) {
         try {
            // The new start date is pushed into the calendar control only in Outlook view. In list
            // view nothing happens.
            if (_model.IstOutlookAnsicht) SetOutlookAktiveDate();
         } catch (Exception ex) {
            ShowException(ex);
         }
      }

      private void _model_AnsichtChanged(object sender, BoolEventArgs e) {
         try {
            // Switching to Outlook view moves the calendar to the model's Von date. Switching away
            // hands the period selected in the calendar control to the model.
            if (e.Value) SetOutlookAktiveDate();
            else {
               var periode = CtrlOutlook.GetSelectedPeriode();
               _model.SetPeriode(periode);
            }
         } catch (Exception ex) {
            ShowException(ex);
         }
      }

      private void SetOutlookAktiveDate() {
         CtrlOutlook.SetAktiveDate(_model.Von);
      }

      private void _model_TermineRefresh(object sender, TermineEventArgs e) {
         // The calendar control always gets the refreshed appointments, but the grid is resized
         // only in list view.
         CtrlOutlook.TermineAnzeigen(e.Termine);
         if (_model.IstListAnsicht) ResizeGrid();
      }

      /// <summary>
      /// Gives each field of the first field layout its auto-size width over the visible records
      /// and adds up those widths. If the sum exceeds the grid's ActualWidth, AutoFitMode.Always
      /// fits the columns into the grid; otherwise Never keeps the measured widths. Example: 120 +
      /// 200 + 150 = 470 against a width of 400 gives Always. A grid with no field layout fails at
      /// index 0 and ends in the error dialog.
      /// </summary>
      private void ResizeGrid() {
         try {
            var grid  = DataGrid;
            double width = 0.0;
            for (var i = 0; i < grid.FieldLayouts[0].Fields.Count; i++) {
               var w = grid.FieldLayouts[0].Fields[i].CalculateAutoSizeExtent(FieldAutoSizeOptions.All, FieldAutoSizeScope.ViewableRecords);
               width += w;
               grid.FieldLayouts[0].Fields[i].Width = new FieldLength(w);
            }
            grid.FieldLayoutSettings.AutoFitMode = width > grid.ActualWidth ? AutoFitMode.Always : AutoFitMode.Never;
         } catch (Exception ex) {
            ShowException(ex);
         }
      }

      private void _model_CursorChanged(object sender, BoolEventArgs e) {
         // True shows the wait cursor; false restores the default cursor.
         Mouse.OverrideCursor = e.Value ? Cursors.Wait : null;
      }

      private void _model_ExceptionPassiert(object sender, ExceptionEventArgs e) {
         ShowException(e.Exception);
      }

      private void FilterZurücksetzen(object sender, RoutedEventArgs e) {
         try {
            // Resets both the grid's record filters and the model's filter settings.
            DataGrid.ClearCustomizations(CustomizationType.RecordFilters);
            _model.IniFilter();
         } catch (Exception ex) {
            ShowException(ex);
         }
      }

      public void SetMenü(RibbonTabItem tab) {
         MyRibbon?.SetRibbon(tab);
      }

      public void Menü_Click(object sender, RoutedEventArgs e) {
         try {
            if (sender is ButtonTool s) {
               // Three cases use nameof, so renaming NewTermin, Edit or Delete also changes the Id
               // the ribbon button must carry. An Id that matches no case goes to the main window
               // if it implements IClickSupport; otherwise it is ignored.
               switch (s.Id) {
                  case nameof(NewTermin):
                     NewTermin();
                     break;
                  case nameof(Edit):
                     Edit();
                     break;
                  case nameof(Delete):
                     Delete();
                     break;
                  case "TermineSettings":
                     ShowSettings();
                     break;
                  case "TermineListe":
                     ShowTerminliste();
                     break;
                  case "TermineWoche":
                     ShowOutlook(false);
                     break;
                  case "TermineMonat":
                     ShowOutlook(true);
                     break;
                  default:
                     if (Global.MainWindow is IClickSupport m) m.Menü_Click(sender, e);
                     break;
               }
            }
         } catch (Exception ex) {
            ShowException(ex);
         }
      }

      private void ShowTerminliste() {
         try {
            _model.ShowTerminliste();
         } catch (Exception ex) {
            ShowException(ex);
         }
      }

      private void ShowOutlook(bool monatsansicht) {
         try {
            // The model is switched to Outlook view first, and then the calendar control chooses
            // the month or week layout.
            _model.ShowOutlook();
            if (monatsansicht) CtrlOutlook.ShowMonatAnsicht();
            else CtrlOutlook.ShowWochenansicht();
         } catch (Exception ex) {
            ShowException(ex);
         }
      }

      private void ShowSettings() {
         bool result = DlgTermineSettings.ShowMe(Window.GetWindow(this));
         // The model is notified only when the dialog reports true.
         if (result) _model.SettingsChanged();
      }

      private void NewTermin() {
         DlgTermin.ShowMe(Window.GetWindow(this), Termin.GetNewTermin());
      }

      private void Edit() {
         var termin = GetTermin();
         if (termin == null) throw new ApplicationException("Wählen Sie erst ein Termin zum Bearbeiten!");
         // Vorgänge and Aktivitäten with an OriginalId above zero open their source record through
         // the main window. Any other kind, or an OriginalId of 0, opens the appointment dialog.
         // The ApplicationException for a missing selection is shown by the calling handler's
         // catch block.
         if ((termin.Art == TerminArten.Vorgänge || termin.Art == TerminArten.Aktivitäten) && termin.OriginalId > 0) {
            if (termin.Art == TerminArten.Vorgänge) {
               ShowVorgang(termin.OriginalId);
            } else {
               ShowAktivität(termin.OriginalId);
            }
         } else {
            DlgTermin.ShowMe(Window.GetWindow(this), termin);
         }
      }

      private void ShowVorgang(int id) {
         if (Global.MainWindow is IMainMenu m) m.ShowVorgang(id);
      }

      private void ShowAktivität(int id) {
         if (Global.MainWindow is IMainMenu m) m.ShowAktivität(id);
      }

      private void Delete() {
         try {
            var termin = GetTermin();
            if (termin == null) throw new ApplicationException("Wählen Sie erst ein Termin zum Löschen!");
            // Only EigeneTermine can be deleted, and only after the user answers Yes. This is
            // reached from the ribbon, the calendar control's Delete event and the Delete key.
            if (termin.Art != TerminArten.EigeneTermine) {
               throw new ApplicationException("Automatisch erzeugte Termine können nicht gelöscht werden!");
            }
            var result = MessageBoxEx.Show(Window.GetWindow(this), $"Soll der aktuelle Termin '{termin.Betreff}' wirklich gelöscht werden?",
                                           "Termin löschen", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes) {
               _model.Löschen(termin);
            }
         } catch (Exception ex) {
            ShowException(ex);
         }
      }

      private Termin GetTermin() {
         // Returns null when nothing is selected in the active view, including when the model has
         // no current Termin.
         if (_model.IstOutlookAnsicht) return CtrlOutlook.GetSelectedTermin();
         else return _model.Termin?.Original;
      }

      public void AktivateMenü(bool aktivate) {
         // Activating or deactivating the menu only toggles the model's RibbonVisible.
         _model.RibbonVisible = aktivate;
      }

      private void ShowException(Exception ex, string caption = "Fehler")
      {
         MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
      }

      private void DataGrid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e) {
         try {
            Edit();
         } catch (Exception ex) {
            ShowException(ex);
         }
      }

      private void BtnTerminErledigen_Click(object sender, RoutedEventArgs e) {
         try {
            var termin = GetTermin();
            if (termin == null) throw new ApplicationException("Wählen Sie erst ein Termin!");
            // The null check runs here, so the model never receives a null appointment.
            _model.TerminErledigen(termin);
         } catch (Exception ex) {
            ShowException(ex);
         }
      }

      private void BtnPrevious_Click(object sender, RoutedEventArgs e) {
         // Paging backward and forward is left entirely to the model.
         _model.Previous();
      }

      private void BtnNext_Click(object sender, RoutedEventArgs e) {
         _model.Next();
      }

      public void Dispose() {
         // Both the model and the calendar control are disposed.
         _model.Dispose();
         CtrlOutlook.Dispose();
      }

      private void ShowHelp() {
         try {
            Hilfe.Show(HilfeId.TerminplanerListe);
         } catch (Exception ex) {
            ShowException(ex);
         }
      }

      private void CtrlTerminplaner_OnKeyDown(object sender, KeyEventArgs e) {
         if (e.Key == Key.F1) {
            // F1 is marked handled so that outer routed handlers do not also react. The Delete key
            // is left unhandled.
            e.Handled = true;
            ShowHelp();
         } else if (e.Key == Key.Delete) {
            Delete();
         }
      }
   }
}
