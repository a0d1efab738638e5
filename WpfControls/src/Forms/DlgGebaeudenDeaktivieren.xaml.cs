/*
 * Loads all Gebäude records, sorted, into a bound collection that the grid edits in place. OK
 * writes every item whose EditState is not Unchanged in a single transaction and then closes the
 * dialog. If saving throws, the error is shown and the dialog stays open with the edits kept.
 * Cancel closes without writing, and F1 opens the help page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms
{
    public partial class DlgGebäudenDeaktivieren
    {
	    [NotNull]
		private readonly MyViewModel _model;

	    public static void ShowMe(Window owner)
	    {
		    DlgGebäudenDeaktivieren dlg = new DlgGebäudenDeaktivieren { Owner = owner };
		    dlg.ShowDialog();
	    }

        public DlgGebäudenDeaktivieren()
        {
	        try
	        {
		        Mouse.OverrideCursor = Cursors.Wait;
		        InitializeComponent();

		        // Erst nach der InitializeComponent() wird der Handle erstellt
		        SourceInitialized += (_, _) => this.HideMinimizeAndMaximizeButtons();

		        _model = new MyViewModel();
                DataContext = _model;
			}
			finally
			{
		        Mouse.OverrideCursor = null;
			}
		}

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
	        try
	        {
		        // The wait cursor covers the save, and finally restores it on error. Close is
		        // reached only if SaveData did not throw.
		        Mouse.OverrideCursor = Cursors.Wait;
		        _model.SaveData();
		        Close();
	        }
	        catch (Exception ex)
	        {
		        ShowException(ex);
	        }
	        finally
	        {
		        Mouse.OverrideCursor = null;
	        }
		}

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
	        Close();
		}

        private void ShowException(Exception ex, string header = "Fehler")
        {
	        MessageBoxEx.ShowException(this, ex, header);
        }

        private void ShowHelp()
        {
	        Hilfe.Show(HilfeId.GebäudeAusblenden);
        }

        private void DlgGebäudenDeaktivieren_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
	        // Wenn <F1> gedrückt wurde
	        if (e.Key == Key.F1)
	        {
		        e.Handled = true;
		        ShowHelp();
	        }
        }

        public class MyViewModel : BaseViewModel
	    {
		    [NotNull]
		    private readonly Database _database;

		    [NotNull]
		    private ObservableCollection<Gebäude> _gebäuden;

		    private bool _inaktiveGebäudenAusblenden;

		    public MyViewModel()
		    {
			    _database = Lib.Global.Database ?? throw new NullReferenceException("Global.Database");

				var temp = new GebäudenManager(_database).SelectSortiert();
				_gebäuden = new ObservableCollection<Gebäude>(temp);
			}

		    public void SaveData()
		    {
				// Nothing is written when every item is Unchanged. Only items still in the
				// collection are considered.
				var changeList = Gebäuden.ToList().FindAll(x => x != null && x.EditState != EditState.Unchanged);

				// -> Die geänderten Objekte in die DB schreiben, da die XamDataGrid intern die UpdateXXX-Methoden aufrufen wird.
				if (changeList.Count > 0)
				{
					try
					{
						_database.BeginTransaction();

						// ReSharper disable once ObjectCreationAsStatement
						new GebäudenManager(_database).Update(changeList);

						// The global Gebäude id is reset only after Update has returned without an
						// exception.
						Lib.Global.GebäudeId = null;

						_database.Commit();
					}
					catch
					{
						// The rethrow lets BtnOk_Click show the error while the dialog stays open.
						_database.Rollback();
						throw;
					}
				}
			}

		    #region Properties

		    [NotNull]
		    public ObservableCollection<Gebäude> Gebäuden
		    {
			    get => _gebäuden;
			    set
			    {
				    if (Equals(value, _gebäuden)) return;
				    _gebäuden = value;
					OnPropertyChanged();
			    }
		    }

		    public bool InaktiveGebäudenAusblenden
		    {
				get => _inaktiveGebäudenAusblenden;
			    set
			    {
				    if (value == _inaktiveGebäudenAusblenden) return;
				    _inaktiveGebäudenAusblenden = value;
					OnPropertyChanged();
			    }
		    }

			#endregion

		}
    }
}
