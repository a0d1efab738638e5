/*
 * A XamDataGrid preset that hides the group-by area once initialized, and sizes every field of
 * each new field layout to FieldLength.Auto so columns fit their content.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System;

namespace WpfControls.Elements
{
    public class MyXamDataGrid : XamDataGrid
    {
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            GroupByAreaLocation = GroupByAreaLocation.None;
        }

        protected override void OnFieldLayoutInitialized(FieldLayoutInitializedEventArgs args)
        {
            base.OnFieldLayoutInitialized(args);
            FieldCollection fields = args.FieldLayout.Fields;
            foreach (Field f in fields)
            {
                f.Width = FieldLength.Auto;
            }
        }
    }
}
