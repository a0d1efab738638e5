// Stand-in for the grid library's record model (namespace Infragistics.Windows.DataPresenter):
// one record per data item, child records for the item's lists, and the cells of a record.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Selection;

namespace Infragistics.Windows.DataPresenter
{
    public abstract class Record : INotifyPropertyChanged, ISelectableItem
    {
        private bool _isExpanded;

        internal Record(DataPresenterBase owner, RecordCollectionBase parentCollection, DataRecord parentDataRecord)
        {
            DataPresenter = owner;
            ParentCollection = parentCollection;
            ParentDataRecord = parentDataRecord;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DataPresenterBase DataPresenter { get; }
        public RecordCollectionBase ParentCollection { get; }
        public DataRecord ParentDataRecord { get; }
        public virtual bool HasChildren => false;

        /// <summary>Two steps per level of child records: a child's list sits between it and its parent.</summary>
        public int NestingDepth => ParentDataRecord == null ? 0 : ParentDataRecord.NestingDepth + 2;

        public bool IsSelected
        {
            get => DataPresenter.SelectedItems.Contains(this);
            set
            {
                if (value == IsSelected) return;
                if (value) DataPresenter.SelectedItems.Add(this);
                else DataPresenter.SelectedItems.Remove(this);
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (value == _isExpanded) return;
                _isExpanded = value;
                OnPropertyChanged();
                DataPresenter.RefreshRows();
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class DataRecord : Record
    {
        private DataRecordCollection _childRecords;
        private CellCollection _cells;

        internal DataRecord(DataPresenterBase owner, object dataItem, RecordCollectionBase parentCollection, DataRecord parentDataRecord)
            : base(owner, parentCollection, parentDataRecord)
        {
            DataItem = dataItem;
            if (dataItem != null) FieldLayout = owner.GetFieldLayout(dataItem);
        }

        public object DataItem { get; }
        public FieldLayout FieldLayout { get; }
        public CellCollection Cells => _cells ?? (_cells = new CellCollection(this));

        /// <summary>Records for the items of the data item's lists; only when the grid makes its fields itself.</summary>
        public DataRecordCollection ChildRecords
        {
            get
            {
                if (_childRecords != null) return _childRecords;
                _childRecords = new DataRecordCollection();
                if (DataItem != null && DataPresenter.AutoGenerateFields)
                {
                    foreach (PropertyDescriptor property in ItemHelper.GetProperties(DataItem))
                    {
                        if (!ItemHelper.IsChildList(property) || !(property.GetValue(DataItem) is IEnumerable list)) continue;
                        foreach (var child in list)
                            _childRecords.Add(new DataRecord(DataPresenter, child, _childRecords, this));
                    }
                }
                return _childRecords;
            }
        }

        public override bool HasChildren => ChildRecords.Count > 0;
    }

    public class RecordCollectionBase : ObservableCollection<Record>
    {
    }

    public class DataRecordCollection : RecordCollectionBase
    {
    }

    /// <summary>The top-level records in the order that the grid shows them.</summary>
    public class ViewableRecordCollection : ReadOnlyCollection<Record>
    {
        internal ViewableRecordCollection(IList<Record> list) : base(list)
        {
        }
    }

    public class Cell
    {
        internal Cell(DataRecord record, Field field)
        {
            Record = record;
            Field = field;
        }

        public DataRecord Record { get; }
        public Field Field { get; }
        /// <summary>
        /// This Value is read-only and is read afresh from the field on each get, unlike the
        /// library's Cell, whose Value can also be set to change the record's field.
        /// </summary>
        public object Value => Field.GetValue(Record);
    }

    public class CellCollection : IEnumerable<Cell>
    {
        private readonly List<Cell> _cells;

        internal CellCollection(DataRecord record)
        {
            _cells = record.FieldLayout?.Fields.Select(f => new Cell(record, f)).ToList() ?? new List<Cell>();
        }

        public int Count => _cells.Count;
        public Cell this[int index] => _cells[index];
        public Cell this[string fieldName] => _cells.FirstOrDefault(c => c.Field.Name == fieldName);
        public Cell this[Field field] => _cells.FirstOrDefault(c => c.Field == field);

        public IEnumerator<Cell> GetEnumerator() => _cells.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
