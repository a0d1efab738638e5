/*
 * Extension that makes an item the grid's active data item, scrolls to it and starts editing in
 * its first cell.
 */
using Infragistics.Windows.DataPresenter;

namespace WpfControls.Elements
{
    public static class DataGridExtension
    {
        public static void SetEditMode(this XamDataGrid dataGrid, object item)
        {
            dataGrid.ActiveDataItem = item;
            dataGrid.BringDataItemIntoView(item, false);
            // Editing starts only if the active record turns out to be a DataRecord; otherwise the
            // item just stays active.
            if (dataGrid.ActiveRecord is DataRecord rec)
            {
                dataGrid.ActiveCell = rec.Cells[0];
                dataGrid.ExecuteCommand(DataPresenterCommands.StartEditMode);
            }
        }

    }
}
