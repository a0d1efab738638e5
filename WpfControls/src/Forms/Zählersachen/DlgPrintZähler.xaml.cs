/*
 * Shows a modal print dialog for either meter data or cost allocations, picked by the istZähler
 * flag that ShowMe passes to the constructor. The constructor hooks the embedded print control's
 * Drucken event, labels that control, and sets a new print view model as DataContext while a wait
 * cursor shows. When Drucken fires, the report held by the print control's model goes to
 * ReportHelper together with the view model's consumption options, and the dialog then closes. F1
 * opens the help topic that matches the same flag.
 */
using System;
using Lib.Annotations;
using Lib.ViewModels.Druck;
using System.Windows;
using System.Windows.Input;
using WpfElements;
using WpfControls.Helpers;
using Lib;
using Lib.Enums;

namespace WpfControls.Forms.Zählersachen
{
    public partial class DlgPrintZähler
	{
		[NotNull]
		private readonly ZählerDruckViewModel _model;

	    public static void ShowMe(Window parent, int gebäudeId, int wohnungId, bool istZähler)
	    {
	        DlgPrintZähler dlg = new DlgPrintZähler(gebäudeId, wohnungId, istZähler) { Owner = parent };
			dlg.ShowDialog();
	    }

		public DlgPrintZähler(int gebäudeId, int wohnungId, bool istZähler)
		{
            try
            {
                // The wait cursor is reset in the finally block, so it is restored even if loading
                // the layout or the view model throws.
                Mouse.OverrideCursor = Cursors.Wait;
				InitializeComponent();
				// CtrlDrucken exists only after InitializeComponent, so the handler must be
				// attached after that call.
				CtrlDrucken.Drucken += Drucken;
			    string title = istZähler ? "Zählerdaten" : "Kostenumlagen";
				CtrlDrucken.Ini(title, "Abbrechen");
				_model = new ZählerDruckViewModel(gebäudeId, wohnungId, istZähler);
				DataContext = _model;
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void Drucken(object sender, EventArgs e)
		{
			try
			{
				CreateReport();
				Close();
			}
			catch (System.Exception ex)
			{
				ShowException(ex);
			}
		}

		private void CreateReport()
		{
			try
			{
				// Without the print control's model there is no report to fill, so the method
				// stops here.
				if (CtrlDrucken?.Model == null) throw new System.NullReferenceException("CtrlDrucken.Model");
                if (_model.IstZähler)
				{
					ReportHelper.ProcessZählerdaten(this, CtrlDrucken.Model.Report, false, _model.GetVerbrauchOptionen());
				}
                else
				{
					ReportHelper.ProcessKostenumlagen(this, CtrlDrucken.Model.Report, false, _model.GetVerbrauchOptionen());
				}
			}
			catch (System.Exception ex)
			{
				ShowException(ex);
			}
		}

		private void ShowHelp()
		{
			Hilfe.Show(_model.IstZähler ? HilfeId.ZählerDrucken : HilfeId.KostenumlageDrucken);
		}

		private void DlgPrintZähler_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
		{
			if (e.Key == Key.F1)
			{
				// Marking the key as handled stops F1 from being processed any further.
				e.Handled = true;
				ShowHelp();
			}
		}

		private void ShowException(System.Exception ex, string header = "Fehler")
		{
			MessageBoxEx.ShowException(this, ex, header);
		}
	}
}
