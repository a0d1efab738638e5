// ReSharper disable CommentTypo

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using WpfControls.Elements;
using WpfElements;

// ReSharper disable CompareOfFloatsByEqualityOperator

namespace WpfControls.Forms
{
	public partial class DlgEtagen
	{
		/// <summary>
		/// Created once in the constructor and set as DataContext, so the grids and the handlers
		/// below work on the same in-memory lists until Speichern writes them.
		/// </summary>
		[NotNull]
		private readonly MyViewModel _model;

		/// <summary>
		/// ShowDialog is modal, so the caller resumes only after the dialog has closed.
		/// </summary>
		public static void ShowMe(Window owner)
		{
			DlgEtagen dlg = new DlgEtagen { Owner = owner };
			dlg.ShowDialog();
		}

		public DlgEtagen()
		{
			try
			{
				// The wait cursor covers InitializeComponent and the view model constructor, which
				// loads both lists from the database. The finally block resets the cursor even if
				// loading throws.
				Mouse.OverrideCursor = Cursors.Wait;
				InitializeComponent();

				// Erst nach der InitializeComponent() wird der Handle erstellt
				SourceInitialized += (_, _) => this.HideMinimizeAndMaximizeButtons();

				_model = new MyViewModel();
				// The view model raises FrageMessage to ask yes/no/cancel questions, and the
				// handler answers through e.IntResult. It is attached right after construction so
				// that the delete methods can ask their questions.
				_model.FrageMessage += Model_FrageMessage;

				DataContext = _model;
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		private void Model_FrageMessage(object? sender, [NotNull] FrageEventArgs e)
		{
			MessageBoxResult resultat = MessageBoxEx.Show(this, e.Message, e.Header, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
			// The chosen MessageBoxResult is written back as an int into the event args, where the
			// view model reads it once the event returns.
			e.IntResult = (int)resultat;
		}

		private void BtnOk_OnClick(object sender, RoutedEventArgs e)
		{
			// The dialog closes only after a successful save. On failure it stays open and the
			// edits remain.
			if (DatenSpeichern())
				Close();
		}

		private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Returns true when Speichern finishes without an exception, which includes the case where
		/// nothing had changed. Any validation or database exception is shown to the user and
		/// yields false.
		/// </summary>
		private bool DatenSpeichern()
		{
			bool result = false;
			try
			{
				_model.Speichern();
				result = true;
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}

			return result;
		}

		/// <summary>
		/// Asks about saving only if the view model reports changes. Answering No lets the window
		/// close without saving, and a failed save cancels the close. An exception in DataChanged
		/// is shown and also keeps the window open.
		/// </summary>
		private void DlgEtagen_OnClosing(object? sender, [NotNull] CancelEventArgs e)
		{
			try
			{
				if (_model.DataChanged())
				{
					string message = "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?";
					if (MessageBoxEx.Show(this, message, "Daten speichern", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
					{
						e.Cancel = !DatenSpeichern();
					}
				}
			}
			catch (Exception ex)
			{
				ShowException(ex);
				e.Cancel = true;
			}
		}

		private void AddObjekttyp(object sender, RoutedEventArgs e)
		{
			try
			{
				Objekttyp objekttyp = _model.AddObjekttyp();
				// The new row is already selected in the view model; this call puts the grid
				// straight into edit mode on it.
				GridObjekttypen.SetEditMode(objekttyp);
			}
			catch (Exception ex)
			{
				ShowException(ex, "Objekttyp hinzufügen");
			}
		}

		private void AddEtage(object sender, RoutedEventArgs e)
		{
			try
			{
				Etage etage = _model.AddEtage();
				GridEtagen.SetEditMode(etage);
			}
			catch (Exception ex)
			{
				ShowException(ex, "Etage hinzufügen");
			}
		}

		private void RemoveObjekttyp(object sender, RoutedEventArgs e)
		{
			try
			{
				// Wurde in der Grid eine Zeile ausgewählt?
				if (_model.Objekttyp == null)
				{
					// If the view model has no selection, the grid's active row is used instead.
					// If both are empty, DeleteObjekttyp throws its "please select" message, which
					// is shown under this header.
					if (GridObjekttypen.ActiveDataItem != null)
					{
						// -> Die ausgewählte Zeile der ViewModel-Property zuordnen
						if (GridObjekttypen.ActiveDataItem is Objekttyp objekttyp)
							_model.Objekttyp = objekttyp;
					}
				}

				_model.DeleteObjekttyp();
			}
			catch (Exception ex)
			{
				ShowException(ex, "Objekttyp löschen");
			}
		}

		private void RemoveEtage(object sender, RoutedEventArgs e)
		{
			try
			{
				// Wurde in der Grid eine Zeile ausgewählt?
				if (_model.Etage == null)
				{
					// Same fallback as for Objekttypen: the grid's active row fills in for a
					// missing view model selection before DeleteEtage runs.
					if (GridEtagen.ActiveDataItem != null)
					{
						// -> Die ausgewählte Zeile der ViewModel-Property zuordnen
						if (GridEtagen.ActiveDataItem is Etage etage)
							_model.Etage = etage;
					}
				}

				_model.DeleteEtage();
			}
			catch (Exception ex)
			{
				ShowException(ex, "Etage löschen");
			}
		}

		private void ShowException(Exception ex, string header = "Fehler")
		{
			MessageBoxEx.ShowException(this, ex, header);
		}

		private void ShowHelp()
		{
			Hilfe.Show(HilfeId.Etagen);
		}

		private void Dlg_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
		{
			// Wenn <F1> gedrückt wurde
			if (e.Key == Key.F1)
			{
				// The key is marked handled so that F1 is not processed further after the help
				// page opens.
				e.Handled = true;
				ShowHelp();
			}
		}

		/// <summary>
		/// Keeps the Etagen and Objekttypen lists being edited and records pending deletions.
		/// Changes are found from each item's EditState plus the two removed lists, and Speichern
		/// writes all of them in one transaction.
		/// </summary>
		public class MyViewModel : BaseViewModel
		{
			[NotNull]
			private readonly Database _database;

			/// <summary>
			/// Holds already-stored items the user deleted, marked Deleted. Once removed from the
			/// bound collection, they would otherwise drop out of the change list. Both lists are
			/// cleared after the updates succeed.
			/// </summary>
			[NotNull]
			private readonly List<Objekttyp> _removedObjekttypen;

			[NotNull]
			private readonly List<Etage> _removedEtagen;

			private Etage? _etage;

			private Objekttyp? _objekttyp;

			[NotNull]
			private ObservableCollection<Etage> _etagen;

			[NotNull]
			private ObservableCollection<Objekttyp> _objekttypen;

			public MyViewModel()
			{
				_database = Global.Database ?? throw new NullReferenceException("Global.Database");
				_removedEtagen = new List<Etage>();
				_removedObjekttypen = new List<Objekttyp>();
				// Both lists are loaded sorted once here; FillGrids reloads them after a save.
				_etagen = new ObservableCollection<Etage>(new EtagenManager(_database).SelectSortiert());
				_objekttypen = new ObservableCollection<Objekttyp>(new ObjekttypManager(_database).SelectSortiert());
			}

			[NotNull]
			public ObservableCollection<Objekttyp> Objekttypen
			{
				get => _objekttypen;
				// Replacing the whole collection raises PropertyChanged, which is how the grids
				// pick up the lists reloaded by FillGrids.
				set
				{
					if (Equals(value, _objekttypen)) return;
					_objekttypen = value;
					OnPropertyChanged();
				}
			}

			[NotNull]
			public ObservableCollection<Etage> Etagen
			{
				get => _etagen;
				set
				{
					if (Equals(value, _etagen)) return;
					_etagen = value;
					OnPropertyChanged();
				}
			}

			public Objekttyp? Objekttyp
			{
				get => _objekttyp;
				set
				{
					if (Equals(value, _objekttyp)) return;
					_objekttyp = value;
					OnPropertyChanged();
				}
			}

			public Etage? Etage
			{
				get => _etage;
				set
				{
					if (Equals(value, _etage)) return;
					_etage = value;
					OnPropertyChanged();
				}
			}

			public Objekttyp AddObjekttyp()
			{
				Objekttyp objekttyp = new Objekttyp();
				Objekttypen.Add(objekttyp);
				// The new item is selected so that a delete that follows targets it. It reaches
				// the database only through Speichern.
				Objekttyp = objekttyp;
				return objekttyp;
			}

			public Etage AddEtage()
			{
				Etage etage = new Etage();
				Etagen.Add(etage);
				Etage = etage;
				return etage;
			}

			public void DeleteObjekttyp()
			{
				// Wurde in der Grid eine Zeile ausgewählt?
				if (Objekttyp == null)
				{
					throw new ApplicationException("Bitte wählen Sie zuerst einen Datensatz aus!");
				}

				Objekttyp objekttyp = Objekttyp;
				if (IstLöschbar(objekttyp))
				{
					string frage = $"Soll der Objekttyp '{objekttyp.Bezeichnung}' wirklich gelöscht werden?";
					if (AntwortIstPositiv(frage, "Objekttyp löschen"))
					{
						// An item in state New has no database row, so it is only taken out of the
						// collection. Any other item is marked Deleted and kept in
						// _removedObjekttypen so that Update receives it.
						if (!(objekttyp.EditState == EditState.New))
						{
							objekttyp.EditState = EditState.Deleted;
							_removedObjekttypen.Add(Objekttyp);
						}
						Objekttypen.Remove(Objekttyp);
					}
				}
			}

			public void DeleteEtage()
			{
				// Wurde in der Grid eine Zeile ausgewählt?
				if (Etage == null)
				{
					throw new ApplicationException("Bitte wählen Sie zuerst einen Datensatz aus!");
				}

				Etage etage = Etage;
				if (IstLöschbar(Etage))
				{
					string frage = $"Soll die Etage '{etage.Bezeichnung}' wirklich gelöscht werden?";
					if (AntwortIstPositiv(frage, "Etage löschen"))
					{
						// Same rule as for Objekttypen: New items simply vanish, while stored ones
						// are marked Deleted and queued in _removedEtagen.
						if (!(etage.EditState == EditState.New))
						{
							etage.EditState = EditState.Deleted;
							_removedEtagen.Add(etage);
						}
						Etagen.Remove(Etage);
					}
				}
			}

			/// <summary>
			/// True if either change list is non-empty. For example, one renamed Etage and no other
			/// edits gives counts 0 and 1, so the result is true.
			/// </summary>
			public bool DataChanged()
			{
				var changeListObjekttypen = GetChangeListObjekttypen();
				var changeListEtagen = GetChangeListEtagen();
				return changeListObjekttypen.Count > 0 || changeListEtagen.Count > 0;
			}

			/// <summary>
			/// Does nothing when there are no changes. Both lists are validated before the
			/// transaction; the validators throw instead of returning false. Etagen are written
			/// before Objekttypen. Any exception rolls back and is rethrown, so DatenSpeichern can
			/// show it.
			/// </summary>
			public void Speichern()
			{
				if (DataChanged())
				{
					// The change lists are captured before validation. Validation still checks the
					// whole current lists, not only the changed items.
					List<Etage> changeListEtagen = GetChangeListEtagen();
					List<Objekttyp> changeListObjekttypen = GetChangeListObjekttypen();
					if (EtagenOk() && ObjekttypenOk())
					{
						try
						{
							_database.BeginTransaction();

							if (changeListEtagen.Count > 0)
							{
								// ReSharper disable once ObjectCreationAsStatement
								new EtagenManager(_database).Update(changeListEtagen);
							}

							if (changeListObjekttypen.Count > 0)
							{
								// ReSharper disable once ObjectCreationAsStatement
								new ObjekttypManager(_database).Update(changeListObjekttypen);
							}

							_removedEtagen.Clear();
							_removedObjekttypen.Clear();

							_database.Commit();

							// Reloading after the commit replaces the in-memory items with the
							// stored state.
							FillGrids();
						}
						catch
						{
							_database.Rollback();
							throw;
						}
					}
				}
			}

			/// <summary>
			/// Assigning through the setters raises PropertyChanged so the grids rebind. The
			/// selection properties are left unchanged.
			/// </summary>
			private void FillGrids()
			{
				Etagen = new ObservableCollection<Etage>(new EtagenManager(_database).SelectSortiert());
				Objekttypen = new ObservableCollection<Objekttyp>(new ObjekttypManager(_database).SelectSortiert());
			}

			private bool EtagenOk()
			{
				if (Etagen == null) throw new NullReferenceException(nameof(Etagen));
				List<Etage> etagen = Etagen.ToList();
				// Null entries are skipped by this blank-name check.
				if (etagen.Exists(x => x != null && string.IsNullOrWhiteSpace(x.Bezeichnung)))
				{
					throw new ApplicationException("Etagen dürfen keine leere Bezeichnungen haben!");
				}

				// Duplicates are found by comparing the number of distinct names with the item
				// count. For example, "EG", "OG", "EG" gives 2 distinct names for 3 items, so the
				// check throws. The default string comparison is case-sensitive, so "eg" and "EG"
				// pass. Deleted items are no longer in the list and are not checked.
				IEnumerable<string?> bezeichnungen = etagen.Select(x => x?.Bezeichnung).Distinct();
				if (bezeichnungen.Count() < etagen.Count)
				{
					throw new ApplicationException("Alle Etagen-Bezeichnungen müssen sich unterscheiden!");
				}

				return true;
			}

			private bool ObjekttypenOk()
			{
				if (Objekttypen == null) throw new NullReferenceException(nameof(Objekttypen));
				List<Objekttyp> objekttypen = Objekttypen.ToList();
				// Unlike EtagenOk, a null entry here counts as a blank name and triggers the
				// error.
				if (objekttypen.Exists(x => string.IsNullOrWhiteSpace(x?.Bezeichnung)))
				{
					throw new ApplicationException("Objekttypen dürfen keine leere Bezeichnungen haben!");
				}

				IEnumerable<string?> bezeichnungen = objekttypen.Select(x => x?.Bezeichnung).Distinct();
				if (bezeichnungen.Count() < objekttypen.Count)
				{
					throw new ApplicationException("Alle Objekttyp-Bezeichnungen müssen sich unterscheiden!");
				}

				return true;
			}

			/// <summary>
			/// Either throws or returns true. New items skip the database count because they have
			/// no Id row yet. The message uses "Objekt" when the count is 1 and "Objekten"
			/// otherwise, e.g. 3 gives "3 Objekten".
			/// </summary>
			private bool IstLöschbar([NotNull] Objekttyp objekttyp)
			{
				if (!(objekttyp.EditState == EditState.New))
				{
					WohnungenManager manager = new WohnungenManager(_database);
					int count = manager.GetCountByTyp(objekttyp.Id);
					if (count > 0)
					{
						string objekt = count == 1 ? "Objekt" : "Objekten";
						string message = $"Objekttyp kann nicht gelöscht werden, da er bereits {count} {objekt} zugeordnet wurde. " +
										 "Bitte wählen Sie in den entsprechenden Objekten einen anderen Objekttyp aus und probieren Sie es dann erneut!";

						throw new ApplicationException(message);
					}
				}

				return true;
			}

			private bool IstLöschbar([NotNull] Etage etage)
			{
				// Only stored Etagen are checked against Wohnungen. Unlike the Objekttyp message,
				// this one does not include the count.
				if (!(etage.EditState == EditState.New))
				{
					WohnungenManager manager = new WohnungenManager(_database);
					int count = manager.GetCountByEtage(etage.Id);
					if (count > 0)
					{
						string message = "Etage kann nicht gelöscht werden, da sie bereits mindestens einer Wohnung zugeordnet wurde. " +
										 "Bitte wählen Sie in den entsprechenden Wohnungen eine andere Etage aus und probieren Sie es dann erneut!";

						throw new ApplicationException(message);
					}
				}

				return true;
			}

			[NotNull]
			private List<Objekttyp> GetChangeListObjekttypen()
			{
				if (Objekttypen == null) throw new NullReferenceException(nameof(Objekttypen));
				if (_removedObjekttypen == null) throw new NullReferenceException(nameof(_removedObjekttypen));
				// Every non-null item whose EditState is not Unchanged, followed by the pending
				// deletions. The result is a new list, so the caller may change it freely.
				List<Objekttyp> changeList = Objekttypen.ToList().FindAll(x => x != null && x.EditState != EditState.Unchanged);
				changeList.AddRange(_removedObjekttypen);
				return changeList;
			}

			[NotNull]
			private List<Etage> GetChangeListEtagen()
			{
				if (Etagen == null) throw new NullReferenceException(nameof(Etagen));
				if (_removedEtagen == null) throw new NullReferenceException(nameof(_removedEtagen));
				List<Etage> changeList = Etagen.ToList().FindAll(x => x != null && x.EditState != EditState.Unchanged);
				changeList.AddRange(_removedEtagen);
				return changeList;
			}
		}

	}
}
