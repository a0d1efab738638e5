/*
 * Collects the options for a DTA export run. GetOptionen shows the dialog modally. It returns the
 * view model's DtaOptionen when Start passes validation, or null when the user cancels or closes
 * the window. The view model seeds the booking and marking flags from what the caller reports as
 * present. It preselects a folder from the configured DTA path, or else the backup path from the
 * system data record. Picking a folder also stores it in the global configuration, so later runs
 * start there.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;
using Lib;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Optionen;
using Lib.ViewModels;
using WpfControls.Helpers;
using WpfElements;
using Cursors = System.Windows.Input.Cursors;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;


namespace WpfControls.Forms
{
   /// <summary>
   /// Interaktionslogik für DlgDtaOptionen.xaml
   /// </summary>
   public partial class DlgDtaOptionen
   {
      [NotNull] private readonly MyViewModel _model;
      /// <summary>
      /// Set only by Start after DataOk succeeds and null otherwise; the caller reads null as a
      /// cancelled run.
      /// </summary>
      private DtaOptionen _optinen;

      public static DtaOptionen GetOptionen(Window owner, bool lastschriftenVorhanden, bool überweisungenVorhanden, bool verbuche)
      {
         var dlgOptions = new DlgDtaOptionen(lastschriftenVorhanden, überweisungenVorhanden, verbuche) {Owner = owner};
         dlgOptions.ShowDialog();
         return dlgOptions._optinen;
      }

      public DlgDtaOptionen(bool lastschriftenVorhanden, bool überweisungenVorhanden, bool verbuche)
      {
         try
         {
            Mouse.OverrideCursor = Cursors.Wait;
            InitializeComponent();
            SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();
            _model = new MyViewModel(lastschriftenVorhanden, überweisungenVorhanden, verbuche);
            DataContext = _model;
         }
         finally
         {
            Mouse.OverrideCursor = null;
         }
      }

      /// <summary>
      /// The browser opens at the preselected path. On OK the folder goes both into the options and
      /// into Global.Konfig.DtaPfad, which GetPreSelectedPath checks first the next time.
      /// </summary>
      private void BtnAblageort_OnClick(object sender, RoutedEventArgs e)
      {
         try
         {
            var dialog = new FolderBrowserDialog
            {
               SelectedPath = _model.GetPreSelectedPath(),
               Description = @"Bitte wählen Sie den Speicherort für die Dateien aus.",
               ShowNewFolderButton = true
            };

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
               _model.Optionen.SelectedPath = dialog.SelectedPath;
               Global.Konfig.DtaPfad = dialog.SelectedPath;
            }
         }
         catch (System.Exception ex)
         {
            ShowException(ex);
         }
      }

      private void BtnStart_OnClick(object sender, RoutedEventArgs e)
      {
         try
         {
            // DataOk either returns true or throws an ApplicationException with a user-facing
            // message. The catch below shows that message and keeps the dialog open.
            if (_model.DataOk())
            {
               _optinen = _model.Optionen;
               Close();
            }
         }
         catch (System.Exception ex)
         {
            ShowException(ex);
         }
      }

      private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
      {
         // Cleared so that Cancel always yields null for the caller.
         _optinen = null;
         Close();
      }

      private void ShowHelp()
      {
         Hilfe.Show(HilfeId.DtaOptionen);
      }

      private void DlgDtaOptionen_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
      {
         if (e.Key == Key.F1)
         {
            e.Handled = true;
            ShowHelp();
         }
      }

      private void ShowException(System.Exception ex, string header = "Fehler")
      {
         MessageBoxEx.ShowException(this, ex, header);
      }

      public class MyViewModel : BaseViewModel
      {
         /// <summary>
         /// Booking is turned on only for a kind that is present, and marking as finished follows
         /// booking. Example: lastschriftenVorhanden true, überweisungenVorhanden false and
         /// verbuche true set VerbucheLastschriften and MarkiereLastschriftenAsFinished to true and
         /// leave both Überweisungen flags false.
         /// </summary>
         public MyViewModel(bool lastschriftenVorhanden, bool überweisungenVorhanden, bool verbuche)
         {
            Optionen = new DtaOptionen();
            LastschriftenEnabled = lastschriftenVorhanden;
            ÜberweisungenEnabled = überweisungenVorhanden;
            Optionen.VerbucheLastschriften = lastschriftenVorhanden && verbuche;
            Optionen.VerbucheUeberweisungen = überweisungenVorhanden && verbuche;
            Optionen.MarkiereLastschriftenAsFinished = Optionen.VerbucheLastschriften;
            Optionen.MarkiereUeberweisungenAsFinished = Optionen.VerbucheUeberweisungen;
            Optionen.SelectedPath = GetPreSelectedPath();
         }

         [NotNull]
         public DtaOptionen Optionen { get; }

         /// <summary>
         /// Checks that a path is set and that the directory exists at the moment of the check; a
         /// folder removed afterwards is not detected here.
         /// </summary>
         public bool DataOk()
         {
            if (string.IsNullOrEmpty(Optionen.SelectedPath))
            {
               throw new ApplicationException("Bitte wählen Sie den Speicherort für die Dateien aus.");
            }
            if (!Directory.Exists(Optionen.SelectedPath))
            {
               throw new ApplicationException("Speicherort '" + Optionen.SelectedPath + "' existiert nicht!");
            }
            return true;
         }

         private bool _lastschriftenEnabled;

         public bool LastschriftenEnabled
         {
            get => _lastschriftenEnabled;
            set
            {
               if (value == _lastschriftenEnabled) return;
               _lastschriftenEnabled = value;
               OnPropertyChanged();
            }
         }

         private bool _überweisungenEnabled;

         public bool ÜberweisungenEnabled
         {
            get => _überweisungenEnabled;
            set
            {
               if (value == _überweisungenEnabled) return;
               _überweisungenEnabled = value;
               OnPropertyChanged();
            }
         }

         /// <summary>
         /// Prefers the configured DTA folder and falls back to the backup path; for example, an
         /// empty DtaPfad returns the backup path. The system data record is read from the database
         /// on every call, even when the configured path wins.
         /// </summary>
         public string GetPreSelectedPath()
         {
            var path1 = Global.Konfig.DtaPfad;
            var path2 = new SystemdataManager(Global.Database).SelectById(null).BackupPath;
            return string.IsNullOrEmpty(path1) ? path2 : path1;
         }
      }
   }
}
