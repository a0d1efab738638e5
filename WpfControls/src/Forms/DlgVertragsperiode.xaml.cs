/*
 * Dialog for moving the start date of a tenant (Mieter) or owner (Eigentümer) contract, optionally
 * together with the other-kind contract that starts on the same day. The nested view model wraps
 * each affected contract in a Vertrag row holding proposed new dates: the edited contract, its
 * predecessor and, if chosen, the partner contract and its predecessor. Changing Von or the
 * partner option rebuilds these rows from the lists passed to ShowMe. On OK, Speichern validates
 * the new date, copies the originals with the proposed dates and writes them in one database
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms
{
	public partial class DlgVertragsperiode
	{
		[NotNull]
		private readonly MyViewModel _model;

		public static void ShowMe(Window? owner, [NotNull] IVertrag vertrag, [NotNull] List<Mieter?> mieters, [NotNull] List<Eigentümer?> eigentümers)
		{
			DlgVertragsperiode dlg = new(vertrag, mieters, eigentümers)
			{
				Owner = owner,
			};
			dlg.ShowDialog();
		}

		public DlgVertragsperiode([NotNull] IVertrag vertrag, [NotNull] List<Mieter?> mieters, [NotNull] List<Eigentümer?> eigentümers)
		{
			InitializeComponent();
			SourceInitialized += (_, _) => this.HideMinimizeAndMaximizeButtons();
			_model = new MyViewModel(vertrag, mieters, eigentümers);
			DataContext = _model;
		}

		private void BtnOk_OnClick(object? sender, RoutedEventArgs? e)
		{
			try
			{
				// When Speichern throws, either a validation message or a database error, Close is
				// skipped, so the dialog stays open with the user's input.
				_model.Speichern();
				Close();
			}
			catch (Exception ex)
			{
				ShowException(ex, "Fehler");
			}
		}

		private void BtnClose_OnClick(object? sender, RoutedEventArgs? e)
		{
			Close();
		}

		private void ShowException(Exception ex, string header = "Fehler")
		{
			MessageBoxEx.ShowException(this, ex, header);
		}

		private void ShowHelp()
		{
			Hilfe.Show(HilfeId.VertragsperiodeÄndern);
		}

		private void DlgVertragsperiode_OnKeyDown(object? sender, [NotNull] KeyEventArgs e)
		{
			if (e.Key == Key.F1)
			{
				e.Handled = true;
				ShowHelp();
			}
		}

		/// <summary>
		/// Enthält neue Ein-/Auszugstermine für Vertrag und Mitvertrag (Eigentümer bei Mieter und umgekehrt), dessen Ein-/Auszug verschoben wird
		/// </summary>
		public class MyViewModel : BaseViewModel
		{
			/// <summary>
			/// Taken from Global.Database in the constructor, which throws if it is null, so
			/// Speichern can rely on it.
			/// </summary>
			[NotNull]
			private readonly Database _database;
			[NotNull]
			private readonly List<Mieter?> _mieters;
			[NotNull]
			private readonly List<Eigentümer?> _eigentümers;
			[NotNull]
			private readonly IVertrag _vertrag;

			/// <summary>
			/// Proposed new start date. It starts as the contract's current start, and each change
			/// rebuilds the rows because their new dates derive from it.
			/// </summary>
			private DateTime _von;
			private bool _mitvertragÄndern;
			[NotNull]
			private List<Vertrag> _verträge;
			private bool _mitvertragVisible;

			/// <summary>
			/// The setters of Von, MitvertragVisible and MitvertragÄndern rebuild the row list
			/// whenever their value changes. Von is set while MitvertragÄndern is still false, so
			/// partner rows appear only once MitvertragÄndern is assigned. The final GetVerträge
			/// call builds the list from the finished state.
			/// </summary>
			public MyViewModel([NotNull] IVertrag vertrag, [NotNull] List<Mieter?> mieters, [NotNull] List<Eigentümer?> eigentümers)
			{
				_database = Global.Database ?? throw new NullReferenceException("Global.Database");
				_mieters = mieters;
				_eigentümers = eigentümers;
				_vertrag = vertrag;
				string art = vertrag.IstMieter ? "Mieter" : "Eigentümer";
				Bezeichnung = "Anpassung Vertragsbeginn vom " + art + " " + vertrag.BezeichnungOhneDatum;
				Von = _vertrag.Von;
				// The partner option is shown and pre-ticked only when such a partner contract
				// exists.
				MitvertragVisible = IstMitvertragVorhanden();
				MitvertragÄndern = MitvertragVisible;
				_verträge = GetVerträge();
			}

			/// <summary>
			/// A partner contract is one of the other kind whose start equals the edited contract's
			/// original start; null entries are skipped.
			/// </summary>
			private bool IstMitvertragVorhanden()
			{
				if (_vertrag.IstMieter)
				{
					return _eigentümers.Exists(x => x != null && x.Von == _vertrag.Von);
				}

				return _mieters.Exists(x => x != null && x.Von == _vertrag.Von);
			}

			public string Bezeichnung { get; }

			[NotNull]
			public List<Vertrag> Verträge
			{
				get => _verträge;
				set
				{
					if (Equals(value, _verträge))
					{
						return;
					}

					_verträge = value;
					OnPropertyChanged();
				}
			}

			public DateTime Von
			{
				get => _von;
				set
				{
					if (value.Equals(_von))
					{
						return;
					}

					_von = value;
					OnPropertyChanged();
					// Rows derive their new start and the predecessor's new end from Von, so they
					// must be rebuilt on every change.
					FillVerträge();
				}
			}

			public bool MitvertragVisible
			{
				get => _mitvertragVisible;
				set
				{
					if (value == _mitvertragVisible)
					{
						return;
					}

					_mitvertragVisible = value;
					OnPropertyChanged();
					FillVerträge();
				}
			}

			public string MitvertragText => "Auch " + (_vertrag.IstMieter ? "Eigentümer" : "Mieter") + "vertrag anpassen";

			public bool MitvertragÄndern
			{
				get => _mitvertragÄndern;
				set
				{
					if (value == _mitvertragÄndern)
					{
						return;
					}

					_mitvertragÄndern = value;
					OnPropertyChanged();
					FillVerträge();
				}
			}

			/// <summary>
			/// Does nothing when the start date is unchanged. Otherwise DataOk throws on
			/// conflicting dates, and each row's original is written with its proposed dates;
			/// nothing is written if no rows exist.
			/// </summary>
			public void Speichern()
			{
				bool vonGeändert = Von != _vertrag.Von;
				if (vonGeändert)
				{
					if (DataOk())
					{
						List<Eigentümer> geänderterEigentümers = GetGeänderteEigentümer();
						List<Mieter> geänderteMieters = GetGeänderteMieters();

						if (geänderterEigentümers.Count > 0 || geänderteMieters.Count > 0)
						{
							// Owner and tenant updates share one transaction, so a failure in
							// either rolls both back and the exception is rethrown to the dialog.
							try
							{
								_database.BeginTransaction();

								if (geänderterEigentümers.Count > 0)
								{
									EigentümerManager eigentümerManager = new(_database);
									eigentümerManager.Update(geänderterEigentümers);
								}

								if (geänderteMieters.Count > 0)
								{
									MieterManager mieterManager = new(_database);
									mieterManager.Update(geänderteMieters);
								}

								_database.Commit();
							}
							catch
							{
								_database.Rollback();
								throw;
							}
						}
					}
				}
			}

			[NotNull]
			private List<Mieter> GetGeänderteMieters()
			{
				List<Mieter> ret = new();
				if (Verträge == null)
				{
					throw new NullReferenceException(nameof(Verträge));
				}

				foreach (Vertrag vertrag in Verträge)
				{
					// Rows are split by the runtime type of the wrapped original, so this collects
					// all tenant rows whatever their role, predecessors included.
					if (vertrag.Original is Mieter original)
					{
						// The proposed dates go onto the ShallowCopy result, not onto the original
						// object held by the row.
						Mieter x = original.ShallowCopy();
						x.Von = vertrag.VonNeu;
						x.Bis = vertrag.BisNeu;
						ret.Add(x);
					}
				}

				return ret;
			}

			[NotNull]
			private List<Eigentümer> GetGeänderteEigentümer()
			{
				List<Eigentümer> ret = new();
				if (Verträge == null)
				{
					throw new NullReferenceException(nameof(Verträge));
				}

				foreach (Vertrag vertrag in Verträge)
				{
					if (vertrag.Original is Eigentümer original)
					{
						Eigentümer? x = original.ShallowCopy();
						x.Von = vertrag.VonNeu;
						x.Bis = vertrag.BisNeu;
						ret.Add(x);
					}
				}

				return ret;
			}

			/// <summary>
			/// Reports conflicts by throwing an ApplicationException with a user-facing message, so
			/// whenever it returns, the value is true.
			/// </summary>
			private bool DataOk()
			{
				// A later start must not pass the current end of the edited contract or its
				// partner. For example, a contract ending 31 March cannot be moved to start 1
				// April.
				if (Von > _vertrag.Von)
				{
					Vertrag? mieter = Verträge.Find(x => x != null && x.Rolle == Vertragrolle.Mieter);
					if (mieter != null && Von > mieter.Bis)
					{
						throw new ApplicationException("Bei Mieter '" + mieter.Bezeichnung + "' liegt der neue Vertragsbeginn hinter dem Vertragsende. Bitte korrigieren Sie Ihre Eingaben.");
					}

					Vertrag? eigentümer = Verträge.Find(x => x != null && x.Rolle == Vertragrolle.Eigentümer);
					if (eigentümer != null && Von > eigentümer.Bis)
					{
						throw new ApplicationException("Bei Eigentümer '" + eigentümer.Bezeichnung + "' liegt der neue Vertragsbeginn hinter dem Vertragsende. Bitte korrigieren Sie Ihre Eingaben.");
					}
				}
				else if (Von < _vertrag.Von)
				{
					Vertrag? vormieter = Verträge.Find(x => x != null && x.Rolle == Vertragrolle.Vormieter);
					// A predecessor now ends the day before the new start, so that end must not
					// fall before its own start. With a predecessor starting 10 March, a new start
					// of 10 March would end it on 9 March and is rejected; 11 March ends it on 10
					// March and passes.
					if (vormieter != null && Von < vormieter.Von.AddDays(1))
					{
						throw new ApplicationException("Bei Vormieter '" + vormieter.Bezeichnung + "' liegt das neue Vertragsende vor dem Vertragsbeginn. Bitte korrigieren Sie Ihre Eingaben.");
					}

					Vertrag? voreigentümer = Verträge.Find(x => x != null && x.Rolle == Vertragrolle.Voreigentümer);
					if (voreigentümer != null && Von < voreigentümer.Von.AddDays(1))
					{
						throw new ApplicationException("Bei Vor-Eigentümer '" + voreigentümer.Bezeichnung + "' liegt das neue Vertragsende vor dem Vertragsbeginn. Bitte korrigieren Sie Ihre Eingaben.");
					}
				}

				return true;
			}

			private void FillVerträge()
			{
				Verträge = GetVerträge();
			}

			[NotNull]
			private List<Vertrag> GetVerträge()
			{
				return _vertrag.IstMieter ? GetVerträgeVomMieter() : GetVerträgeVomEigentümer();
			}

			[NotNull]
			private List<Vertrag> GetVerträgeVomMieter()
			{
				List<Vertrag> ret = new();

				// Mieter
				if (_mieters.Find(x => x != null && x.Id == _vertrag.Id) is { } mieter)
				{
					ret.Add(new Vertrag(mieter, Vertragrolle.Mieter, Von, mieter.Bis));
				}

				// Vormieter
				if (_mieters.FindAll(x => x != null && x.Bis < _vertrag.Von).OrderByDescending(x => x.Bis).ToList().FirstOrDefault() is { } vormieter)
				{
					// The predecessor is the same-kind contract with the latest end before the
					// edited contract's original start. It keeps its start and ends the day before
					// the new start, so a new start of 15 January gives it an end of 14 January.
					ret.Add(new Vertrag(vormieter, Vertragrolle.Vormieter, vormieter.Von, Von.AddDays(-1)));
				}

				// Partner rows: the other-kind contract with the same original start, moved to the
				// new start, and that kind's latest contract ending before the original start,
				// closed the day before.
				if (MitvertragÄndern)
				{
					// Eigentümer
					if (_eigentümers.Find(x => x != null && x.Von == _vertrag.Von) is { } eigentümer)
					{
						ret.Add(new Vertrag(eigentümer, Vertragrolle.Eigentümer, Von, eigentümer.Bis));
					}

					// Vor-Eigentümer
					if (_eigentümers.FindAll(x => x != null && x.Bis < _vertrag.Von).OrderByDescending(x => x.Bis).ToList().FirstOrDefault() is { } voreigentümer)
					{
						ret.Add(new Vertrag(voreigentümer, Vertragrolle.Voreigentümer, voreigentümer.Von, Von.AddDays(-1)));
					}
				}

				return ret;
			}

			[NotNull]
			private List<Vertrag> GetVerträgeVomEigentümer()
			{
				// Mirror of GetVerträgeVomMieter with the kinds swapped: owner rows always, tenant
				// rows only when MitvertragÄndern is set.
				List<Vertrag> ret = new();

				// Eigentümer
				if (_eigentümers.Find(x => x != null && x.Id == _vertrag.Id) is { } eigentümer)
				{
					ret.Add(new Vertrag(eigentümer, Vertragrolle.Eigentümer, Von, eigentümer.Bis));
				}

				// Vor-Eigentümer
				if (_eigentümers.FindAll(x => x != null && x.Bis < _vertrag.Von).OrderByDescending(x => x.Bis).ToList().FirstOrDefault() is { } voreigentümer)
				{
					ret.Add(new Vertrag(voreigentümer, Vertragrolle.Voreigentümer, voreigentümer.Von, Von.AddDays(-1)));
				}

				if (MitvertragÄndern)
				{
					// Mieter
					if (_mieters.Find(x => x != null && x.Von == _vertrag.Von) is { } mieter)
					{
						ret.Add(new Vertrag(mieter, Vertragrolle.Mieter, Von, mieter.Bis));
					}

					// Vormieter
					if (_mieters.FindAll(x => x != null && x.Bis < _vertrag.Von).OrderByDescending(x => x.Bis).ToList().FirstOrDefault() is { } vormieter)
					{
						ret.Add(new Vertrag(vormieter, Vertragrolle.Vormieter, vormieter.Von, Von.AddDays(-1)));
					}
				}

				return ret;
			}
		}

		/// <summary>
		/// One row of the dialog's table: the wrapped original contract, its role in this change,
		/// and the proposed dates that Speichern writes back. Von and Bis read the original's
		/// current dates for comparison.
		/// </summary>
		public class Vertrag : BaseViewModel
		{
			[NotNull]
			private readonly IVertrag _vertrag;

			private DateTime _vonNeu;
			private DateTime _bisNeu;

			public Vertrag([NotNull] IVertrag vertrag, Vertragrolle rolle, DateTime vonNeu, DateTime bisNeu)
			{
				Rolle = rolle;
				_vertrag = vertrag;
				VonNeu = vonNeu;
				BisNeu = bisNeu;
			}

			public IVertrag Original => _vertrag;

			public Vertragrolle Rolle { get; }

			public string RolleString => EnumHelper.GetDescription(Rolle);

			public string Bezeichnung => _vertrag.Adresse?.Bezeichnung;

			public DateTime Von => _vertrag.Von;

			public DateTime Bis => _vertrag.Bis;

			/// <summary>
			/// Shows "&lt;offen&gt;" when the end equals 31 December 3000, otherwise the short date
			/// in the current culture's format.
			/// </summary>
			public string BisString => Bis == new DateTime(3000, 12, 31) ? "<offen>" : Bis.ToShortDateString();

			/// <summary>
			/// Light green marks a proposed date that differs from the current one; unchanged dates
			/// stay white.
			/// </summary>
			public System.Windows.Media.Brush ColorBis => Bis == BisNeu
				? System.Windows.Media.Brushes.White
				: System.Windows.Media.Brushes.LightGreen;

			public System.Windows.Media.Brush ColorVon => Von == VonNeu
				? System.Windows.Media.Brushes.White
				: System.Windows.Media.Brushes.LightGreen;

			public DateTime VonNeu
			{
				get => _vonNeu;
				set
				{
					if (value.Equals(_vonNeu))
					{
						return;
					}

					_vonNeu = value;
					OnPropertyChanged();
				}
			}

			public DateTime BisNeu
			{
				get => _bisNeu;
				set
				{
					if (value.Equals(_bisNeu))
					{
						return;
					}

					_bisNeu = value;
					OnPropertyChanged();
				}
			}

			public string BisNeuString => BisNeu == new DateTime(3000, 12, 31) ? "<offen>" : BisNeu.ToShortDateString();
		}

		[SuppressMessage("ReSharper", "InconsistentNaming")]
		public enum Vertragrolle
		{
			/// <summary>
			/// Only Voreigentümer carries a Description attribute, which RolleString passes through
			/// EnumHelper.GetDescription.
			/// </summary>
			Mieter,

			Eigentümer,

			Vormieter,

			// ReSharper disable once StringLiteralTypo
			[Description("Vor-Eigentümer")]
			Voreigentümer
		}
	}
}
