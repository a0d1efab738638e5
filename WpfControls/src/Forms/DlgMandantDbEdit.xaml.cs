/*
 * Edits one MandantDb record, a named database entry with a file path, through the nested
 * MyViewModel. MyViewModel writes Bezeichnung and Pfad straight into the record and saves it via a
 * MandantDbManager on Global.ZentralDatabase. DatenbankNeu chooses between two modes: creating a
 * new database file by copying the template Leer.hv from the application folder to Pfad, or
 * registering an existing file. ChooseFile adapts the file dialog to the mode, and DataOk checks
 * for the file in the opposite way for each mode. OK saves and closes; any validation or save
 * error is shown and leaves the window open.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms
{
    public partial class DlgMandantDbEdit : Window
    {
        /// <summary>
        /// Wraps the passed record instead of copying it, so property changes alter the caller's
        /// MandantDb even when the dialog is cancelled.
        /// </summary>
        public class MyViewModel : BaseViewModel
        {
            [NotNull]
            private readonly MandantDb _mandantDb;

            [NotNull]
            private MandantDbManager _manager;
            private bool _datenbankNeu;
            private bool _optionenVisible;

            public MyViewModel([NotNull] MandantDb mandantDb)
            {
                _mandantDb = mandantDb;
                var database = Global.ZentralDatabase;
                _manager = new MandantDbManager(database);

                Init();
            }

            private void Init()
            {
                // OptionenVisible and DatenbankNeu both end up true only for a record whose
                // EditState is New, and false for any other state.
                bool neu = _mandantDb.EditState != EditState.New;
                OptionenVisible = !neu;
                DatenbankNeu = !neu;

                var database = Global.ZentralDatabase;
                _manager = new MandantDbManager(database);
            }

            /// <summary>
            /// DataOk either throws or returns true, so this method returns true only after
            /// validation passed and the record was handed to the manager. Failures reach the
            /// caller as exceptions.
            /// </summary>
            public bool Speichern()
            {
                if (DataOk())
                {
                    if (DatenbankNeu)
                    {
                        if (Pfad == null) throw new NullReferenceException("Pfad");
                        // Copies the template with overwrite disabled, so File.Copy throws if Pfad
                        // already exists; DataOk has already rejected that case.
                        File.Copy(Path.Combine(Global.ApplicationPath, "Leer.hv"), Pfad, false);
                    }

                    // Speicherung einer bestehenden Datenbank kann ohne Änderungen durchgeführt werden!
                    if (_mandantDb.EditState == EditState.Unchanged)
                    {
                        // Marking an unchanged record as modified makes Update still write it when
                        // the user pressed OK without editing.
                        _mandantDb.EditState = EditState.Modified;
                    }

                    _manager.Update(_mandantDb);
                }
                return true;
            }
            /// <summary>
            /// The equality guards in these setters skip the assignment and the notification when
            /// the value is unchanged, so bound controls are not refreshed for nothing.
            /// </summary>
            public string Bezeichnung
            {
                get { return _mandantDb.Bezeichnung; }
                set
                {
                    if (value == _mandantDb.Bezeichnung) return;
                    _mandantDb.Bezeichnung = value;
                    OnPropertyChanged("Bezeichnung");
                }
            }

            public string Pfad
            {
                get { return _mandantDb.Pfad; }
                set
                {
                    if (value == _mandantDb.Pfad) return;
                    _mandantDb.Pfad = value;
                    OnPropertyChanged("Pfad");
                }
            }

            public bool OptionenVisible
            {
                get { return _optionenVisible; }
                set
                {
                    if (value == _optionenVisible) return;
                    _optionenVisible = value;
                    OnPropertyChanged("OptionenVisible");
                }
            }

            public bool DatenbankNeu
            {
                get { return _datenbankNeu; }
                set
                {
                    if (value == _datenbankNeu) return;
                    _datenbankNeu = value;
                    OnPropertyChanged("DatenbankNeu");
                }
            }

            /// <summary>
            /// Checks Bezeichnung, then Pfad, then the file itself. New mode refuses an existing
            /// file so nothing is overwritten, and existing mode refuses a missing file. Example:
            /// DatenbankNeu true and Pfad naming an existing .hvd file gives the 'existiert schon'
            /// message.
            /// </summary>
            private bool DataOk()
            {
                if (string.IsNullOrEmpty(_mandantDb.Bezeichnung))
                {
                    throw new ApplicationException("Bezeichnung darf nicht leer sein!");
                }
                if (string.IsNullOrEmpty(_mandantDb.Pfad))
                {
                    throw new ApplicationException("Pfad darf nicht leer sein!");
                }

                if (DatenbankNeu)
                {
                    if (File.Exists(_mandantDb.Pfad))
                    {
                        throw new ApplicationException("Die Datei '" +
                                                       _mandantDb.Pfad + "' existiert schon!");
                    }
                }
                else
                {
                    if (!File.Exists(_mandantDb.Pfad))
                    {
                        throw new ApplicationException("Die Datei '" +
                                                       _mandantDb.Pfad + "' existiert nicht!");
                    }
                }

                return true;
            }
        }

        public static void ShowMe(Window owner, [NotNull] MandantDb mandantDb)
        {
            var dlg = new DlgMandantDbEdit(mandantDb) { Owner = owner };
            dlg.ShowDialog();
        }

        [NotNull]
        private readonly MyViewModel _model;
        
        public DlgMandantDbEdit([NotNull] MandantDb mandantDb)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                InitializeComponent();
                // The buttons are hidden on SourceInitialized, the point at which WPF has created
                // the native window.
                SourceInitialized += (sender, args) =>
                {
                    this.HideMinimizeAndMaximizeButtons();
                };

                _model = new MyViewModel(mandantDb);

                DataContext = _model;
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Closes only when Speichern returns without throwing. Validation messages from DataOk are
        /// shown here, and the dialog stays open for correction.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.Speichern();
                Close();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ChooseFile(_model.DatenbankNeu);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// In new mode the dialog does not require the file to exist, offers only the .hvd filter
        /// and proposes Bezeichnung as the file name. In existing mode it requires an existing file
        /// and adds an all-files filter. The chosen name goes to Pfad only when the user confirms.
        /// </summary>
        private void ChooseFile(bool neu)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = neu ? "Neue Datenbankdatei erstellen" : "Datenbankdatei auswählen",
                Filter = neu
                ? "Hausverwaltung Daten|*.hvd"
                : "Hausverwaltung Daten|*.hvd|Alle Dateien|*.*",
                CheckFileExists = !neu,
                DefaultExt = "hvd"
            };

            if (neu)
            {
                // A null Bezeichnung is refused here because it would become the proposed file
                // name.
                if (_model.Bezeichnung == null)
                    throw new ApplicationException("Die Datenbank-Bezeichnung darf nicht leer sein!");

                openFileDialog.FileName = _model.Bezeichnung;
                openFileDialog.FilterIndex = 1;
            }

            bool? res = openFileDialog.ShowDialog(this);
            if (res == true)
            {
                _model.Pfad = openFileDialog.FileName;
            }
        }

        #region Helper

        private void ShowException(Exception ex, string header = "Fehler")
        {
            MessageBoxEx.ShowException(this, ex, header);
        }

        #endregion

        private void DlgMandantDbEdit_OnClosing(object sender, CancelEventArgs e)
        {
        }

        #region Hilfe

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.MandantenNeu);
        }

        private void DlgMandantDbEdit_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }

        #endregion
    }
}
