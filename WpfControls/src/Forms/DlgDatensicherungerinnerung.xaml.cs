/*
 * Shows a modal backup reminder and reports whether the user chose to back up. The static Sichern
 * opens the dialog over an owner window and returns the flag that the Yes and No buttons set. The
 * nested view model loads the system data record and exposes the app start count and a "don't show
 * again" checkbox. It writes that choice back to the database when the window closes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using WpfControls.Helpers;
using Lib.Annotations;
using WpfElements;
using Cursors = System.Windows.Input.Cursors;

namespace WpfControls.Forms
{
   /// <summary>
   /// Interaktionslogik für DlgDatensicherungerinnerung.xaml
   /// </summary>
   public partial class DlgDatensicherungerinnerung
   {
      /// <summary>
      /// Created once in the constructor and disposed in the Closing handler, which is where the
      /// reminder setting gets saved.
      /// </summary>
      [NotNull]
      private readonly MyViewModel _model;
      /// <summary>
      /// Stays false unless the Yes button sets it, so closing the window any other way counts as
      /// not backing up.
      /// </summary>
      private bool _sichern;

      public static bool Sichern(Window owner)
      {
         var dlgOptions = new DlgDatensicherungerinnerung { Owner = owner };
         dlgOptions.ShowDialog();
         return dlgOptions._sichern;
      }

      /// <summary>
      /// The wait cursor is cleared in finally, so it is reset even if InitializeComponent or the
      /// view model's database read throws.
      /// </summary>
      public DlgDatensicherungerinnerung()
      {
         try
         {
            Mouse.OverrideCursor = Cursors.Wait;
            InitializeComponent();
            SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();
            _model = new MyViewModel();
            DataContext = _model;
         }
         finally
         {
            Mouse.OverrideCursor = null;
         }
      }

      private void BtnJa_Click(object sender, RoutedEventArgs e)
      {
         _sichern = true;
         Close();
      }

      private void BtnNein_Click(object sender, RoutedEventArgs e)
      {
         _sichern = false;
         Close();
      }

      /// <summary>
      /// Dispose runs on every close, whichever button was used, so the checkbox is saved either
      /// way. If saving throws, the error is shown and the close is cancelled, which leaves the
      /// dialog open.
      /// </summary>
      private void DlgDatensicherungerinnerung_OnClosing(object sender, [NotNull] CancelEventArgs e)
      {
         try
         {
            _model.Dispose();
         }
         catch (System.Exception ex)
         {
            ShowException(ex);
            e.Cancel = true;
         }
      }

      private void ShowException(System.Exception ex, string header = "Fehler")
      {
         MessageBoxEx.ShowException(this, ex, header);
      }

      private void ShowHelp()
      {
         Hilfe.Show(HilfeId.BackupCreate);
      }

      private void DlgDatensicherungerinnerung_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
      {
         if (e.Key == Key.F1)
         {
            e.Handled = true;
            ShowHelp();
         }
      }

      public class MyViewModel : INotifyPropertyChanged
      {
         private bool _hinweisNichtAnzeigen;
         [NotNull]
         private readonly Systemdata _systemdata;
         private readonly Database _database;

         public MyViewModel()
         {
            _database = Global.Database;
            // Loads the system data record by a null id; everything this dialog reads and writes
            // goes through this one instance.
            _systemdata = new SystemdataManager(_database).SelectById(null);
            HinweisNichtAnzeigen = false;
            // Converted to text once for display (a count of 42 becomes "42") and not refreshed
            // while the dialog is open.
            Anzahl = _systemdata.AppStartCount.ToString();
         }

         /// <summary>
         /// This is not IDisposable; the dialog's Closing handler calls it directly. The stored
         /// flag is the inverse of the checkbox, so ticking it stores false. The record is written
         /// only when its EditState shows a change, and it is then marked Unchanged.
         /// </summary>
         public void Dispose()
         {
            _systemdata.BackupErinnerungAnzeigen = !HinweisNichtAnzeigen;
            if (_systemdata.EditState != EditState.Unchanged)
            {
               new SystemdataManager(_database).Update(_systemdata);
               _systemdata.EditState = EditState.Unchanged;
            }
         }

         public bool HinweisNichtAnzeigen
         {
            get => _hinweisNichtAnzeigen;
            set
            {
               if (value == _hinweisNichtAnzeigen) return;
               _hinweisNichtAnzeigen = value;
               OnPropertyChanged();
            }
         }

         private string _anzahl;

         public string Anzahl
         {
            get => _anzahl;
            set
            {
               if (value == _anzahl) return;
               _anzahl = value;
               OnPropertyChanged();
            }
         }

         public event PropertyChangedEventHandler PropertyChanged;

         [NotifyPropertyChangedInvocator]
         protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
         {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
         }

      }
   }
}
