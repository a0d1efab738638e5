/*
 * Hosts the apartment form: a view model that is also the DataContext, plus child controls for
 * owners, tenants, five income types, reserves, consumption, notes and documents. Loading runs
 * through LoadData_, which loads the model, passes the apartment id to every child and then fills
 * the cost summary. Saving checks the model and some children, then writes the model first and the
 * children after it, all in one database transaction. Leaving the current data goes through
 * CanClose, which offers to save changes unless a close request has already been raised through
 * CloseClick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Ribbon;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Extensions;
using Lib.Interfaces;
using Lib.Manager;
using Lib.Model;
using Lib.Annotations;
using Lib.ViewModels.wohnung;
using WpfControls.Forms;
using WpfControls.Forms.Wohnung;
using WpfControls.Helpers;
using WpfElements;
using Cursors = System.Windows.Input.Cursors;

namespace WpfControls.Controls
{
	/// <summary>
	/// Interaktionslogik für CtrlWohnung.xaml: die Wohnungsmaske mit ihren Registern.
	/// </summary>
	public partial class CtrlWohnung : UserControl, IEditableData, IClickSupport, IDisposable
	{
		/// <summary>
		/// Created once in the constructor. Its events are subscribed in AddEvents and removed
		/// again in Dispose.
		/// </summary>
		[NotNull]
		private readonly CtrlWohnungViewModel _model;

		/// <summary>
		/// Public delegate field, subscribed like an event with +=. Raised by Close and
		/// CloseForderungAusgeben to ask the host to close this control.
		/// </summary>
		public EventHandler<EventArgs> CloseClick;

		/// <summary>
		/// Once set, CanClose no longer asks about unsaved changes. Nothing in this class resets
		/// it.
		/// </summary>
		private bool _closeForderungAusgegeben;

		public CtrlWohnung()
		{
			// The wait cursor covers InitializeComponent and the child setup, and finally clears
			// it even if one of them throws.
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				InitializeComponent();

				_model = new CtrlWohnungViewModel();
				DataContext = _model;
				AddEvents();

				Database database = Global.Database;
				// Each income control only learns its EinnahmeArt here. It gets the apartment id
				// later, in LoadData_.
				CtrlMiete.Ini(database, EinnahmeArt.Miete);
				CtrlNebenkosten.Ini(database, EinnahmeArt.Nebenkosten);
				CtrlHeizkosten.Ini(database, EinnahmeArt.Heizkosten);
				CtrlGarage.Ini(database, EinnahmeArt.Garage);
				CtrlHausgeld.Ini(database, EinnahmeArt.Hausgeld);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		public void Dispose()
		{
			// Handlers are removed before the model is disposed, so model events can no longer
			// reach this control.
			RemoveEvents();

			_model.Dispose();
			CtrlEigentümer.Dispose();
			CtrlMieter.Dispose();
			CtrlMiete.Dispose();
			CtrlNebenkosten.Dispose();
			CtrlHeizkosten.Dispose();
			CtrlGarage.Dispose();
			CtrlHausgeld.Dispose();
			CtrlRücklagekosten.Dispose();
			CtrlInfos.Dispose();
			CtrlWohnungsverbräuche.Dispose();
			CtrlDokumenten.Dispose();
		}

		public void SetMenü(RibbonTabItem tab)
		{
			MyRibbon?.SetRibbon(tab);
		}

		public void AktivateMenü(bool aktivate)
		{
			_model.RibbonVisible = aktivate;
		}

		public void Menü_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Ribbon buttons arrive as ButtonTool and menu entries as MenuTool, and their Id
				// selects the action. Unknown button ids go to the main window if it implements
				// IClickSupport.
				if (sender is ButtonTool button)
				{
					switch (button.Id)
					{
						case "SpeichernUndSchließen":
							// SaveData(true) saves and reloads. A close request is raised only if
							// saving succeeded.
							if (SaveData(true))
							{
								CloseForderungAusgeben();
							}
							break;

						case "NeueWohnung":
							// A null id opens a new apartment, but only after CanClose has dealt
							// with unsaved data.
							LoadData(null);
							break;

						case "Delete":
							_model.WohnungLöschen();
							break;

						case "Drucken":
							Drucken();
							break;

						default:
							if (Global.MainWindow is IClickSupport clickSupport)
							{
								clickSupport.Menü_Click(sender, e);
							}
							break;
					}
				}
				else if (sender is MenuTool menu)
				{
					switch (menu.Id)
					{
						case "Speichern":
							SaveData(true);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		public void Close()
		{
			// Unlike CloseForderungAusgeben, this asks about unsaved changes first and does not
			// set the close flag.
			if (CanClose())
			{
				CloseClick?.Invoke(this, EventArgs.Empty);
			}
		}

		public bool SaveData()
		{
			return SaveData_();
		}

		public void CloseOhneFrage()
		{
			CloseForderungAusgeben();
		}

		public string Text => "Wohnung";

		public int GetId()
		{
			return _model.Wohnung.Id;
		}

		public int GetTabIndex()
		{
			return (int)_model.SelectedTab;
		}

		/// <summary>
		/// Öffnet die Wohnung (null oder 0: neue Wohnung), aktiviert das Register und wählt dort
		/// den Eigentümer bzw. Mieter mit der nutzerId aus (IMainMenu.ShowWohnung).
		/// </summary>
		public void LoadData(int? wohnungId, WohnungTabs tab, int? nutzerId)
		{
			// If the user cancels the save question, the current apartment stays loaded, and the
			// tab and selection below apply to it.
			LoadData(wohnungId);
			_model.AktiviereTab(tab);
			if (nutzerId != null)
			{
				// nutzerId is used only on the owner and tenant tabs and is ignored on every other
				// tab.
				if (tab == WohnungTabs.Eigentümer)
				{
					CtrlEigentümer.SetEigentümer(nutzerId.Value);
				}
				else if (tab == WohnungTabs.Mieter)
				{
					CtrlMieter.SetMieter(nutzerId.Value);
				}
			}
		}

		public void LoadData(int? wohnungId)
		{
			try
			{
				if (CanClose())
				{
					// The cursor changes only after CanClose, so any save question appears with
					// the normal cursor.
					Mouse.OverrideCursor = Cursors.Wait;
					LoadData_(wohnungId);
				}
			}
			catch (Exception e)
			{
				MessageBoxEx.Show(Window.GetWindow(this), e.GetMessage(), "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		public bool SaveData(bool mitLoad)
		{
			bool ok = false;
			// SaveData_ returns false both when validation fails and when an error was already
			// shown. Reloading happens only after success.
			if (SaveData_())
			{
				if (mitLoad)
				{
					// For a new apartment this is the id produced by the save, so the children
					// reload against the stored row.
					LoadData_(_model.Wohnung.Id);
				}
				ok = true;
			}
			return ok;
		}

		private bool SaveData_()
		{
			bool ok;
			Database database = Global.Database;

			try
			{
				if (database == null) throw new NullReferenceException("database");

				Mouse.OverrideCursor = Cursors.Wait;

				// Der Fokuswechsel schreibt ein gerade bearbeitetes Feld in seine Bindung zurück.
				BtnOk?.Focus();
				// The checks stop at the first failure. Only the model and these three children
				// are checked; the other children are saved without a check here.
				if (_model.DataOk() && CtrlEigentümer.DataOk() && CtrlMieter.DataOk() && CtrlRücklagekosten.DataOk())
				{
					if (_model.Wohnung == null) throw new NullReferenceException("_model.Wohnung");
					// The note lives in CtrlInfos and is copied into the apartment so that it is
					// saved with it.
					_model.Wohnung.Notiz = CtrlInfos.GetBemerkung();

					database.BeginTransaction();

					// Taken before _model.SaveData, so it records whether the apartment was new
					// going into this save.
					bool neu = _model.Wohnung.EditState == EditState.New;
					_model.SaveData();

					// A new apartment has Id 0 until saved (see BtnWohnungszahlen_OnClick).
					// CtrlInfos and the consumption control get the real id before their own
					// SaveData calls below.
					int wohnungId = _model.Wohnung.Id;
					if (neu)
					{
						CtrlInfos.SetId(wohnungId);
						CtrlWohnungsverbräuche.SetWohnungId(wohnungId);
					}

					// The children are saved after the model and inside the same transaction, so a
					// failure in any of them rolls everything back.
					CtrlEigentümer.SaveData();
					CtrlMieter.SaveData();
					CtrlMiete.SaveData();
					CtrlNebenkosten.SaveData();
					CtrlHeizkosten.SaveData();
					CtrlGarage.SaveData();
					CtrlHausgeld.SaveData();
					CtrlRücklagekosten.SaveData();
					CtrlWohnungsverbräuche.SaveData();
					CtrlInfos.SaveData();

					database.Commit();
					ok = true;
				}
				else
				{
					ok = false;
				}
			}
			catch (Exception ex)
			{
				// Errors thrown before BeginTransaction arrive here with no open transaction, so
				// Rollback runs only when one is open.
				if (database != null && database.TransactionIsOpen()) database.Rollback();
				ShowException(ex, "Fehler beim Speichern der Wohnung");
				ok = false;
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}

			return ok;
		}

		private void LoadData_(int? wohnungId)
		{
			// The model loads first because every child below needs the apartment's id or the
			// apartment itself.
			_model.LoadData(wohnungId);
			Wohnung wohnung = _model.Wohnung;
			int id = wohnung.Id;

			CtrlEigentümer.SetWohnung(id);
			CtrlMieter.SetWohnung(id);
			CtrlMiete.SetWohnungId(id);
			CtrlNebenkosten.SetWohnungId(id);
			CtrlHeizkosten.SetWohnungId(id);
			CtrlGarage.SetWohnungId(id);
			CtrlHausgeld.SetWohnungId(id);
			CtrlRücklagekosten.SetWohnung(wohnung);
			CtrlWohnungsverbräuche.SetData(wohnung.GebäudeId, id);
			CtrlInfos.SetData(InfoTyp.Wohnung, id);
			CtrlInfos.SetBemerkung(wohnung.Notiz);
			CtrlDokumenten.LoadDokuments(InfoTyp.Wohnung, id);

			// A second query loads the apartment with its current contracts, only to show the
			// current owner and tenant. A null result clears both.
			Wohnung komplett = new WohnungenManager(Global.Database).SelectByIdKomplett(id, VertragShowType.Aktuelle);
			_model.EigentümerAktuell = komplett?.EigentümerAktuell;
			_model.MieterAktuell = komplett?.MieterAktuell;
			// Runs last, after every income control has received the new id, so the costs belong
			// to this apartment.
			FillKosten();
		}

		private void FillKosten()
		{
			_model.MieteKosten = CtrlMiete.GetAktuelleKosten();
			_model.Nebenkosten = CtrlNebenkosten.GetAktuelleKosten();
			_model.Heizkosten = CtrlHeizkosten.GetAktuelleKosten();
			_model.GarageKosten = CtrlGarage.GetAktuelleKosten();
			_model.HausgeldKosten = CtrlHausgeld.GetAktuelleKosten();
			_model.RücklageKosten = CtrlRücklagekosten.GetAktuelleKosten();
			_model.SetGesamtKosten();
		}

		public bool DataChanged()
		{
			// Moving focus writes a field still being edited into its binding before changes are
			// compared.
			BtnOk?.Focus();
			if (_model.Wohnung == null)
			{
				return false;
			}
			_model.Wohnung.Notiz = CtrlInfos.GetBemerkung();

			// The checks stop at the first part that reports a change.
			return _model.DataChanged()
			       || CtrlEigentümer.DataChanged()
			       || CtrlMieter.DataChanged()
			       || CtrlMiete.DataChanged()
			       || CtrlNebenkosten.DataChanged()
			       || CtrlHeizkosten.DataChanged()
			       || CtrlGarage.DataChanged()
			       || CtrlHausgeld.DataChanged()
			       || CtrlRücklagekosten.DataChanged()
			       || CtrlWohnungsverbräuche.DataChanged()
			       || CtrlInfos.DataChanged();
		}

		public bool CanClose()
		{
			// After a close request has been raised, closing is allowed without any question.
			if (!_closeForderungAusgegeben)
			{
				if (DataChanged())
				{
					var erg = MessageBoxEx.Show(Window.GetWindow(this), "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?", "Wohnung", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
					switch (erg)
					{
						case MessageBoxResult.Yes:
							// Yes saves without reloading, and closing is allowed only if that
							// save succeeded.
							return SaveData(false);
						case MessageBoxResult.No:
							return true;
						case MessageBoxResult.Cancel:
							return false;
					}
				}
			}
			return true;
		}

		private void AddEvents()
		{
			_model.ExceptionPassiert += Model_ExceptionPassiert;
			_model.FrageMessage += Model_FrageMessage;
			_model.WohnungGelöscht += Model_WohnungGelöscht;
		}

		private void RemoveEvents()
		{
			_model.ExceptionPassiert -= Model_ExceptionPassiert;
			_model.FrageMessage -= Model_FrageMessage;
			_model.WohnungGelöscht -= Model_WohnungGelöscht;
		}

		private void Model_FrageMessage(object sender, [NotNull] FrageEventArgs e)
		{
			// The YesNo answer goes back to the model as the int value of the MessageBoxResult.
			e.IntResult = (int)MessageBoxEx.Show(Window.GetWindow(this), e.Message, e.Header, MessageBoxButton.YesNo, MessageBoxImage.Question);
		}

		private void Model_WohnungGelöscht(object sender, EventArgs e)
		{
			MessageBoxEx.Show(Window.GetWindow(this), "Diese Wohnung wurde gerade gelöscht. Die Wohnungsmaske wird geschlossen.", "Wohnung wurde gelöscht", MessageBoxButton.OK, MessageBoxImage.Warning);
			// After a deletion the form asks for closing through the flag, so no save question
			// follows.
			CloseForderungAusgeben();
		}

		private void Model_ExceptionPassiert(object sender, [NotNull] ExceptionEventArgs e)
		{
			ShowException(e.Exception);
		}

		private void CloseForderungAusgeben()
		{
			// The flag is set before the event fires, so a CanClose call made by the host while
			// closing does not ask again.
			_closeForderungAusgegeben = true;
			CloseClick?.Invoke(this, EventArgs.Empty);
		}

		private void Drucken()
		{
			if (_model.Wohnung == null) throw new NullReferenceException("_model.Wohnung");
			DlgWohnungDrucken.ShowMe(Window.GetWindow(this), _model.Wohnung);
		}

		private void Move(MoveType moveType)
		{
			try
			{
				if (CanClose())
				{
					Mouse.OverrideCursor = Cursors.Wait;
					// CanClose has already run, so LoadData_ is called directly. A null result
					// leaves the current apartment loaded.
					Wohnung wohnung = _model.GetWohnungToMove(moveType);
					if (wohnung != null)
					{
						LoadData_(wohnung.Id);
					}
				}
			}
			catch (Exception e)
			{
				MessageBoxEx.Show(Window.GetWindow(this), e.GetMessage(), "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void BtnFirst_OnClick(object sender, RoutedEventArgs e)
		{
			Move(MoveType.First);
		}

		private void BtnPrevious_OnClick(object sender, RoutedEventArgs e)
		{
			Move(MoveType.Previous);
		}

		private void BtnNext_OnClick(object sender, RoutedEventArgs e)
		{
			Move(MoveType.Next);
		}

		private void BtnLast_OnClick(object sender, RoutedEventArgs e)
		{
			Move(MoveType.Last);
		}

		private void BtnOk_OnClick(object sender, RoutedEventArgs e)
		{
			if (SaveData_())
			{
				CloseForderungAusgeben();
			}
		}

		private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
		{
			CloseForderungAusgeben();
		}

		private void BtnHilfe_OnClick(object sender, RoutedEventArgs e)
		{
			Hilfe.Show(_model.GetHilfeId());
		}

		private void CtrlWohnung_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
		{
			if (e.Key == Key.F1)
			{
				e.Handled = true;
				Hilfe.Show(_model.GetHilfeId());
			}
		}

		/// <summary>
		/// Die Knöpfe neben den Wohnungszahlen tragen ihren WohnungszahlTyp im Tag.
		/// </summary>
		private void BtnWohnungszahlen_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// Id 0 means the apartment is not yet stored, which the numbers dialog needs.
				if (_model.Wohnung.Id == 0) throw new ApplicationException("Speichern Sie erst die Wohnung!");
				// A button without a WohnungszahlTyp in its Tag makes the cast throw, and the
				// error is shown below.
				DlgWohnungszahlen.ShowMe(Window.GetWindow(this), _model.Wohnung.Id, (WohnungszahlTyp)((Button)sender).Tag);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		private void BtnVertragsübersicht_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				DlgVertragsübersicht.ShowMe(Window.GetWindow(this), _model.Wohnung.Id);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		private void BtnVerbräuche_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				DlgPeriodenVerbräuche.ShowMe(Window.GetWindow(this), _model.Wohnung);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		private void BtnDrucken_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				Drucken();
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		private void BtnLöschen_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				_model.WohnungLöschen();
			}
			catch (Exception ex)
			{
				ShowException(ex, "Wohnung löschen");
			}
		}

		private void BtnEigentümerwechsel_OnClick(object sender, RoutedEventArgs e)
		{
			CtrlEigentümer.DoEigentümerWechsel(_model.Wohnung.GebäudeId);
		}

		private void BtnEigentümerLöschen_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				CtrlEigentümer.EigentümerLöschen();
			}
			catch (Exception ex)
			{
				ShowException(ex, "Eigentümer löschen");
			}
		}

		private void BtnMieterwechsel_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				CtrlMieter.DoMieterWechsel(_model.Wohnung.GebäudeId);
			}
			catch (Exception ex)
			{
				ShowException(ex, "Mieterwechsel");
			}
		}

		private void BtnMieterLöschen_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				CtrlMieter.MieterLöschen(false);
			}
			catch (Exception ex)
			{
				ShowException(ex, "Mieter löschen");
			}
		}

		private void BtnMieterhöhung_OnClick(object sender, RoutedEventArgs e)
		{
			CtrlMiete.CallMieterhöhungsschreiben();
		}

		private void ShowException(Exception ex, string caption = "Fehler")
		{
			// The window that contains this control owns the message box.
			MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
		}
	}
}
