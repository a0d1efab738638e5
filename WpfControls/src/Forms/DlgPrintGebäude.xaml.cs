/*
 * Shows a modal dialog that prints building reports. The user picks a PrintGebäudeEnum report type
 * and a layout file for it. The user also chooses whether to limit output to the building passed
 * in and, for MieterlisteGebäude and EigentümerlisteGebäude, to current contracts. The nested view
 * model maps the selected type to a report of the same name, loads its layout files, preselects
 * the stored one, and sets the text and visibility of the "current only" option. On OK the chosen
 * layout is written back to the report, and the report type decides which ReportHelper call prints
 * it. Errors appear in a message box.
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
using WpfControls.Enums;
using WpfControls.Helpers;
using WpfElements;

namespace WpfControls.Forms
{
   /// <summary>
   /// Interaction logic for DlgPrintGebäude.xaml
   /// </summary>
   public partial class DlgPrintGebäude
   {
      #region Private Variables

      [NotNull]
      private readonly MyViewModel _model;


      #endregion

      #region public static Variables

      public static void ShowMe(Window owner, int gebäudeId)
      {

         DlgPrintGebäude dlg = new DlgPrintGebäude(gebäudeId)
         {
            Owner = owner
         };
         dlg.ShowDialog();
      }

      #endregion

      #region public Functions

      public DlgPrintGebäude(int gebäudeId)
      {
         Mouse.OverrideCursor = Cursors.Wait;
         InitializeComponent();
         try
         {
            _model = new MyViewModel(gebäudeId);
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

            // Stores the chosen layout on the report before any of the print calls below read it.
            _model.SetReportFile();

            if (_model.Report == null)
               throw new System.NullReferenceException("_model.Report");

            // null when the output should not be limited to GebäudeId.
            int? gebäudeId = _model.NurAktuellesGebäude ? (int?)_model.GebäudeId : null;
            // MieterlisteGebäude and EigentümerlisteGebäude also get the current-contracts flag.
            // Gebäudeliste and Gebäudekartei go through ProcessGebäuden. The other three types
            // receive the building id inside DruckOptionen. A ReportTyp matching no case prints
            // nothing, and the dialog stays open after printing in every case.
            switch (_model.ReportTyp)
            {
               case PrintGebäudeEnum.MieterlisteGebäude:
               case PrintGebäudeEnum.EigentümerlisteGebäude:
                  ReportHelper.ProcessReport(this, _model.Report, false, gebäudeId, _model.NurAktuelleVerträge);
                  break;
               case PrintGebäudeEnum.Gebäudeliste:
               case PrintGebäudeEnum.Gebäudekartei:
                  ReportHelper.ProcessGebäuden(this, _model.Report, false, gebäudeId);
                  break;

               case PrintGebäudeEnum.Wohnungsliste:
               case PrintGebäudeEnum.Umlagekonten:
               case PrintGebäudeEnum.Wohnungskartei:
                  // Only GebäudeId is set on the options, so NurAktuelleVerträge has no effect on
                  // these three reports.
                  Lib.Reports.DruckOptionen options = new Lib.Reports.DruckOptionen()
                  {
                     GebäudeId = gebäudeId
                  };
                  ReportHelper.ProcessReport(this, _model.Report, false, options);
                  break;
            }

         }
         catch (System.Exception ex)
         {
            ShowException(ex, "Drucken");

         }
         finally
         {
            // Restores the cursor whether printing succeeded or failed.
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
         Hilfe.Show(HilfeId.GebäudeDrucken);
      }

      private void DlgPrintGebäude_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
      {
         // F1 is marked handled before the building-printing help topic opens.
         if (e.Key == Key.F1)
         {
            e.Handled = true;
            ShowHelp();
         }
      }


      #endregion

      #region private Classes

      /// <summary>
      /// ReportTyp drives the rest of this view model: each change reloads the report and its
      /// layouts and updates the option text.
      /// </summary>
      public class MyViewModel : BaseViewModel
      {

         #region private Variables

         private readonly Database _database;

         private PrintGebäudeEnum _reportTyp;

         private string _textAktuell;

         private bool _nurAktuellesGebäude;
         private bool _textAktuellVisible;

         private System.Collections.ObjectModel.ObservableCollection<ReportFile> _reportFiles;

         private ReportFile _reportFile;
         private bool _nurAktuelleVerträge;


         #endregion

         #region public Functions

         public MyViewModel(int gebäudeId)
         {
            _database = Lib.Global.Database;
            GebäudeId = gebäudeId;
            NurAktuelleVerträge = true;
            // ReportTyp still holds the enum's default value, and its setter ignores unchanged
            // values. ReportTypChanged is therefore called directly to load the initial report.
            ReportTypChanged();
         }

         #endregion

         #region Properties

         public int GebäudeId { get; }

         public Lib.Model.Report Report { get; private set; }

         /// <summary>
         /// Does nothing while Report or ReportFile is null. The database update runs only for
         /// reports whose EditState is not New.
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


         public PrintGebäudeEnum ReportTyp
         {
            get => _reportTyp;
            set
            {
               if (value == _reportTyp)
                  return;
               _reportTyp = value;
               OnPropertyChanged("ReportTyp");
               // Runs after the notification and reloads the report for the new type.
               ReportTypChanged();
            }
         }

         public bool TextAktuellVisible
         {
            get => _textAktuellVisible;
            set
            {
               if (value == _textAktuellVisible)
                  return;
               _textAktuellVisible = value;
               OnPropertyChanged("TextAktuellVisible");
            }
         }

         public string TextAktuell
         {
            get => _textAktuell;
            set
            {
               if (value == _textAktuell)
                  return;
               _textAktuell = value;
               OnPropertyChanged("TextAktuell");
            }
         }


         public bool NurAktuellesGebäude
         {
            get => _nurAktuellesGebäude;
            set
            {
               if (value == _nurAktuellesGebäude)
                  return;
               _nurAktuellesGebäude = value;
               OnPropertyChanged("NurAktuellesGebäude");
            }
         }

         public bool NurAktuelleVerträge
         {
            get => _nurAktuelleVerträge;
            set
            {
               if (value == _nurAktuelleVerträge)
                  return;
               _nurAktuelleVerträge = value;
               OnPropertyChanged("NurAktuelleVerträge");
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

         private void ReportTypChanged()
         {
            // SetReport runs first, so Report and its layouts already match the new type when the
            // option text changes.
            SetReport();
            // True only for the two list types that receive NurAktuelleVerträge when printed.
            TextAktuellVisible = ReportTyp == PrintGebäudeEnum.EigentümerlisteGebäude ||
                                 ReportTyp == PrintGebäudeEnum.MieterlisteGebäude;
            // Set for every type, even while hidden. EigentümerlisteGebäude gets "Nur aktuelle
            // Eigentümer"; every other type gets "Nur aktuelle Mieter".
            TextAktuell = ReportTyp == PrintGebäudeEnum.EigentümerlisteGebäude
               ? "Nur aktuelle Eigentümer"
               : "Nur aktuelle Mieter";

         }

         private void SetReport()
         {
            // The enum member name is the report name; for example, PrintGebäudeEnum.Gebäudeliste
            // looks up "Gebäudeliste". Renaming a member changes which report is loaded.
            string reportName = ReportTyp.ToString();

            Report = new ReportManager(_database).SelectByName(reportName, true);

            var reportFiles = new ReportfileManager(_database).SelectByReport(Report.Id);
            ReportFiles =
               new System.Collections.ObjectModel.ObservableCollection<ReportFile>(reportFiles);
            // If no layout has the report's stored ReportfileId, ReportFile becomes null and
            // SetReportFile will not change the report.
            ReportFile = ReportFiles.FirstOrDefault(x => x != null && x.Id == Report.ReportfileId);
         }

         #endregion
      }

      #endregion

   }
}
