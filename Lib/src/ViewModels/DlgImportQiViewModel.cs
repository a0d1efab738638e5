/*
 * Runs a three-step wizard that imports a database and document folders from an earlier
 * installation into the current application directory. SelectedIndex holds the step, and every
 * change of it goes through IndexChanged, which resets the back/next flags, the step image and the
 * button caption. Weiter checks the current step with DataOk, moves on from steps 0 and 1, and on
 * step 2 calls ÜbernahmeStarten. That method raises ÜbernahmeGestartet, closes all databases,
 * checks and copies the source database over the target one, copies the document folders, and
 * finally raises ÜbernahmeBeendet. Invalid input is reported by throwing ApplicationException with
 * a message for the user.
 */
using System;
using System.IO;
using Lib.Annotations;
using Lib.Config;
using Lib.DB;
using Lib.Helpers;
using Lib.Manager;

namespace Lib.ViewModels
{
    public class DlgImportQiViewModel:BaseViewModel
    {
        private bool _weiterEnabled;
        private bool _zurückEnabled;
        /// <summary>
        /// Folders that CopyDocuments takes from the source into the target directory. Reporting
        /// copies only .doc files; the other three copy every file.
        /// </summary>
        [NotNull] private static readonly CopyInfo[] _FoldersToCopy=new[]
        {
             new CopyInfo {FolderName = "Vorlagen", Pattern = "*.*"}
            ,new CopyInfo {FolderName = "Word", Pattern = "*.*"}
            ,new CopyInfo {FolderName = "Archiv", Pattern = "*.*"}
            ,new CopyInfo {FolderName = "Reporting", Pattern = "*.doc"}
            };

        /// <summary>
        /// FolderName is relative to both SelectedPath and TargetPath. Pattern is the file mask
        /// given to Directory.GetFiles and FileHelper.CopyDirectory.
        /// </summary>
        private struct CopyInfo
        {
            public string FolderName { get; set; }
            public string Pattern { get; set; }
        }

        string _programmname;
         int _selectedIndex;
        string _imageSource;
        string _selectedPath;

        /// <summary>
        /// The source path is preselected from the registry and may be null. IndexChanged is called
        /// directly because SelectedIndex starts at 0, and its setter never runs for an unchanged
        /// value, so step 0's flags, image and caption would otherwise stay unset.
        /// </summary>
        public DlgImportQiViewModel()
        {
            Programmname = Global.AppSettings.AppName;
            TargetPath = Global.ApplicationPath;
            _selectedPath = RegistryReader.GetVorjahresQiInstallPath();
            IndexChanged();
        }    

        private string _buttonText;
        public string ButtonText
        {
            get => _buttonText;
            set {
                if(value==_buttonText) return;
                _buttonText = value;
                OnPropertyChanged(nameof(ButtonText));
            }
        } 
        public string Programmname
        {
             get => _programmname;
            set {
                if(value==_programmname) return;
                _programmname = value;
                OnPropertyChanged(nameof(Programmname));
            }
        }
        
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set {
                if(value==_selectedIndex) return;
                _selectedIndex = value;
                OnPropertyChanged(nameof(SelectedIndex));
                // Step is computed from SelectedIndex and has no setter of its own, so it is
                // announced here.
                OnPropertyChanged(nameof(Step));
                IndexChanged();
            }
        }

        public string SelectedPath {
            get { return _selectedPath; }
            set {
                if(value==_selectedPath) return;
                _selectedPath = value;
                OnPropertyChanged(nameof(SelectedPath));
             }
        }
        public string TargetPath { get; set; }

        /// <summary>
        /// One-based step for display, for example index 2 shows step 3.
        /// </summary>
        public int Step => SelectedIndex + 1;

        public string ImageSource
        {
             get => _imageSource;
            set {
                if(value==_imageSource) return;
                _imageSource = value;
                OnPropertyChanged(nameof(ImageSource));
            }
        }

        public bool ZurückEnabled {
             get => _zurückEnabled;
            set {
                if(value==_zurückEnabled) return;
                _zurückEnabled = value;
                OnPropertyChanged(nameof(ZurückEnabled));
            }
        }

        public bool WeiterEnabled {
             get => _weiterEnabled;
            set {
                if(value==_weiterEnabled) return;
                _weiterEnabled = value;
                OnPropertyChanged(nameof(WeiterEnabled));
            }
        }

        public void Zurück()
        {
            // Stops at step 0. The setter then refreshes ZurückEnabled and the other step state.
            if (SelectedIndex > 0) SelectedIndex--;
        }
        public void Weiter()
        {
            // DataOk throws instead of returning false, so a failed check reaches the caller as an
            // exception.
            if (!DataOk()) return;
            // Indexes 0 and 1 advance. Index 2 is the last step and starts the transfer instead.
            if(SelectedIndex < 2)
            {
                SelectedIndex++;                
            }
            else
            {
                ÜbernahmeStarten();
            }
        }

        public event EventHandler<EventArgs> ÜbernahmeGestartet;
        public event EventHandler<EventArgs> ÜbernahmeBeendet;

        private void ÜbernahmeStarten()
        {
            ÜbernahmeGestartet?.Invoke(this, EventArgs.Empty);
            // All connections are closed here, before the current database file is overwritten in
            // CopyDatabase.
            DatabaseFactory.DisposeAll();
            if(SelectedPath==null) throw new NullReferenceException(nameof(SelectedPath));
            string source = Path.Combine(SelectedPath,"QIHausverwaltung.hvd");
            if(!File.Exists(source)) throw new ApplicationException($"Die Quelldatenbank '{source}' konnte nicht gefunden werden.");
                // The source database is first copied to a uniquely named temp file, so the checks
                // in CopyDatabase open the copy and not the file in the source directory.
                string dest = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                File.Copy(source, dest);//Zwischen-kopie
                CopyDatabase(dest);    
                // Runs only if CopyDatabase did not throw. Any exception above also skips
                // ÜbernahmeBeendet.
                CopyDocuments();
                ÜbernahmeBeendet?.Invoke(this, EventArgs.Empty);
        }

        private void CopyDatabase([NotNull] string pathToDatabase)
        {
            bool keepOpen = true;                        
            var qiDb=DatabaseFactory.GetOldQiDatabase(pathToDatabase, keepOpen);
            // A null result means the file could not be opened as a database.
            if(qiDb==null) throw new ApplicationException($"Kann die Datei '{pathToDatabase}' nicht öffnen!");
            var sdm= new SystemdataManager(qiDb);
            if (!sdm.IstQuickimmoDatabase()) throw new ApplicationException("Die gewählte Datenbank wurde nicht mit QuickImmobilie erstellt und kann nicht importiert werden.\nWählen Sie eine gültige Datenbank oder wenden Sie sich an die Hotline: 0800 - 123 45 6789");                
            // The record read here supplies ProgrammVersion for the version check below.
            var sysdata = sdm.SelectById(null);
            // The handle and all factory databases are released before File.Copy, so the temp file
            // is no longer held open while it is copied.
            qiDb.Dispose();
            DatabaseFactory.DisposeAll();
            // A missing version string throws. A database whose version matches the current one is
            // rejected, so only databases from earlier versions reach the copy.
            if(!DatabaseIsFromPriviousVersion(sysdata.ProgrammVersion??throw new NullReferenceException(nameof(sysdata.ProgrammVersion)))) throw new ApplicationException("Die ausgewählte Datenbank stammt aus der aktuellen Version der QuickImmobilie.\nEs können nur Datenbanken von vorherigen Versionen importiert werden.");
            string dest = Path.Combine(Global.ApplicationPath,DatabaseFactory.DbPath);
            // overwrite is true, so the existing database at ApplicationPath plus DbPath is
            // replaced.
            File.Copy(pathToDatabase, dest, true);
        } 
        
        private void CopyDocuments()
        {
            if(_FoldersToCopy==null) throw new NullReferenceException(nameof(_FoldersToCopy));
            foreach (var folder in _FoldersToCopy)
            {
                string source = Path.Combine(SelectedPath??"", folder.FolderName??"");
                // Source folders that do not exist are skipped without an error.
                if(!Directory.Exists(source)) continue;
                // A folder with no matching file is skipped, so this loop creates no empty target
                // folder.
                if(Directory.GetFiles(source,folder.Pattern??throw new NullReferenceException(nameof(folder.Pattern))).Length>0)
                {
                    string dest = Path.Combine(TargetPath??throw new NullReferenceException(nameof(TargetPath)),
                        folder.FolderName??throw new NullReferenceException(nameof(folder.FolderName)));
                    FileHelper.CopyDirectory(source, dest, folder.Pattern);
                }
            }
        }

        private bool DatabaseIsFromPriviousVersion([NotNull] string progVersion)
        {
            // This is a substring test. Any version text that contains "Version " followed by the
            // current VersionNumber counts as current, and everything else counts as an earlier
            // version.
            return !progVersion.Contains("Version " + Settings.VersionNumber);
        }

        private void IndexChanged()
        {
            ZurückEnabled = SelectedIndex > 0;
            // Next stays enabled on every step; validation happens only when Weiter is called.
            WeiterEnabled = true;
            string imageSource=GetImageSource();
            ImageSource = $@"..\Images\{imageSource}";
            // Steps 0 and 1 show the next caption, and step 2 shows the start caption.
            ButtonText = SelectedIndex < 2 ? "Weiter >" : "Datenübernahme starten!";
        }

        private string GetImageSource()
        {
            // Index 2, or any index outside 0 and 1, falls to the final image.
            switch (SelectedIndex)
            {
                case 0:
                    return "AssistentQiWillkommen.bmp";
                case 1:
                    return "AssistentQiDatenverzeichnis.bmp";
                default:
                    return "AssistentQiFertig.bmp";
            }
        }

        private bool DataOk()
        {
            // Only step 1, where the source directory is chosen, is checked; every other step
            // passes.
            if (SelectedIndex == 1)
            {
                if (string.IsNullOrEmpty(SelectedPath)) throw new ApplicationException("Bitte wählen Sie ein gültiges Datenverzeichnis für den Import aus, um den Vorgang fortzusetzen.");
                if (!Directory.Exists(SelectedPath)) throw new ApplicationException($"Verzeichnis '{SelectedPath}' existiert nicht!");
                // The paths are compared as strings, so only identical spellings count as the same
                // directory.
                if (SelectedPath == TargetPath) throw new ApplicationException("Quell- und Zielpfad sind identisch. Wählen Sie ein gültiges Verzeichnis.");
                // Directory.GetFiles with a mask searches only the top directory, so the database
                // file must lie directly in SelectedPath.
                if (Directory.GetFiles(SelectedPath,"QIHausverwaltung.hvd").Length == 0) throw new ApplicationException("Dieses Verzeichnis kann nicht als Importverzeichnis gewählt werden.\nEs befindet sich keine Datenbank einer vorherigen QuickImmobilie-Version in diesem Verzeichnis.");
            }

            return true;
        }
    }
}
