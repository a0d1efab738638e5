/*
 * Shows the meters, or the cost allocations, of a building or flat through a ZählernViewModel, and
 * sends the ribbon buttons built for it to dialogs or model calls. The constructor wires the
 * model's events before it calls Ini, so errors and meter changes raised during Ini already reach
 * the error box and the Stände list. SetGebäude then picks the building. Dispose releases the
 * Stände list and the model.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Ribbon;
using Lib.Enums;
using Lib.Interfaces;
using Lib.Model;
using Lib.ViewModels.CtrlZähler;
using WpfControls.Forms.Zählersachen;
using WpfElements;

namespace Start
{
	/// <summary>
	/// Die Zähler (oder Kostenumlagen) eines Gebäudes bzw. einer Wohnung mit den Ständen des gewählten
	/// Zählers; Anlegen und Bearbeiten über DlgZähler, Drucken über DlgPrintZähler.
	/// </summary>
	public partial class CtrlZählern : IClickSupport, IDisposable
	{
		private readonly ZählernViewModel _model;

		/// <summary>
		/// Raised by the "Schließen" button; the main window's handler removes the tab and disposes
		/// this control.
		/// </summary>
		public EventHandler<EventArgs> CloseClick;

		public CtrlZählern(bool istZähler)
		{
			InitializeComponent();
			Filter.ItemsSource = Enum.GetValues(typeof(ZählertypFilter));
			_model = new ZählernViewModel(istZähler);
			_model.ExceptionPassiert += (sender, e) => Fehler(e.Exception);
			// Each time the selected meter changes, the readings list is loaded from its Original,
			// or with null when no meter is selected.
			_model.ZählerChanged += (sender, e) => Stände.Ini(_model.Zähler?.Original);
			_model.Ini();
			DataContext = _model;
		}

		public void SetGebäude(int? gebäudeId)
		{
			_model.SetGebäude(gebäudeId);
		}

		public void SetMenü(RibbonTabItem tab)
		{
			MyRibbon.SetRibbon(tab);
		}

		public void AktivateMenü(bool aktivate)
		{
			// Only the model's RibbonVisible flag is set; the main window calls this with true for
			// the selected tab and with false for all others.
			_model.RibbonVisible = aktivate;
		}

		/// <summary>
		/// "Neu" mit dem Namen der Verbrauchsart legt einen Zähler dieser Art an.
		/// </summary>
		public void Menü_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var id = (sender as ButtonTool)?.Id ?? "";
				// Drops the first three characters of an id such as "NeuKaltwasser" and parses the
				// rest as a Verbrauchsart, so the suffix must be an enum name; "NeuKostenumlage"
				// parses only if Kostenumlage is one.
				if (id.StartsWith("Neu") && Enum.TryParse(id.Substring(3), out Verbrauchsart verbrauchsart))
				{
					if (!_model.ZählerNeuDarf(verbrauchsart)) return;
					// A flat id of 0 becomes a null WohnungId, so the new meter carries only the
					// building id.
					var zähler = new Zähler { GebäudeId = _model.Gebäude.Id, WohnungId = _model.Wohnung.Id == 0 ? (int?)null : _model.Wohnung.Id };
					DlgZähler.ShowMe(Window.GetWindow(this), zähler, verbrauchsart, _model.Gebäude.BezeichnungMitNummer, _model.Wohnung.BezeichnungMitNummer);
				}
				else if (id == "Edit") Edit(sender, null);
				else if (id == "Delete" && _model.Zähler != null && MessageBoxEx.Show(Window.GetWindow(this), "Soll der Zähler gelöscht werden?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					_model.ZählerLöschen();
				else if (id == "Drucken") DlgPrintZähler.ShowMe(Window.GetWindow(this), _model.Gebäude.Id, _model.Wohnung?.Id ?? 0, _model.IstZähler);
				else if (id == "Schließen") CloseClick?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				Fehler(ex);
			}
		}

		/// <summary>
		/// Opens the dialog on the selected entry's Original with its own Verbrauchsart; with no
		/// selection it does nothing.
		/// </summary>
		private void Edit(object sender, MouseButtonEventArgs e)
		{
			try
			{
				var zähler = _model.Zähler;
				if (zähler != null)
					DlgZähler.ShowMe(Window.GetWindow(this), zähler.Original, zähler.Original.Verbrauchsart, _model.Gebäude.BezeichnungMitNummer, zähler.Wohnung);
			}
			catch (Exception ex)
			{
				Fehler(ex);
			}
		}

		private void Fehler(Exception ex)
		{
			MessageBoxEx.ShowException(Window.GetWindow(this), ex);
		}

		/// <summary>
		/// The readings list is released before the model whose ZählerChanged event feeds it.
		/// </summary>
		public void Dispose()
		{
			Stände.Dispose();
			_model.Dispose();
		}
	}
}
