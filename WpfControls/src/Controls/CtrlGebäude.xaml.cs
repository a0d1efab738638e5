/*
 * Edits one building record by coordinating a view model with child controls for accounts, infos,
 * heating, assets, addresses and documents. LoadData_ loads the model and then hands the building
 * id or object to each child. SaveData_ validates the data, copies notes and the heating flag
 * back, and writes the model and each child inside one database transaction, rolling back on any
 * exception. Loading, navigating and closing first pass through CanClose, which offers to save
 * pending changes unless a close request was already issued. View model events are subscribed in
 * the constructor and must be released through Dispose.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Ribbon;
using Lib;
using Lib.DB;
using Lib.Events;
using Lib.Extensions;
using Lib.Model;
using Lib.Enums;
using Lib.Annotations;
using Lib.Interfaces;
using Lib.ViewModels.frmGebäude;
using WpfControls.Forms;
using WpfControls.Helpers;
using WpfElements;
using Cursors = System.Windows.Input.Cursors;

namespace WpfControls.Controls
{
	/// <summary>
	/// Interaktionslogik für CtrlGebäude.xaml
	/// </summary>
	public partial class CtrlGebäude : UserControl, IEditableData, IClickSupport, IDisposable
	{
		/// <summary>
		/// Created once in the constructor and used as the DataContext, so every binding and every
		/// method works on this single instance.
		/// </summary>
		[NotNull]
		private readonly FrmGebäudeViewModel _model;

		/// <summary>
		/// Raised to ask the host to close this control; the control never removes itself.
		/// </summary>
		public EventHandler<EventArgs> CloseClick;
		public EventHandler<HilfeIdEventArgs> SetHilfeId;

		/// <summary>
		/// Set by CloseForderungAusgeben and never reset here; once true, CanClose returns true
		/// without checking for changes.
		/// </summary>
		private bool _closeForderungAusgegeben;

		public CtrlGebäude()
		{
			// The wait cursor covers construction, and the finally block restores it even if
			// InitializeComponent or the model throws.
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				InitializeComponent();

				_model = new FrmGebäudeViewModel();
				DataContext = _model;
				// Runs after _model exists, because AddEvents subscribes to the model's events.
				AddEvents();

				CtrlUmlagekonto?.Ini(true);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}


		/// <summary>
		/// Unsubscribes from the model before disposing it, so the disposed model keeps no
		/// references to this control's handlers; then disposes the listed child controls.
		/// </summary>
		public void Dispose()
		{
			if (_model == null) throw new NullReferenceException("_model");

			RemoveEvents();

			_model.Dispose();
			CtrlDokumenten.Dispose();
			CtrlInfos.Dispose();
			CtrlHeizanlage.Dispose();
			CtrlUmlagekonto.Dispose();
			CtrlGebäudeAdressen.Dispose();
		}

		public void SetMenü(RibbonTabItem tab)
		{
			MyRibbon?.SetRibbon(tab);
		}


		public void AktivateMenü(bool aktivate)
		{
			if (_model == null) throw new NullReferenceException("_model");

			_model.RibbonVisible = aktivate;
		}


		/// <summary>
		/// Ribbon buttons are dispatched by Id. Most dialog cases call ActivatePane afterwards to
		/// return focus to this pane. Any exception is shown in a message box.
		/// </summary>
		public void Menü_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (sender is ButtonTool button)
				{
					switch (button.Id)
					{
						case "SpeichernUndSchließen":
							// Saves and reloads, and closes only if the save succeeded; on failure
							// the control stays open with the user's input.
							if (SaveData(true))
							{
								CloseForderungAusgeben();
							}
							break;

						case "Delete":
							Delete();
							VisualHelper.ActivatePane(this);
							break;

						case "Drucken":
							DlgPrintGebäude.ShowMe(Window.GetWindow(this), GetGebäudeId());
							VisualHelper.ActivatePane(this);
							break;

						case "Landkarte":
							ShowMap();
							VisualHelper.ActivatePane(this);
							break;

						case "Routenplan":
							ShowRoutePlan();
							VisualHelper.ActivatePane(this);
							break;

						case "BeschlussSammlung":
							DlgBeschlusse.ShowMe(Window.GetWindow(this));
							VisualHelper.ActivatePane(this);
							break;

						case "BrennstoffePflegen":
							DlgBrennstoffe.ShowMe(Window.GetWindow(this));
							VisualHelper.ActivatePane(this);
							break;

						case "VerbrauchseinheitenPflegen":
							DlgVerbrauchseinheiten.ShowMe(Window.GetWindow(this));
							VisualHelper.ActivatePane(this);
							break;

						case "Rollen":
							DlgRollen.ShowMe(Window.GetWindow(this));
							break;

						default:
							// Unknown ids go to the main window if it implements IClickSupport;
							// otherwise the click is ignored.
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
							// Saves and reloads without closing; a failure has already been shown
							// by SaveData_.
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
			// Unlike CloseOhneFrage, this asks about unsaved changes first, and a Cancel answer
			// keeps the control open.
			if (CanClose())
			{
				CloseClick?.Invoke(this, EventArgs.Empty);
			}
		}

		public bool SaveData()
		{
			// Saves without reloading the children afterwards.
			return SaveData_();
		}

		public void CloseOhneFrage()
		{
			// Sets the close flag, so a later CanClose check does not prompt.
			CloseForderungAusgeben();
		}

		public string Text
		{
			get { return "Gebäude"; }
		}

		public int GetId()
		{
			return _model.Gebäude.Id;
		}

		public int GetTabIndex()
		{
			// Converts the selected tab enum to its integer value.
			return (int)_model.SelectedTab;
		}

		private void ShowMap()
		{
			_model.ShowMap();
		}

		public void ShowRoutePlan()
		{
			_model.ShowRouteplan();
		}

		public void Delete()
		{
			try
			{
				// The model decides whether the building was actually deleted; the close request
				// is raised only when it reports true.
				bool deleted = _model.LöscheGebäude();

				if (deleted)
				{
					CloseClick?.Invoke(this, EventArgs.Empty);
				}
			}
			catch (Exception ex)
			{
				ShowException(ex, "Gebäude löschen");
			}
		}

		public void LoadData(int? gebäudeId)
		{
			try
			{
				// If the user cancels the save prompt, nothing is loaded and the current building
				// stays.
				if (CanClose())
				{
					Mouse.OverrideCursor = Cursors.Wait;
					LoadData_(gebäudeId, false);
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

		/// <summary>
		/// Wraps SaveData_ in indented logging. When mitLoad is true and the save succeeded, the
		/// building is reloaded by its Id with reload set to true, so the children show the stored
		/// state.
		/// </summary>
		public bool SaveData(bool mitLoad)
		{
			Logger.Log("CtrlGebäude.SaveData()");
			Logger.IndentLevel++;

			bool ok = false;

			if (SaveData_())
			{
				if (mitLoad)
				{
					int? gebäudeId = _model.Gebäude?.Id;
					if (gebäudeId != null)
					{
						LoadData_(gebäudeId, true);
					}
				}

				ok = true;
			}

			Logger.IndentLevel--;
			Logger.Log("CtrlGebäude.SaveData()-finisch");
			Logger.WriteLogs();

			return ok;
		}

		private int GetGebäudeId()
		{
			// Throws when no building is loaded; the print dialog needs a real id.
			if (_model.Gebäude == null) throw new NullReferenceException("_model.Gebäude");
			return _model.Gebäude.Id;
		}

		private bool SaveData_()
		{
			Logger.Log("CtrlGebäude.SaveData_()");
			Logger.IndentLevel++;

			bool ok;
			Database database = Global.Database;

			try
			{
				// A missing database is thrown inside the try, so it is shown to the user and no
				// transaction is opened.
				if (database == null) throw new NullReferenceException("database");

				Mouse.OverrideCursor = Cursors.Wait;

				// Moving focus off the field being edited lets bindings that update on lost focus
				// write their value before validation.
				BtnOk?.Focus();
				if (DataOk())
				{
					if (_model.Gebäude == null) throw new NullReferenceException("_model.Gebäude");
					// Notes are edited in CtrlInfos and must be copied into the model before it is
					// written.
					_model.Gebäude.Notiz = CtrlInfos?.GetBemerkung();

					// The flag is cleared when the heating control no longer reports district
					// heating, so it cannot be stored without it.
					if (_model.Gebäude.FernwärmeAb2023)
					{
						if (!CtrlHeizanlage.IstFernwärme())
						{
							_model.Gebäude.FernwärmeAb2023 = false;
						}
					}

					// The transaction opens only after validation passed; every write from here to
					// Commit succeeds or is rolled back together.
					database.BeginTransaction();

					// Captured before _model.SaveData, so it reflects whether the record was new
					// before the write.
					bool neu = _model.Gebäude.EditState == EditState.New;
					_model.SaveData(database);

					if (_model.Gebäude == null) throw new NullReferenceException("_model.Gebäude");
					if (CtrlUmlagekonto == null) throw new NullReferenceException("CtrlUmlagekonto");
					if (CtrlInfos == null) throw new NullReferenceException("CtrlInfos");
					if (CtrlHeizanlage == null) throw new NullReferenceException("CtrlHeizanlage");
					if (CtrlVermögen == null) throw new NullReferenceException("CtrlVermögen");

					int gebäudeId = _model.Gebäude.Id;

					// A new building's account and info children were loaded without a real id
					// (null becomes 0 in LoadData_), so they receive the stored id before saving.
					if (neu)
					{
						CtrlUmlagekonto.SetGebäudeId(gebäudeId);
						CtrlInfos.SetId(gebäudeId);
					}

					CtrlUmlagekonto.SaveData();
					CtrlInfos.SaveData();
					CtrlHeizanlage.SaveData(gebäudeId);
					CtrlVermögen.SaveData();
					CtrlGebäudeAdressen.SaveData(gebäudeId, true);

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
				// Rolls back only if a transaction is open; a failure before BeginTransaction
				// leaves none.
				if (database != null && database.TransactionIsOpen()) database.Rollback();
				ShowException(ex, "Fehler beim Speichern des Gebäudes");
				ok = false;
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}

			Logger.IndentLevel--;
			Logger.Log("CtrlGebäude.SaveData_()-finisch");

			return ok;
		}

		/// <summary>
		/// Loads the model first, then feeds each child from it. The reload flag goes only to the
		/// account control. A null id reaches the account control as 0; for example, null gives
		/// LoadDataOhnePrüfung(0, reload).
		/// </summary>
		private void LoadData_(int? gebäudeId, bool reload)
		{
			if (_model == null) throw new NullReferenceException("_model");

			_model.LoadData(gebäudeId);
			if (_model.Gebäude == null) throw new NullReferenceException("_model.Gebäude");

			CtrlUmlagekonto?.LoadDataOhnePrüfung(gebäudeId.GetValueOrDefault(), reload);
			CtrlHeizanlage?.Init(_model.Gebäude);
			CtrlInfos?.SetData(InfoTyp.Gebäude, gebäudeId);
			CtrlInfos?.SetBemerkung(_model.Gebäude?.Notiz);

			CtrlDokumenten?.LoadDokuments(InfoTyp.Gebäude, gebäudeId);

			CtrlVermögen?.LoadData(gebäudeId);
			if (_model.Gebäude != null)
			{
				// The asset control is limited to the end of the building's
				// AbrechnungsperiodeNebenkosten.
				CtrlVermögen?.SetBis(_model.Gebäude.AbrechnungsperiodeNebenkosten.Bis);
			}

			CtrlGebäudeAdressen.LoadData(gebäudeId);
		}

		/// <summary>
		/// Returns false when no building is loaded. The || chain stops at the first part that
		/// reports a change.
		/// </summary>
		public bool DataChanged()
		{
			bool changed = false;

			BtnOk?.Focus();
			if (_model == null) throw new NullReferenceException("_model");
			if (_model.Gebäude != null)
			{
				// Copies the notes back first, as SaveData_ does, so the model comparison includes
				// them.
				_model.Gebäude.Notiz = CtrlInfos?.GetBemerkung();

				if (CtrlHeizanlage == null) throw new NullReferenceException("CtrlHeizanlage");
				if (CtrlUmlagekonto == null) throw new NullReferenceException("CtrlUmlagekonto");
				if (CtrlInfos == null) throw new NullReferenceException("CtrlInfos");
				if (CtrlVermögen == null) throw new NullReferenceException("CtrlVermögen");

				// Writes the heating input into its object before the comparison below reads it.
				CtrlHeizanlage.FillObjekt();

				changed = _model.DataChanged()
				          || CtrlUmlagekonto.DataChanged()
				          || CtrlHeizanlage.DataChanged()
				          || CtrlInfos.DataChanged()
				          || CtrlVermögen.DataChanged()
				          || CtrlGebäudeAdressen.DataChanged();

			}

			return changed;
		}

		private bool DataOk()
		{
			if (_model == null) throw new NullReferenceException("_model");
			if (CtrlHeizanlage == null) throw new NullReferenceException("CtrlHeizanlage");
			if (CtrlVermögen == null) throw new NullReferenceException("CtrlVermögen");

			// Short-circuit &&: after the first failed check, the remaining checks do not run.
			bool ok = _model.DataOk()
			          && CtrlHeizanlage.DataOk()
			          && CtrlVermögen.DataOk()
					  && CtrlGebäudeAdressen.DataOk();

			return ok;
		}

		private void AddEvents()
		{
			if (_model == null) throw new NullReferenceException("_model");
			_model.SetHilfeId += SetHilfeId_;
			_model.ExceptionPassiert += Model_ExceptionPassiert;

			_model.AktivGebäudeDeleted += Model_AktivGebäudeDeleted;
			_model.FrageMessage += ModelOnFrageMessage;
			_model.PeriodeChanged += _model_PeriodeChanged;
		}

		/// <summary>
		/// Mirrors AddEvents handler for handler; a handler missing here stays attached to the
		/// model.
		/// </summary>
		private void RemoveEvents()
		{
			if (_model == null) throw new NullReferenceException("_model");
			_model.SetHilfeId -= SetHilfeId_;
			_model.ExceptionPassiert -= Model_ExceptionPassiert;

			_model.AktivGebäudeDeleted -= Model_AktivGebäudeDeleted;
			_model.FrageMessage -= ModelOnFrageMessage;
			_model.PeriodeChanged -= _model_PeriodeChanged;
		}

		private void _model_PeriodeChanged(object sender, EventArgs e)
		{
			// Reloads for the new period only when the model has no unsaved edits; otherwise the
			// user's input is kept and nothing is refreshed. Child changes are not checked.
			if (!_model.DataChanged())
			{
				LoadData_(_model.Gebäude.Id, true);
			}
		}

		private void ModelOnFrageMessage(object sender, [NotNull] FrageEventArgs e)
		{
			MessageBoxResult res = MessageBoxEx.Show
			(
				Window.GetWindow(this),
				e.Message,
				e.Header,
				MessageBoxButton.YesNo,
				MessageBoxImage.Question
			);

			// Answers the model synchronously: the MessageBoxResult, cast to int, is put into the
			// args for the model to read after raising the event.
			e.IntResult = (int)res;
		}

		private void Model_AktivGebäudeDeleted(object sender, EventArgs e)
		{
			MessageBoxEx.Show
			(
				Window.GetWindow(this),
				"Dieses Gebäude wurde gerade gelöscht. Die Gebäudemaske wird geschlossen.",
				"Gebäude wurde gelöscht",
				MessageBoxButton.OK,
				MessageBoxImage.Warning
			);

			// Closes through CloseClick directly, so CanClose is skipped and the user is not asked
			// about changes.
			CloseClick?.Invoke(this, EventArgs.Empty);
		}

		private void Model_ExceptionPassiert(object sender, [NotNull] ExceptionEventArgs e)
		{
			ShowException(e.Exception);
		}

		private void SetHilfeId_(object sender, HilfeIdEventArgs e)
		{
			// Forwards the help id with this control as the sender.
			SetHilfeId?.Invoke(this, e);
		}



		private void CheckBoxHauptkonto_Click(object sender, [NotNull] RoutedEventArgs e)
		{
			int id;
			try
			{
				// OriginalSource is used, so the click may come from a CheckBox inside a
				// container. Nothing happens unless the source is a CheckBox whose Tag holds an
				// int account id.
				CheckBox checkBox = e.OriginalSource as CheckBox;
				if (checkBox != null)
				{
					// sichermachen
					if (checkBox.Tag is int)
					{
						id = (int)checkBox.Tag;
						{
							_model.SetHauptkonto(id);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		private void BtnOk_OnClick(object sender, RoutedEventArgs e)
		{
			// Saves without reloading, because the control is about to close.
			if (SaveData_())
			{
				CloseForderungAusgeben();
			}
		}

		private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				CloseForderungAusgeben();
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		private void CloseForderungAusgeben()
		{
			// The flag is set before the event is raised, so a CanClose call from the host's
			// handler does not prompt.
			_closeForderungAusgegeben = true;
			CloseClick?.Invoke(this, EventArgs.Empty);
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

		private void Move(MoveType moveType)
		{
			try
			{
				// Unsaved changes are handled before switching, and a Cancel answer keeps the
				// current building.
				if (CanClose())
				{
					Mouse.OverrideCursor = Cursors.Wait;

					Gebäude gebäude = _model.GetGebäudeToMove(moveType);
					// A null result leaves the current building loaded.
					if (gebäude != null)
					{
						LoadData_(gebäude.Id, false);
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

		/// <summary>
		/// Returns true at once if a close request was issued or nothing changed. Yes saves without
		/// reloading and returns whether the save succeeded; No discards the changes; Cancel, the
		/// default button, returns false.
		/// </summary>
		public bool CanClose()
		{
			if (!_closeForderungAusgegeben)
			{
				if (DataChanged())
				{
					var erg = MessageBoxEx.Show(Window.GetWindow(this), "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?", "Gebäude", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
					switch (erg)
					{
						case MessageBoxResult.Yes:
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

		private void BtnAddGebäudekonto(object sender, RoutedEventArgs e)
		{
			try
			{
				AddGebäudeKonto(GebäudekontoTyp.Gebäude);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		private void BtnDeleteGebäudekonto(object sender, RoutedEventArgs e)
		{
			try
			{
				RemoveGebäudeKonto(GebäudekontoTyp.Gebäude);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		private void BtnAddRücklagekonto(object sender, RoutedEventArgs e)
		{
			try
			{
				AddGebäudeKonto(GebäudekontoTyp.Rücklage);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		private void BtnDeleteRücklagekonto(object sender, RoutedEventArgs e)
		{
			try
			{
				RemoveGebäudeKonto(GebäudekontoTyp.Rücklage);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}


		private void RemoveGebäudeKonto(GebäudekontoTyp gebäudekontoTyp)
		{
			_model.RemoveGebäudekonto(gebäudekontoTyp);
		}


		private void AddGebäudeKonto(GebäudekontoTyp gebäudekontoTyp)
		{
			// With no building loaded, nothing happens.
			if (_model.Gebäude != null)
			{
				// An Id of 0 marks a building that is not yet stored; accounts can only be
				// attached once it has a real id.
				if (_model.Gebäude.Id == 0)
				{
					MessageBoxEx.Show(Window.GetWindow(this),
						"Speichern Sie erst das Gebäude!",
						"",
						MessageBoxButton.OK,
						MessageBoxImage.Warning);
				}
				else
					DlgGebäudekontenHinzufügen.DialogAnzeigen(
						Window.GetWindow(this),
						_model.Gebäude.Id,
						gebäudekontoTyp);
			}
		}

		private void BtnNeuBankkonto(object sender, RoutedEventArgs e)
		{
			try
			{
				// Creates a new bank account; no building id is passed.
				DlgBankkonto.BankkontoAnlegen(Window.GetWindow(this), null, true);
			}
			catch (Exception ex)
			{
				ShowException(ex, "Fehler bei 'Neu Konto'");
			}
		}

		private void BtnHilfe_OnClick(object sender, RoutedEventArgs e)
		{
			ShowHelp();
		}

		private void ShowHelp()
		{
			Hilfe.Show(this._model.GetHilfeId());
		}

		private void CtrlGebäude_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
		{
			if (e.Key == Key.F1)
			{
				// Marked handled so F1 does not go on to other handlers.
				e.Handled = true;
				ShowHelp();
			}
		}

		/// <summary>
		/// The caption defaults to "Fehler" when no other caption is given.
		/// </summary>
		private void ShowException(Exception ex, string caption = "Fehler")
		{
			MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
		}

		private void BtnAbrechnungsperiode_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Only model changes are checked. The thrown ApplicationException is caught below,
				// so its text reaches the user as a message box.
				if (_model.DataChanged())
				{
					throw new ApplicationException("Daten wurden geändert. Speichern Sie zuerst die Daten!");
				}

				DlgAbrechnungsperioden.ShowMe(Window.GetWindow(this), _model.Gebäude.Id);
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}
	}
}
