// Stand-in for the grid library's cell primitives (namespace Infragistics.Windows.Controls.Primitives):
// the column of the underlying DataGrid that shows one field through CellValuePresenters.
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;

namespace Infragistics.Windows.Controls.Primitives
{
    internal class FieldColumn : DataGridColumn
    {
        private readonly DataPresenterBase _owner;

        internal FieldColumn(DataPresenterBase owner, Field field)
        {
            _owner = owner;
            Field = field;
            Header = field.Label ?? field.Name;
            IsReadOnly = !field.AllowEdit;
            var path = field.Path;
            if (path != null) SortMemberPath = "DataItem." + path;
            else CanUserSort = false;
        }

        /// <summary>The field that made the column; records of other layouts use their field of the same name.</summary>
        internal Field Field { get; }

        private CellValuePresenter Create(object dataItem, bool editing)
        {
            var record = dataItem as DataRecord;
            var field = record?.FieldLayout == Field.Owner ? Field : record?.FieldLayout?.Fields[Field.Name];
            return new CellValuePresenter(record, field, editing);
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem) => Create(dataItem, false);

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem) => Create(dataItem, true);

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            (editingElement as CellValuePresenter)?.FocusEditor();
            return null;
        }

        protected override bool CommitCellEdit(FrameworkElement editingElement)
        {
            if (editingElement is CellValuePresenter cell && cell.Field != null && cell.Record != null)
            {
                cell.CommitValue();
                _owner.OnCellCommitted(cell.Record.Cells[cell.Field]);
            }
            return true;
        }
    }
}
