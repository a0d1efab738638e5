// Stand-in for the grid library's event arguments (namespace Infragistics.Windows.DataPresenter.Events).
using System;
using Infragistics.Windows.DataPresenter;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class FieldLayoutInitializedEventArgs : EventArgs
    {
        public FieldLayoutInitializedEventArgs(FieldLayout fieldLayout)
        {
            FieldLayout = fieldLayout;
        }

        public FieldLayout FieldLayout { get; }
    }

    public class RecordsInViewChangedEventArgs : EventArgs
    {
    }

    public class CellUpdatedEventArgs : EventArgs
    {
        public CellUpdatedEventArgs(Cell cell)
        {
            Cell = cell;
        }

        public Cell Cell { get; }
        public DataRecord Record => Cell.Record;
        public Field Field => Cell.Field;
    }

    public class SummaryResultChangedEventArgs : EventArgs
    {
        public SummaryResultChangedEventArgs(SummaryResult summaryResult)
        {
            SummaryResult = summaryResult;
        }

        public SummaryResult SummaryResult { get; }
    }
}
