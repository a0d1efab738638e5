// Stand-in for the grid library's data grid (namespace Infragistics.Windows.DataPresenter), built
// on the WPF DataGrid: DataSource gives one record per item (child records for the items' lists,
// shown below an opened record), field layouts give the columns, ActiveDataItem follows the
// selected row, summaries are worked out over the records and sent with SummaryResultChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Controls.Primitives;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Helpers;

namespace Infragistics.Windows.DataPresenter
{
    public enum GroupByAreaLocation
    {
        AboveDataArea,
        None
    }

    public enum CustomizationType
    {
        RecordFilters
    }

    public static class DataPresenterCommands
    {
        public static readonly RoutedCommand StartEditMode = new RoutedCommand("StartEditMode", typeof(DataPresenterCommands));
    }

    /// <summary>
    /// Derives from the WPF DataGrid, so rows, columns, selection and the current cell are the
    /// DataGrid's own, unlike the library's grid, which does not build on the WPF DataGrid.
    /// </summary>
    public class DataPresenterBase : DataGrid
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            "DataSource", typeof(IEnumerable), typeof(DataPresenterBase),
            new PropertyMetadata(null, (d, e) => ((DataPresenterBase)d).OnDataSourceChanged(e)));

        public static readonly DependencyProperty ActiveDataItemProperty = DependencyProperty.Register(
            "ActiveDataItem", typeof(object), typeof(DataPresenterBase),
            new PropertyMetadata(null, (d, e) => ((DataPresenterBase)d).OnDataItemPropertyChanged(e)));

        public static readonly DependencyProperty SelectedDataItemProperty = DependencyProperty.Register(
            "SelectedDataItem", typeof(object), typeof(DataPresenterBase),
            new PropertyMetadata(null, (d, e) => ((DataPresenterBase)d).OnDataItemPropertyChanged(e)));

        public static readonly DependencyProperty SelectedDataItemsProperty = DependencyProperty.Register(
            "SelectedDataItems", typeof(object[]), typeof(DataPresenterBase),
            new PropertyMetadata(null, (d, e) => ((DataPresenterBase)d).OnSelectedDataItemsChanged()));

        /// <summary>
        /// The stub only stores this value: nothing reads it and no group-by area is ever drawn,
        /// whereas the library shows or hides its group-by area by this setting.
        /// </summary>
        public static readonly DependencyProperty GroupByAreaLocationProperty = DependencyProperty.Register(
            "GroupByAreaLocation", typeof(GroupByAreaLocation), typeof(DataPresenterBase),
            new PropertyMetadata(GroupByAreaLocation.AboveDataArea));

        private FieldLayoutSettings _fieldLayoutSettings;
        private ScrollViewer _scrollViewer;
        private bool _building;
        private bool _syncing;
        private readonly List<INotifyPropertyChanged> _watchedItems = new List<INotifyPropertyChanged>();
        private readonly Dictionary<SummaryDefinition, SummaryResult> _summaryResults = new Dictionary<SummaryDefinition, SummaryResult>();

        public DataPresenterBase()
        {
            AutoGenerateColumns = false;
            CanUserAddRows = false;
            CanUserDeleteRows = false;
            ColumnWidth = DataGridLength.Auto;
            FieldLayouts.CollectionChanged += (s, e) =>
            {
                if (!_building) Rebuild();
            };
            AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((s, e) =>
            {
                if (e.OriginalSource == _scrollViewer) OnRecordsInViewChanged(new RecordsInViewChangedEventArgs());
            }));
        }

        public event EventHandler<FieldLayoutInitializedEventArgs> FieldLayoutInitialized;
        public event EventHandler<RecordsInViewChangedEventArgs> RecordsInViewChanged;
        public event EventHandler<CellUpdatedEventArgs> CellUpdated;
        public event EventHandler<SummaryResultChangedEventArgs> SummaryResultChanged;

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public object ActiveDataItem
        {
            get => GetValue(ActiveDataItemProperty);
            set => SetValue(ActiveDataItemProperty, value);
        }

        public object SelectedDataItem
        {
            get => GetValue(SelectedDataItemProperty);
            set => SetValue(SelectedDataItemProperty, value);
        }

        /// <summary>The data items of all selected records.</summary>
        public object[] SelectedDataItems
        {
            get => (object[])GetValue(SelectedDataItemsProperty);
            set => SetValue(SelectedDataItemsProperty, value);
        }

        public GroupByAreaLocation GroupByAreaLocation
        {
            get => (GroupByAreaLocation)GetValue(GroupByAreaLocationProperty);
            set => SetValue(GroupByAreaLocationProperty, value);
        }

        public FieldLayoutCollection FieldLayouts { get; } = new FieldLayoutCollection();

        public FieldLayoutSettings FieldLayoutSettings
        {
            get => _fieldLayoutSettings ?? (FieldLayoutSettings = new FieldLayoutSettings());
            set
            {
                _fieldLayoutSettings = value;
                if (value != null) value.Owner = this;
            }
        }

        public FieldSettings FieldSettings { get; set; }

        /// <summary>The top-level records, one per item of DataSource.</summary>
        public DataRecordCollection Records { get; } = new DataRecordCollection();

        public ViewableRecordCollection ViewableRecords =>
            new ViewableRecordCollection(Items.OfType<Record>().Where(r => r.ParentDataRecord == null).ToList());

        public Record ActiveRecord
        {
            get => SelectedItem as Record;
            set => SelectedItem = value;
        }

        public Cell ActiveCell
        {
            get => CurrentCell.Item is DataRecord record && CurrentCell.Column is FieldColumn column
                ? record.Cells[column.Field.Name]
                : null;
            set
            {
                var column = value == null ? null : Columns.OfType<FieldColumn>().FirstOrDefault(c => c.Field.Name == value.Field.Name);
                if (column != null) CurrentCell = new DataGridCellInfo(value.Record, column);
            }
        }

        internal bool AutoGenerateFields => FieldLayoutSettings.AutoGenerateFields;

        public bool ExecuteCommand(RoutedCommand command)
        {
            // Edit mode starts through the WPF DataGrid's BeginEdit on its current cell, after a
            // layout pass and focus. Any other command runs only when its CanExecute reports true
            // for this grid.
            if (command == DataPresenterCommands.StartEditMode)
            {
                UpdateLayout();
                Focus();
                return BeginEdit();
            }
            if (!command.CanExecute(null, this)) return false;
            command.Execute(null, this);
            return true;
        }

        public bool BringDataItemIntoView(object dataItem, bool activate)
        {
            var record = FindRecord(dataItem);
            if (record == null) return false;
            ScrollIntoView(record);
            if (activate) ActiveRecord = record;
            return true;
        }

        /// <summary>The records whose rows can be seen now; with <paramref name="recursive"/> child records too.</summary>
        public Record[] GetRecordsInView(bool recursive)
        {
            var inView = new List<Record>();
            if (_scrollViewer == null) return inView.ToArray();
            for (int i = 0; i < Items.Count; i++)
            {
                if (!(Items[i] is Record record) || !(recursive || record.ParentDataRecord == null)) continue;
                if (ItemContainerGenerator.ContainerFromIndex(i) is FrameworkElement row && row.IsVisible)
                {
                    var top = row.TranslatePoint(new Point(0, 0), _scrollViewer).Y;
                    if (top + row.ActualHeight > 0 && top < _scrollViewer.ActualHeight) inView.Add(record);
                }
            }
            return inView.ToArray();
        }

        public void ClearCustomizations(CustomizationType customizations)
        {
            if (customizations == CustomizationType.RecordFilters) Items.Filter = null;
        }

        protected virtual void OnFieldLayoutInitialized(FieldLayoutInitializedEventArgs args)
        {
            FieldLayoutInitialized?.Invoke(this, args);
        }

        protected virtual void OnRecordsInViewChanged(RecordsInViewChangedEventArgs args)
        {
            RecordsInViewChanged?.Invoke(this, args);
        }

        /// <summary>
        /// The grid of the scroll viewer's template is named PART_ContentSiteGrid, so that derived
        /// grids can lay their own drawing under the rows.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _scrollViewer = GetTemplateChild("DG_ScrollViewer") as ScrollViewer;
            if (_scrollViewer == null) return;
            _scrollViewer.ApplyTemplate();
            if (VisualTreeHelper.GetChildrenCount(_scrollViewer) > 0 && VisualTreeHelper.GetChild(_scrollViewer, 0) is Grid grid)
                grid.Name = "PART_ContentSiteGrid";
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            Rebuild();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataRecordPresenter();
        }

        /// <summary>A record with child records gets the toggle that opens them, moved in by its depth.</summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (!(element is DataRecordPresenter row) || !(item is DataRecord record)) return;
            if (!record.HasChildren)
            {
                row.Header = null;
                return;
            }
            var toggle = new ExpansionIndicator { Margin = new Thickness(record.NestingDepth / 2 * 17, 0, 0, 0) };
            toggle.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
                new Binding(nameof(Record.IsExpanded)) { Source = record, Mode = BindingMode.TwoWay });
            row.Header = toggle;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (_syncing) return;
            var item = (SelectedItem as DataRecord)?.DataItem;
            _syncing = true;
            try
            {
                SetCurrentValue(ActiveDataItemProperty, item);
                SetCurrentValue(SelectedDataItemProperty, item);
                SetCurrentValue(SelectedDataItemsProperty, SelectedItems.OfType<DataRecord>().Select(r => r.DataItem).ToArray());
            }
            finally
            {
                _syncing = false;
            }
        }

        private void OnDataItemPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (!_syncing) SelectDataItem(e.NewValue);
        }

        private void OnSelectedDataItemsChanged()
        {
            if (_syncing) return;
            var wanted = new HashSet<object>(SelectedDataItems ?? new object[0]);
            _syncing = true;
            try
            {
                BeginUpdateSelectedItems();
                SelectedItems.Clear();
                foreach (var record in Items.OfType<DataRecord>().Where(r => r.DataItem != null && wanted.Contains(r.DataItem)))
                    SelectedItems.Add(record);
                EndUpdateSelectedItems();
            }
            finally
            {
                _syncing = false;
            }
        }

        private void SelectDataItem(object dataItem)
        {
            var record = FindRecord(dataItem);
            _syncing = true;
            try
            {
                SelectedItem = record;
                if (record != null) ScrollIntoView(record);
            }
            finally
            {
                _syncing = false;
            }
        }

        private DataRecord FindRecord(object dataItem)
        {
            if (dataItem == null) return null;
            return Items.OfType<DataRecord>().FirstOrDefault(r => Equals(r.DataItem, dataItem));
        }

        private void OnDataSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyCollectionChanged oldList) oldList.CollectionChanged -= DataSource_CollectionChanged;
            if (e.NewValue is INotifyCollectionChanged newList) newList.CollectionChanged += DataSource_CollectionChanged;
            Rebuild();
        }

        private void DataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to the source list, even one added or removed item, makes every record
            // anew through Rebuild, unlike the library, which updates only the records that the
            // change affects.
            Rebuild();
        }

        /// <summary>Makes the records anew from DataSource, then the rows and the summaries.</summary>
        private void Rebuild()
        {
            if (!IsInitialized) return;
            foreach (var item in _watchedItems) item.PropertyChanged -= DataItem_PropertyChanged;
            _watchedItems.Clear();

            _building = true;
            try
            {
                Records.Clear();
                var source = DataSource is IListSource listSource ? listSource.GetList() : DataSource;
                if (source != null)
                {
                    foreach (var item in source)
                    {
                        var record = new DataRecord(this, item, Records, null);
                        Records.Add(record);
                        if (item is INotifyPropertyChanged watched && record.FieldLayout?.SummaryDefinitions.Count > 0)
                        {
                            watched.PropertyChanged += DataItem_PropertyChanged;
                            _watchedItems.Add(watched);
                        }
                    }
                }
            }
            finally
            {
                _building = false;
            }
            RefreshRows();
            CalculateSummaries();
        }

        private void DataItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (FieldLayouts.Any(l => l.SummaryDefinitions.Any(s => string.IsNullOrEmpty(e.PropertyName) || s.SourceFieldName == e.PropertyName)))
                CalculateSummaries();
        }

        /// <summary>The rows: each record, below an opened record its child records.</summary>
        internal void RefreshRows()
        {
            if (_building) return;
            var rows = new List<Record>();
            void Add(Record record)
            {
                rows.Add(record);
                // HasChildren makes the child records, and their layouts, before the rows are shown.
                if (record is DataRecord dataRecord && dataRecord.HasChildren && record.IsExpanded)
                    foreach (var child in dataRecord.ChildRecords) Add(child);
            }
            foreach (var record in Records) Add(record);

            _syncing = true;
            try
            {
                ItemsSource = rows;
            }
            finally
            {
                _syncing = false;
            }
            if (SelectedDataItems?.Length > 0) OnSelectedDataItemsChanged();
            else SelectDataItem(ActiveDataItem ?? SelectedDataItem);
        }

        /// <summary>The layout for the item's type: a matching one of FieldLayouts, else a new one.</summary>
        internal FieldLayout GetFieldLayout(object item)
        {
            var type = item.GetType();
            var layout = FieldLayouts.FirstOrDefault(l => l.ItemType == type) ?? FieldLayouts.FirstOrDefault(l => l.Matches(type));
            if (layout?.ItemType != null) return layout;

            var wasBuilding = _building;
            _building = true;
            try
            {
                if (layout == null)
                {
                    layout = new FieldLayout { Key = type };
                    FieldLayouts.Add(layout);
                }
                InitializeLayout(layout, item);
            }
            finally
            {
                _building = wasBuilding;
            }
            return layout;
        }

        private void InitializeLayout(FieldLayout layout, object item)
        {
            layout.Owner = this;
            layout.ItemType = item.GetType();
            var properties = ItemHelper.GetProperties(item);
            if (AutoGenerateFields)
            {
                foreach (PropertyDescriptor property in properties)
                {
                    if (!ItemHelper.IsChildList(property) && layout.Fields[property.Name] == null)
                        layout.Fields.Add(new Field { Name = property.Name });
                }
            }
            foreach (var field in layout.Fields)
            {
                var property = field.BindingType == BindingType.UseNameBinding ? properties[field.Name] : null;
                field.DataType = property?.PropertyType;
                field.IsWritable = field.BindingType == BindingType.UseAlternateBinding || property != null && !property.IsReadOnly;
            }
            OnFieldLayoutInitialized(new FieldLayoutInitializedEventArgs(layout));

            foreach (var field in layout.Fields)
            {
                if (!Columns.OfType<FieldColumn>().Any(c => c.Field.Name == field.Name))
                    Columns.Add(new FieldColumn(this, field));
            }
            UpdateColumnWidths();
        }

        /// <summary>Field widths onto the columns; AutoFitMode.Always shares the grid's width among them.</summary>
        internal void UpdateColumnWidths()
        {
            var fit = _fieldLayoutSettings?.AutoFitMode == AutoFitMode.Always;
            foreach (var column in Columns.OfType<FieldColumn>())
            {
                var length = column.Field.Width.Length;
                if (length == null)
                {
                    column.ClearValue(DataGridColumn.WidthProperty);
                    if (fit) column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                }
                else
                {
                    column.Width = fit && length.Value.IsAbsolute ? new DataGridLength(length.Value.Value, DataGridLengthUnitType.Star) : length.Value;
                }
            }
        }

        /// <summary>CellUpdated comes once the grid has ended the edit, so that its handlers may reload DataSource.</summary>
        internal void OnCellCommitted(Cell cell)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                CellUpdated?.Invoke(this, new CellUpdatedEventArgs(cell));
                CalculateSummaries();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void CalculateSummaries()
        {
            foreach (var layout in FieldLayouts)
            {
                foreach (var definition in layout.SummaryDefinitions)
                {
                    var calculator = definition.Calculator ?? SummaryCalculator.Sum;
                    var field = layout.Fields[definition.SourceFieldName];
                    if (field?.DataType != null && !calculator.CanProcessDataType(field.DataType)) continue;

                    var isNew = !_summaryResults.TryGetValue(definition, out var result);
                    if (isNew) _summaryResults[definition] = result = new SummaryResult(definition);
                    calculator.BeginCalculation(result);
                    foreach (var record in AllRecords(Records).Where(r => r.FieldLayout == layout))
                        calculator.Aggregate(field?.GetValue(record), result, record);
                    var value = calculator.EndCalculation(result);
                    if (!isNew && Equals(value, result.Value)) continue;
                    result.Value = value;
                    SummaryResultChanged?.Invoke(this, new SummaryResultChangedEventArgs(result));
                }
            }
        }

        private static IEnumerable<DataRecord> AllRecords(IEnumerable<Record> records)
        {
            foreach (var record in records.OfType<DataRecord>())
            {
                yield return record;
                if (record.HasChildren)
                    foreach (var child in AllRecords(record.ChildRecords)) yield return child;
            }
        }
    }

    public class XamDataGrid : DataPresenterBase
    {
    }
}
