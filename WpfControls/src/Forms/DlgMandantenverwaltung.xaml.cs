/*
 * Shows a modal list of the client databases (MandantDb records) held in the central database and
 * lets the user create, edit and delete them. The nested view model loads and sorts the records
 * through a MandantDbManager. It keeps its ObservableCollection current by listening to the static
 * Inserted, Updated and Deleted events of BaseManager<MandantDb>, so Edit and Delete never touch
 * the list directly. Those static subscriptions exist from the view model's construction until the
 * window's Closed event calls Dispose.
 */
using System;
using System.IO;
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
using WpfControls.Helpers;
using WpfElements;

namespace WpfControls.Forms
{
    public partial class DlgMandantenverwaltung
    {
        /// <summary>
        /// Created in the constructor and disposed when the window closes; handlers and buttons
        /// reach the selection and the record actions through it.
        /// </summary>
        private readonly MyViewModel _model;

        /// <summary>
        /// Blocks until the dialog is closed; the owner keeps the dialog above the calling window.
        /// </summary>
        public static void ShowMe(Window owner)
        {
            var dlg = new DlgMandantenverwaltung { Owner = owner};
            dlg.ShowDialog();
        }

        public DlgMandantenverwaltung()
        {
            try
            {
                // The wait cursor covers loading the records; the finally block resets it even if
                // InitializeComponent or the database query throws.
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                // Hooked to SourceInitialized because that is when the window's native handle
                // exists, which the helper needs to change the title-bar buttons.
                SourceInitialized += (sender, args) => { this.HideMinimizeAndMaximizeButtons(); };
                _model = new MyViewModel();
                // Unsubscribing here matters because the manager events are static: without it, a
                // closed dialog's view model would stay referenced and keep reacting to every
                // record change.
                Closed += (sender, args) => _model.Dispose();
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void DataGrid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Edit();
        }

        private void BtnNeu_Click(object sender, RoutedEventArgs e)
        {
            Edit(true);
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            Edit();
        }

        /// <summary>
        /// The question depends on whether the file at Pfad exists. If it does not (File.Exists is
        /// also false for a null path), a Yes/No box decides only about the record. If it does, Yes
        /// deletes record and file, No deletes only the record, and Cancel aborts.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var mandant = _model.Mandant ?? throw new ApplicationException($"Es ist kein Datensatz ausgewählt!");
                var db = mandant;
                var delete = false;
                var deleteDb = false;
                if (!File.Exists(db.Pfad))
                {
                    var txt = $"Möchten Sie den Mandanten '{db.Bezeichnung}' wirklich löschen?";
                    delete = MessageBoxEx.Show(this, txt, "Mandanten löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
                }
                else
                {
                    var txt = $"Sie möchten den Mandanten '{db.Bezeichnung}' löschen.{Environment.NewLine}" +
                              $"Soll die Datenbank zu diesem Mandanten ebenfalls gelöscht werden?";
                    var res = MessageBoxEx.Show(this, txt, "Datensatz löschen", MessageBoxButton.YesNoCancel);
                    if (res == MessageBoxResult.Cancel) return;
                    delete = true;
                    deleteDb = res == MessageBoxResult.Yes;
                }

                if (delete)
                {
                    // The name is read before Delete so the confirmation shows the name the record
                    // had when it was chosen.
                    var bez = db.Bezeichnung;
                    _model.Delete(deleteDb);
                    MessageBoxEx.Show(this, $"Der Mandant '{bez}' wurde gelöscht.");
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }

        }
        
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// With neu a fresh MandantDb is handed to the edit dialog, otherwise the selected one; no
        /// selection raises an error shown in a message box. New or changed records reach the list
        /// only through the manager events.
        /// </summary>
        private void Edit(bool neu = false)
        {
            try
            {
                var mandant = neu ? new MandantDb() : _model.Mandant;
                if (mandant == null) throw new ApplicationException($"Es ist kein Datensatz ausgewählt!");
                DlgMandantDbEdit.ShowMe(this, mandant);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }
        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.MandantenAuswahl);
        }
        private void DlgMandantenverwaltung_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.F1) return;
            e.Handled = true;
            ShowHelp();
        }

        /// <summary>
        /// Owns the record list and the current selection for the dialog, and mirrors database
        /// changes into the list via the static manager events.
        /// </summary>
        public class MyViewModel : BaseViewModel
        {
            private readonly MandantDbManager _manager;
            private System.Collections.ObjectModel.ObservableCollection<MandantDb> _mandante;
            private MandantDb _mandant;

            public MyViewModel()
            {
                // All records come from the central database, not from a client database.
                var db = Global.ZentralDatabase;
                AddEvents();
                _manager = new MandantDbManager(db);
                Refresh();
            }

            private void AddEvents()
            {
                BaseManager<MandantDb>.Updated += MandantDbManager_Updated;
                BaseManager<MandantDb>.Inserted += MandantDbManager_Inserted;
                BaseManager<MandantDb>.Deleted += MandantDbManager_Deleted;
            }

            /// <summary>
            /// The sender is the changed record. Matching by Id finds the list entry even when the
            /// sender is a different instance; records not in the list are ignored.
            /// </summary>
            private void MandantDbManager_Deleted(object sender, EventArgs e)
            {
                var mandant = sender as MandantDb;
                var me = mandant == null ? null : Mandante.FirstOrDefault(x => x.Id == mandant.Id);
                if (me == null) return;
                Mandante.Remove(me);
            }

            /// <summary>
            /// Adds only MandantDb senders whose Id is not yet listed, so a repeated insert
            /// notification cannot create duplicates.
            /// </summary>
            private void MandantDbManager_Inserted(object sender, EventArgs e)
            {
                var mandant = sender as MandantDb;
                var me = mandant == null ? null : Mandante.FirstOrDefault(x => x.Id == mandant.Id);
                if (mandant == null || me != null) return;
                Mandante.Add(mandant);
            }

            /// <summary>
            /// Replaces the entry with the same Id in place, so its position in the list is kept.
            /// An Id not in the list is not added.
            /// </summary>
            private void MandantDbManager_Updated(object sender, EventArgs e)
            {
                var mandant = sender as MandantDb;
                var me = mandant == null ? null : Mandante.FirstOrDefault(x => x.Id == mandant.Id);
                var nr = me == null ? -1 : Mandante.IndexOf(me);
                if (nr >= 0) Mandante[nr] = mandant;
            }

            private void RemoveEvents()
            {
                BaseManager<MandantDb>.Updated -= MandantDbManager_Updated;
                BaseManager<MandantDb>.Inserted -= MandantDbManager_Inserted;
                BaseManager<MandantDb>.Deleted -= MandantDbManager_Deleted;
            }

            public void Dispose()
            {
                RemoveEvents();
            }

            /// <summary>
            /// List.Sort uses MandantDb's default comparison, and the sorted copy becomes a new
            /// collection whose setter notifies the view. Later inserts are appended unsorted.
            /// </summary>
            public void Refresh()
            {
                var list = _manager.Select();
                list.Sort();
                Mandante = new System.Collections.ObjectModel.ObservableCollection<MandantDb>(list);
            }

            /// <summary>
            /// With auchDb, a null Pfad throws before anything is changed. File.Delete does not
            /// throw for a missing file, and the file is removed before the record update, so a
            /// failing UpdateTrans leaves the file already gone.
            /// </summary>
            public void Delete(bool auchDb)
            {
                if (Mandant == null) throw new NullReferenceException("Mandant");
                if (auchDb)
                {
                    if(Mandant.Pfad == null) throw new NullReferenceException("Pfad");
                    File.Delete(Mandant.Pfad);
                }
                // The record is not removed here; it is marked Deleted and written through
                // UpdateTrans.
                Mandant.EditState = EditState.Deleted;
                _manager.UpdateTrans(Mandant);
            }

            public System.Collections.ObjectModel.ObservableCollection<MandantDb> Mandante
            {
                get => _mandante;
                set
                {
                    // Equals on the collection compares references, so only assigning a different
                    // collection notifies.
                    if (Equals(value, _mandante)) return;
                    _mandante = value;
                    OnPropertyChanged();
                }
            }

            public MandantDb Mandant
            {
                get => _mandant;
                set
                {
                    // Besides the selection itself, ButtonEnabled is re-announced because it is
                    // derived from this value.
                    if (Equals(value, _mandant)) return;
                    _mandant = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(ButtonEnabled));
                }
            }

            public bool ButtonEnabled => Mandant != null;
        }
    }
}
