/*
 * Shows a modal dialog that prints addresses. The user picks the "Kontaktliste" or "Kontaktkartei"
 * report, a layout file for it, and whether to print only the address passed in. The nested view
 * model loads the report by name whenever IstAdressliste changes and preselects the layout stored
 * on that report. On OK the dialog writes the chosen layout back to the report, then passes the
 * report and an optional address id to ReportHelper.ProcessAdressen. Any exception appears in a
 * message box and leaves the dialog open.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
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
   /// <summary>
   /// Interaction logic for DlgPrintAdressen.xaml
   /// </summary>
   public partial class DlgPrintAdressen
   {
      #region Private Variables

      [NotNull]
      private readonly MyViewModel _model;


      #endregion

      #region public static Variables

      /// <summary>
      /// Blocks until the dialog closes, so the caller continues only after printing or cancelling.
      /// </summary>
      public static void ShowMe(Window owner, int adresseId)
      {

         DlgPrintAdressen dlg = new DlgPrintAdressen(adresseId)
         {
            Owner = owner
         };
         dlg.ShowDialog();
      }

      #endregion

      #region public Functions

      public DlgPrintAdressen(int adresseId)
      {
         // The wait cursor covers both XAML loading and the database queries the view model runs
         // in its constructor. The finally block restores the normal cursor even when loading
         // throws.
         Mouse.OverrideCursor = Cursors.Wait;
         InitializeComponent();
         try
         {
            _model = new MyViewModel(adresseId);
            DataContext = _model;
         }
         finally
         {
            Mouse.OverrideCursor = null;
         }

      }

      #endregion Ereignisse

      #region private Functions

      private void BtnOk_OnClick(object sender, RoutedEventArgs e)
      {
         try
         {
            Mouse.OverrideCursor = Cursors.Wait;
            // Must run before printing so that the report ReportHelper receives already carries
            // the layout picked in the dialog.
            _model.SetReportFile();
            // With NurAktiveAdresse set and AdresseId 42, the value 42 is passed; otherwise
            // ProcessAdressen gets null.
            int? id = _model.NurAktiveAdresse ? (int?)_model.AdresseId : null;
            if (_model.Report == null)
               throw new System.NullReferenceException("Report");
            ReportHelper.ProcessAdressen(this, _model.Report, false, id);
            // Reached only when printing returned without throwing. On an exception the catch
            // below shows it under the header "Drucken" and the dialog stays open.
            Close();
         }
         catch (System.Exception ex)
         {
            ShowException(ex, "Drucken");
         }
         finally
         {
            Mouse.OverrideCursor = null;
         }
      }

      private void BtnClose_OnClick(object sender, RoutedEventArgs e)
      {
         Close();
      }


      private void ShowException(System.Exception ex, string header = "Fehler")
      {
         MessageBoxEx.ShowException(this, ex, header);
      }

      private void ShowHelp()
      {
         Hilfe.Show(HilfeId.AdressenDrucken);
      }

      private void DlgPrintAdressen_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
      {
         // F1 is marked handled before the address-printing help topic opens.
         if (e.Key == Key.F1)
         {
            e.Handled = true;
            ShowHelp();
         }
      }



      #endregion

      #region private Classes

      /// <summary>
      /// Every setter raises a change notification only when the value actually differs.
      /// </summary>
      public class MyViewModel : BaseViewModel
      {

         #region private Variables

         private readonly Database _database;
         private System.Collections.ObjectModel.ObservableCollection<ReportFile> _reportFiles;
         private bool _istAdressliste;
         private bool _nurAktiveAdresse;

         private ReportFile _reportFile;

         #endregion

         #region public Functions

         public MyViewModel(int adresseId)
         {
            _database = Lib.Global.Database;
            AdresseId = adresseId;
            // The backing field starts as false, so this assignment runs the setter. That loads
            // Report, ReportFiles and ReportFile before the dialog binds to them.
            IstAdressliste = true;
         }

         /// <summary>
         /// Does nothing while Report or ReportFile is null. The new layout id is saved to the
         /// database only when the report's EditState is not New; otherwise it stays in memory.
         /// </summary>
         public void SetReportFile()
         {
            if (Report != null && ReportFile != null)
            {
               Report.ReportfileId = ReportFile.Id;
               if (Report.EditState != EditState.New)
               {
                  ReportManager manager = new ReportManager(_database);
                  manager.Update(Report);
               }
            }
         }


         #endregion

         #region Properties

         public Lib.Model.Report Report { get; private set; }

         public int AdresseId { get; }


         public bool NurAktiveAdresse
         {
            get => _nurAktiveAdresse;
            set
            {
               if (value == _nurAktiveAdresse)
                  return;
               _nurAktiveAdresse = value;
               OnPropertyChanged("NurAktiveAdresse");
            }
         }

         public bool IstAdressliste
         {
            get => _istAdressliste;
            set
            {
               if (value == _istAdressliste)
                  return;
               _istAdressliste = value;
               OnPropertyChanged(nameof(IstAdressliste));
               // Every change reloads the report together with its layout files.
               SetReport();

            }
         }

         public System.Collections.ObjectModel.ObservableCollection<ReportFile> ReportFiles
         {
            get => _reportFiles;
            set
            {
               if (Equals(value, _reportFiles))
                  return;
               _reportFiles = value;
               OnPropertyChanged(nameof(ReportFiles));
            }
         }

         public ReportFile ReportFile
         {
            get => _reportFile;
            set
            {
               if (Equals(value, _reportFile))
                  return;
               _reportFile = value;
               OnPropertyChanged(nameof(ReportFile));
            }
         }

         #endregion

         #region private Functions

         private void SetReport()
         {
            // true selects "Kontaktliste", false selects "Kontaktkartei".
            string reportName = IstAdressliste ? "Kontaktliste" : "Kontaktkartei";

            Report = new ReportManager(_database).SelectByName(reportName, true);

            var reportFiles = new ReportfileManager(_database).SelectByReport(Report.Id);
            ReportFiles =
               new System.Collections.ObjectModel.ObservableCollection<ReportFile>(reportFiles);
            // Preselects the layout whose Id equals the report's stored ReportfileId. If none
            // matches, ReportFile becomes null, and SetReportFile then leaves the report
            // unchanged.
            ReportFile = ReportFiles.FirstOrDefault(x => x != null && x.Id == Report.ReportfileId);
         }

         #endregion
      }

      #endregion

   }
}
