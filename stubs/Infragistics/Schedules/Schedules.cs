// Stand-in for the schedule controls (namespaces Infragistics.Controls.Schedules and
// Infragistics.Controls.Editors), a renderer: a plain stand-in. The data manager holds the
// connector with the appointment items; the calendar view lists them (double click opens one
// through ActivityDialogDisplaying, Delete asks through ActivityRemoving); the date navigator is a
// WPF Calendar.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Controls.Editors;

namespace Infragistics.Controls.Editors
{
    public class SelectedDatesChangedEventArgs : EventArgs
    {
    }
}

namespace Infragistics.Controls.Schedules
{
    public class ActivityBase
    {
        public object DataItem { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Subject { get; set; }

        public override string ToString() => Subject;
    }

    public class Appointment : ActivityBase
    {
    }

    public class Resource
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class ResourceCalendar
    {
        public string Id { get; set; }
        public string OwningResourceId { get; set; }
    }

    public class ActivityEventArgs : EventArgs
    {
        public ActivityEventArgs(ActivityBase activity)
        {
            Activity = activity;
        }

        public ActivityBase Activity { get; }
    }

    public class CancellableActivityEventArgs : ActivityEventArgs
    {
        public CancellableActivityEventArgs(ActivityBase activity) : base(activity)
        {
        }

        public bool Cancel { get; set; }
    }

    public class ActivityAddingEventArgs : CancellableActivityEventArgs
    {
        public ActivityAddingEventArgs(ActivityBase activity) : base(activity) { }
    }

    public class ActivityDialogDisplayingEventArgs : CancellableActivityEventArgs
    {
        public ActivityDialogDisplayingEventArgs(ActivityBase activity) : base(activity) { }
    }

    public class ActivityChangingEventArgs : CancellableActivityEventArgs
    {
        public ActivityChangingEventArgs(ActivityBase activity) : base(activity) { }
    }

    public class ActivityChangedEventArgs : ActivityEventArgs
    {
        public ActivityChangedEventArgs(ActivityBase activity) : base(activity) { }
    }

    public class ActivityResizingEventArgs : CancellableActivityEventArgs
    {
        public ActivityResizingEventArgs(ActivityBase activity) : base(activity) { }
    }

    public class ActivityRemovingEventArgs : CancellableActivityEventArgs
    {
        public ActivityRemovingEventArgs(ActivityBase activity) : base(activity) { }
    }

    public class ActivitiesDraggingEventArgs : EventArgs
    {
        public ActivitiesDraggingEventArgs(IList<ActivityBase> activities)
        {
            Activities = activities;
        }

        public IList<ActivityBase> Activities { get; }
        public bool Cancel { get; set; }
    }

    public class SelectedActivitiesChangedEventArgs : EventArgs
    {
    }

    public class TimeZoneInfoProvider
    {
        public string LocalTimeZoneId { get; set; } = TimeZoneInfo.Local.Id;
    }

    public abstract class ScheduleDataConnectorBase : FrameworkElement
    {
        public TimeZoneInfoProvider TimeZoneInfoProviderResolved { get; } = new TimeZoneInfoProvider();

        /// <summary>Raised when the connector's items change, so that the views show them anew.</summary>
        internal event EventHandler ItemsChanged;

        internal abstract IEnumerable<ActivityBase> GetActivities();

        protected void OnItemsChanged() => ItemsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Connector over plain lists; each appointment item becomes an Appointment with it as DataItem.</summary>
    public class ListScheduleDataConnector : ScheduleDataConnectorBase
    {
        public static readonly DependencyProperty AppointmentItemsSourceProperty = DependencyProperty.Register(
            "AppointmentItemsSource", typeof(IEnumerable), typeof(ListScheduleDataConnector),
            new PropertyMetadata(null, (d, e) => ((ListScheduleDataConnector)d).OnItemsChanged()));

        /// <summary>
        /// In this stub the resource and resource calendar item lists are stored but never read,
        /// whereas the library builds its resources and calendars from them.
        /// </summary>
        public static readonly DependencyProperty ResourceItemsSourceProperty = DependencyProperty.Register(
            "ResourceItemsSource", typeof(IEnumerable), typeof(ListScheduleDataConnector));

        public static readonly DependencyProperty ResourceCalendarItemsSourceProperty = DependencyProperty.Register(
            "ResourceCalendarItemsSource", typeof(IEnumerable), typeof(ListScheduleDataConnector));

        public IEnumerable AppointmentItemsSource
        {
            get => (IEnumerable)GetValue(AppointmentItemsSourceProperty);
            set => SetValue(AppointmentItemsSourceProperty, value);
        }

        public IEnumerable ResourceItemsSource
        {
            get => (IEnumerable)GetValue(ResourceItemsSourceProperty);
            set => SetValue(ResourceItemsSourceProperty, value);
        }

        public IEnumerable ResourceCalendarItemsSource
        {
            get => (IEnumerable)GetValue(ResourceCalendarItemsSourceProperty);
            set => SetValue(ResourceCalendarItemsSourceProperty, value);
        }

        /// <summary>
        /// In this stub each appointment item becomes an Appointment whose Subject is the item's
        /// ToString and whose Start and End stay at their default values. The library's list
        /// connector fills appointments from the items' properties through its property mappings.
        /// </summary>
        internal override IEnumerable<ActivityBase> GetActivities()
        {
            return (AppointmentItemsSource ?? new object[0]).Cast<object>()
                .Select(item => new Appointment { DataItem = item, Subject = item?.ToString() });
        }
    }

    /// <summary>Holds the connector (as its logical child, so that the connector's bindings see the DataContext) and raises the activity events.</summary>
    public class XamScheduleDataManager : FrameworkElement
    {
        public static readonly DependencyProperty DataConnectorProperty = DependencyProperty.Register(
            "DataConnector", typeof(ScheduleDataConnectorBase), typeof(XamScheduleDataManager),
            new PropertyMetadata(null, (d, e) => ((XamScheduleDataManager)d).OnDataConnectorChanged(e)));

        public ScheduleDataConnectorBase DataConnector
        {
            get => (ScheduleDataConnectorBase)GetValue(DataConnectorProperty);
            set => SetValue(DataConnectorProperty, value);
        }

        public event EventHandler<ActivityAddingEventArgs> ActivityAdding;
        public event EventHandler<ActivityDialogDisplayingEventArgs> ActivityDialogDisplaying;
        public event EventHandler<ActivitiesDraggingEventArgs> ActivitiesDragging;
        public event EventHandler<ActivityChangingEventArgs> ActivityChanging;
        public event EventHandler<ActivityChangedEventArgs> ActivityChanged;
        public event EventHandler<ActivityResizingEventArgs> ActivityResizing;
        public event EventHandler<ActivityRemovingEventArgs> ActivityRemoving;

        internal event EventHandler ActivitiesChanged;

        protected override IEnumerator LogicalChildren =>
            (DataConnector == null ? new object[0] : new object[] { DataConnector }).GetEnumerator();

        private void OnDataConnectorChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ScheduleDataConnectorBase oldConnector)
            {
                oldConnector.ItemsChanged -= Connector_ItemsChanged;
                RemoveLogicalChild(oldConnector);
            }
            if (e.NewValue is ScheduleDataConnectorBase newConnector)
            {
                AddLogicalChild(newConnector);
                newConnector.ItemsChanged += Connector_ItemsChanged;
            }
            ActivitiesChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Connector_ItemsChanged(object sender, EventArgs e) => ActivitiesChanged?.Invoke(this, EventArgs.Empty);

        internal IEnumerable<ActivityBase> GetActivities() => DataConnector?.GetActivities() ?? Enumerable.Empty<ActivityBase>();

        /// <summary>
        /// This stub only raises the event and never opens a dialog, whether or not a handler sets
        /// Cancel. The library shows its activity dialog unless the event is cancelled.
        /// </summary>
        internal void ShowActivityDialog(ActivityBase activity)
        {
            ActivityDialogDisplaying?.Invoke(this, new ActivityDialogDisplayingEventArgs(activity));
        }

        /// <summary>
        /// This stub raises ActivityRemoving and removes nothing, so Cancel has no effect. The
        /// library deletes the activity unless a handler cancels.
        /// </summary>
        internal void RemoveActivity(ActivityBase activity)
        {
            ActivityRemoving?.Invoke(this, new ActivityRemovingEventArgs(activity));
        }
    }

    /// <summary>Date navigator on a WPF Calendar; SelectedDates gives a copy of the selected days.</summary>
    public class XamDateNavigator : ContentControl
    {
        public static readonly DependencyProperty DataManagerProperty = DependencyProperty.Register(
            "DataManager", typeof(XamScheduleDataManager), typeof(XamDateNavigator));

        private readonly Calendar _calendar = new Calendar { SelectionMode = CalendarSelectionMode.SingleRange };

        public XamDateNavigator()
        {
            Content = _calendar;
            _calendar.SelectedDatesChanged += (s, e) => SelectedDatesChanged?.Invoke(this, new SelectedDatesChangedEventArgs());
        }

        public event EventHandler<SelectedDatesChangedEventArgs> SelectedDatesChanged;

        public XamScheduleDataManager DataManager
        {
            get => (XamScheduleDataManager)GetValue(DataManagerProperty);
            set => SetValue(DataManagerProperty, value);
        }

        public DateTime? SelectedDate
        {
            get => _calendar.SelectedDate;
            set
            {
                _calendar.SelectedDate = value;
                if (value != null) _calendar.DisplayDate = value.Value;
            }
        }

        public List<DateTime> SelectedDates => _calendar.SelectedDates.ToList();
    }

    public enum OutlookCalendarViewMode
    {
        DayViewWorkWeek,
        MonthView
    }

    /// <summary>Calendar view as a list of the data manager's activities.</summary>
    public class XamOutlookCalendarView : ListBox
    {
        public static readonly DependencyProperty DataManagerProperty = DependencyProperty.Register(
            "DataManager", typeof(XamScheduleDataManager), typeof(XamOutlookCalendarView),
            new PropertyMetadata(null, (d, e) => ((XamOutlookCalendarView)d).OnDataManagerChanged(e)));

        public static readonly DependencyProperty DateNavigatorProperty = DependencyProperty.Register(
            "DateNavigator", typeof(XamDateNavigator), typeof(XamOutlookCalendarView));

        public XamOutlookCalendarView()
        {
            SelectionMode = SelectionMode.Extended;
        }

        public event EventHandler<SelectedActivitiesChangedEventArgs> SelectedActivitiesChanged;

        public XamScheduleDataManager DataManager
        {
            get => (XamScheduleDataManager)GetValue(DataManagerProperty);
            set => SetValue(DataManagerProperty, value);
        }

        public XamDateNavigator DateNavigator
        {
            get => (XamDateNavigator)GetValue(DateNavigatorProperty);
            set => SetValue(DateNavigatorProperty, value);
        }

        /// <summary>
        /// Here CurrentViewMode is a plain property that changes nothing shown. In the library it
        /// switches the view between its day, work week and month layouts.
        /// </summary>
        public OutlookCalendarViewMode CurrentViewMode { get; set; }

        public ReadOnlyCollection<ActivityBase> SelectedActivities =>
            new ReadOnlyCollection<ActivityBase>(SelectedItems.Cast<ActivityBase>().ToList());

        private void OnDataManagerChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is XamScheduleDataManager oldManager) oldManager.ActivitiesChanged -= DataManager_ActivitiesChanged;
            if (e.NewValue is XamScheduleDataManager newManager) newManager.ActivitiesChanged += DataManager_ActivitiesChanged;
            DataManager_ActivitiesChanged(this, EventArgs.Empty);
        }

        private void DataManager_ActivitiesChanged(object sender, EventArgs e)
        {
            ItemsSource = DataManager?.GetActivities().ToList();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectedActivitiesChanged?.Invoke(this, new SelectedActivitiesChangedEventArgs());
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (SelectedItem is ActivityBase activity) DataManager?.ShowActivityDialog(activity);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Delete && SelectedItem is ActivityBase activity)
            {
                e.Handled = true;
                DataManager?.RemoveActivity(activity);
            }
        }
    }
}
