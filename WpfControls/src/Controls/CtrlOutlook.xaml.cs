/*
 * Wraps a calendar view and date navigator in a WPF user control that shows Termin objects, saves
 * the user's edits and reports selection changes to the host. The host pushes appointments through
 * TermineAnzeigen, which replaces the view model's Termine collection that is bound through
 * DataContext. Data manager events turn changed activities back into Termin objects and save them
 * through a TermineManager on Global.Database. The control's own dialog, add and remove actions
 * are cancelled: dialogs go to application windows, and removal goes to the Delete event. Only a
 * single own appointment (EigeneTermine) may be dragged, resized or changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Infragistics.Controls.Editors;
using Infragistics.Controls.Schedules;
using Lib;
using Lib.Enums;
using Lib.Interfaces;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using WpfControls.Forms;
using Application = System.Windows.Application;
using Control = System.Windows.Controls.Control;
using UserControl = System.Windows.Controls.UserControl;

namespace WpfControls.Controls
{
    /// <summary>
    /// Interaktionslogik für CtrlOutlook.xaml
    /// </summary>
    public partial class CtrlOutlook : UserControl
    {
        /// <summary>
        /// Created once in the constructor and set as DataContext; TermineAnzeigen, the save
        /// handlers and Dispose all go through this same instance.
        /// </summary>
        readonly MyViewModel _model;


        public CtrlOutlook()
        {
            InitializeComponent();

            // Sets the resolved time zone provider's local zone to UTC, so the control treats
            // appointment times as local with no zone shift. It runs after InitializeComponent,
            // which builds the named elements.
            DataConnector.TimeZoneInfoProviderResolved.LocalTimeZoneId = TimeZoneInfo.Utc.Id;

            _model = new MyViewModel();
            DataContext = _model;

            OutlookCalendarView.CurrentViewMode = OutlookCalendarViewMode.MonthView;
        }


        public void TermineAnzeigen(List<Termin> termine)
        {
            Logger.Log("CtrlOutlook.TermineAnzeigen()");
            _model.TermineAnzeigen(termine);
        }


        public void ShowWochenansicht()
        {
            OutlookCalendarView.CurrentViewMode = OutlookCalendarViewMode.DayViewWorkWeek;
        }


        public void ShowMonatAnsicht()
        {
            OutlookCalendarView.CurrentViewMode = OutlookCalendarViewMode.MonthView;
        }


        /// <summary>
        /// Setting SelectedDate on the navigator can switch the view mode. The current mode is read
        /// first and written back afterwards, so week or month view stays as it was.
        /// </summary>
        public void SetAktiveDate(DateTime date)
        {
            var mode = OutlookCalendarView.CurrentViewMode;
            DateNavigator.SelectedDate = date;
            OutlookCalendarView.CurrentViewMode = mode;
        }


        /// <summary>
        /// Sorts the navigator's selected dates in place and spans the earliest to the latest. For
        /// example, picking the 12th, 10th and 11th gives Periode(10th, 12th), and non-adjacent
        /// picks include the gap. With nothing selected the result is today to today.
        /// </summary>
        public Periode GetSelectedPeriode()
        {
            var selectedDates = DateNavigator.SelectedDates;

            if (selectedDates.Count > 0)
            {
                selectedDates.Sort();
                var first = selectedDates[0];
                var max = selectedDates[selectedDates.Count - 1];
                return new Periode(first, max);
            }

            return new Periode(DateTime.Today, DateTime.Today);
        }


        /// <summary>
        /// Returns null when nothing is selected or when the first selected activity's DataItem is
        /// not a Termin; any further selected activities are ignored.
        /// </summary>
        public Termin GetSelectedTermin()
        {
            var col = OutlookCalendarView.SelectedActivities;

            if (col.Count > 0)
            {
                var selected = col[0];
                if (selected.DataItem is Termin result)
                    return result;
            }
            return null;
        }

 
        public void Dispose()
        {
            _model.Dispose();
        }


        // Neues Terminfenster
        private void DataManager_OnActivityDialogDisplaying(object sender, ActivityDialogDisplayingEventArgs e)
        {
            Logger.Log("CtrlOutlook.DataManager_OnActivityAdding()");
            Logger.IndentLevel++;
            // The control's own appointment dialog is always cancelled. betreffNotNull is false
            // here, so even an empty new slot gets a fresh Termin and opens in DlgTermin.
            e.Cancel = true;

            var termin = GetTerminVonActivity(e.Activity, false);
            if (termin != null)
            {
                // Only linked entries with a positive OriginalId open their source record in the
                // main window; everything else is edited as a plain appointment.
                if ((termin.Art == TerminArten.Vorgänge || termin.Art == TerminArten.Aktivitäten) 
                            && termin.OriginalId > 0)
                {
                    if (termin.Art == TerminArten.Vorgänge)
                        ShowVorgang(termin.OriginalId);
                    else ShowAktivität(termin.OriginalId);
                }
                else DlgTermin.ShowMe(Window.GetWindow(this), termin);
            }

            Logger.IndentLevel--;
            Logger.Log("CtrlOutlook.DataManager_OnActivityAdding()-finisch");
        }


        private void ShowVorgang(int id)
        {
            // Does nothing when the main window does not implement IMainMenu.
            if (Global.MainWindow is IMainMenu control)
                control.ShowVorgang(id);
        }


        private void ShowAktivität(int id)
        {
            if (Global.MainWindow is IMainMenu control)
                control.ShowAktivität(id);
        }


        private void DataManager_OnActivityAdding(object sender, ActivityAddingEventArgs e)
        {
            Logger.Log("CtrlOutlook.DataManager_OnActivityAdding()");
            Logger.IndentLevel++;

            // neuen Termin im Model anlegen
            var termin = GetTerminVonActivity(e.Activity, true);
            if (termin != null)
            {
                termin.Constructed();
                _model.Speichern(termin);
            }
            
            // The control's add is always cancelled, so the new entry reaches the database through
            // Speichern but is not added to Termine here.
            e.Cancel = true;

            Logger.IndentLevel--;
            Logger.Log("CtrlOutlook.DataManager_OnActivityAdding()-finisch");
        }


        private void DataManager_ActivityChanged(object sender, ActivityChangedEventArgs e)
        {
            Logger.Log("CtrlOutlook.DataManager_ActivityChanged()");
            Logger.IndentLevel++;

            var termin = GetTerminVonActivity(e.Activity, true);
            // Skipping Unchanged items matters because Speichern throws an ApplicationException
            // for them.
            if (termin != null && termin.EditState != EditState.Unchanged)
            {
                if (termin.Ganztägig && termin.IstZeitVorhanden())
                    termin.Ganztägig = false; // ganztägig kommt aus irgendeinem Grund im Control doppelt vor

                Logger.Log($"termin:{termin.Id}: {termin.Von}-{termin.Bis}");
                _model.Speichern(termin);
            }

            Logger.IndentLevel--;
            Logger.Log("CtrlOutlook.DataManager_ActivityChanged()-finisch");
        }


        /// <summary>
        /// Uses the activity's Termin when it has one and otherwise builds a new one from Start and
        /// End. When betreffNotNull is set, an empty subject yields null even for an existing
        /// Termin. For appointments the subject is copied onto the Termin before it is returned.
        /// </summary>
        private Termin GetTerminVonActivity(ActivityBase act, bool betreffNotNull)
        {
            var termin = act.DataItem as Termin ??
                Termin.GetNewTermin(act.Start, act.End);

            if (betreffNotNull && string.IsNullOrEmpty(act.Subject))
                return null;

            if (act is Appointment appointment)
                termin.Betreff = appointment.Subject;

            return termin;
        }


        private void DateNavigator_SelectedDatesChanged(object sender, SelectedDatesChangedEventArgs e)
        {
            // Recomputes the full range on every change, so subscribers always get the sorted
            // first-to-last span.
            SelectedPeriodeChanged?.Invoke(this, GetSelectedPeriode());
        }


        private void DataManager_ActivitiesDragging(object sender, ActivitiesDraggingEventArgs e)
        {
            e.Cancel = !DraggingErlaubt(e);
        }


        /// <summary>
        /// Dragging several activities at once is always refused; a single one follows the same
        /// rule as resizing and editing.
        /// </summary>
        private bool DraggingErlaubt(ActivitiesDraggingEventArgs e)
        {
            if (e.Activities.Count == 1)
            {
                var act = e.Activities[0];
                return ChangingErlaubt(act);
            }
            return false;
        }


        private bool ChangingErlaubt(ActivityBase act)
        {
            // Activities that are not appointments, or whose DataItem is not a Termin, are
            // refused.
            if (act is Appointment objekt && objekt.DataItem is Termin termin)
            {
                // Only own appointments may be moved, resized or changed; entries from
                // other sources stay fixed.
                if (termin.Art == TerminArten.EigeneTermine)
                {
                    return true;
                }
            }

            return false;
        }


        private void DataManager_ActivityResizing(object sender, ActivityResizingEventArgs e)
        {
            e.Cancel = !ChangingErlaubt(e.Activity);
        }


        private void DataManager_ActivityChanging(object sender, ActivityChangingEventArgs e)
        {
            e.Cancel = !ChangingErlaubt(e.Activity);
        }


        private void DataManager_ActivityRemoving(object sender, ActivityRemovingEventArgs e)
        {
            // Removal is always cancelled, so the control never deletes an entry itself. The
            // Delete event carries no data, so a subscriber must read the selection, for example
            // with GetSelectedTermin.
            e.Cancel = true;
            Delete?.Invoke(this, EventArgs.Empty);
        }


        private void OutlookCalendarView_OnSelectedActivitiesChanged(object sender, SelectedActivitiesChangedEventArgs e)
        {
            var t = GetSelectedTermin();
            SelectedTerminChanged?.Invoke(this, t);
        }
        /// <summary>
        /// Declared with object, but the payload is always the Termin from GetSelectedTermin or
        /// null.
        /// </summary>
        public event EventHandler<object> SelectedTerminChanged;
        public event EventHandler<Periode> SelectedPeriodeChanged;
        public event EventHandler<EventArgs> Delete;


        /// <summary>
        /// Bound as the control's DataContext. The calendar gets its appointments from Termine and
        /// its single resource and calendar from Resources and Calendars.
        /// </summary>
        public class MyViewModel : BaseViewModel
        {
            public ObservableCollection<Resource> Resources { get; set; }
            public ObservableCollection<ResourceCalendar> Calendars { get; set; }
            private ObservableCollection<Termin> _termine;

            public ObservableCollection<Termin> Termine
            {
                get => _termine;
                set
                {
                    // ObservableCollection does not override Equals, so only assigning the same
                    // instance is ignored. TermineAnzeigen always passes a new instance, so each
                    // call raises the change.
                    if (Equals(value, _termine)) return;
                    _termine = value;
                    OnPropertyChanged(nameof(Termine));
                }
            }


            public MyViewModel()
            {
                Termine = new ObservableCollection<Termin>();
                Resources = new ObservableCollection<Resource>(GetResources());
                Calendars = new ObservableCollection<ResourceCalendar>(GetCalendars());
            }


            public void TermineAnzeigen(List<Termin> termine)
            {
                Termine = new ObservableCollection<Termin>(termine);
            }


            public void Dispose()
            {
            }


            /// <summary>
            /// Each call creates a new TermineManager. After Update the Termin is marked Unchanged,
            /// so a later ActivityChanged without real edits does not save it again. If Update
            /// throws, the exception reaches the calling handler with EditState not reset.
            /// </summary>
            public void Speichern(Termin termin)
            {
                Logger.Log($"CtrlOutlook.Model.Speichern({termin})");
                Logger.IndentLevel++;
                if (termin.EditState == EditState.Unchanged)
                    throw new ApplicationException($"Termin: {termin} ist unchanged!");

                var man = new TermineManager(Global.Database);
                man.Update(termin);
                termin.EditState = EditState.Unchanged;

                Logger.IndentLevel--;
                Logger.Log("CtrlOutlook.Model.Speichern()-finisch");
            }


            private List<Resource> GetResources()
            {
                return new List<Resource>
                {
                    new Resource
                    {
                        Id = "own1",
                        Name = ""
                    }
                };
            }


            private List<ResourceCalendar> GetCalendars()
            {
                return new List<ResourceCalendar>
                {
                    new ResourceCalendar
                    {
                        // OwningResourceId must equal the Id of the resource from GetResources, so
                        // that the calendar belongs to that resource.
                        Id = "cal1",
                        OwningResourceId = "own1",
                    }
                };
            }
        }
    }
}
