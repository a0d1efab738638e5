/*
 * Hosts the report management screen: a tree of report items feeds a view model, and buttons
 * create, design, print or delete report files through it. Selecting a tree node sets the view
 * model's current item. Printing or designing then reads the view model's selected report and
 * selected file, copies the file name onto the report and hands it to a report helper, either as a
 * text template or by matching the report's name against a fixed list of handlers. The view
 * model's yes/no questions are answered through a message box on this control's window. Errors
 * from each action are shown in a message box instead of propagating, and the host learns of
 * closing only through the CloseClick event.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.ViewModels.frmReportsverwaltung;
using WpfControls.Forms;
using WpfControls.Helpers;
using WpfElements;

namespace WpfControls.Controls
{
    /// <summary>
    /// Interaction logic for CtrlReportsverwaltung.xaml
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public partial class CtrlReportsverwaltung : IDisposable, Lib.Interfaces.IEditableData
    {
        /// <summary>
        /// Created in the constructor and set as the DataContext, so the XAML bindings and every
        /// handler here share this one instance, which is disposed with the control.
        /// </summary>
        [NotNull]
        private readonly FrmReportsverwaltungViewModel _model;
        /// <summary>
        /// Raised by the close button and by Close and CloseOhneFrage; the host decides what
        /// closing means, and the control itself does nothing more.
        /// </summary>
        public event EventHandler<EventArgs>? CloseClick;

        public CtrlReportsverwaltung()
        {
            this.InitializeComponent();

            _model = new FrmReportsverwaltungViewModel();
            // Subscribed so that any question the view model raises through FrageMessage is
            // answered by Model_FrageMessage below.
            _model.FrageMessage += this.Model_FrageMessage;

            this.DataContext = _model;
        }

        public void Dispose()
        {
            this._model.Dispose();
        }

        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private void Model_FrageMessage(object? sender, [NotNull] Lib.Events.FrageEventArgs e)
        {
            // Window.GetWindow returns null when the control is not inside a window. The answer is
            // written back as the integer value of MessageBoxResult (Yes is 6, No is 7), so the
            // code that raised the event can read it from e.IntResult once the handler returns.
            MessageBoxResult dr = MessageBoxEx.Show(Window.GetWindow(this), e.Message, e.Header, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None);
            e.IntResult = (int)dr;
        }

        private void TreeView_OnSelectedItemChanged(object sender, [NotNull] RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // Only ItemViewModel nodes change the current item; a null NewValue (selection
                // cleared) or another node type leaves _model.Item at its previous value.
                Lib.ViewModels.ctrlExplorer.ItemViewModel? vm = e.NewValue as Lib.ViewModels.ctrlExplorer.ItemViewModel;
                if (vm != null)
                {
                    _model.Item = vm;
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void NewReport()
        {
            // The dialog yields null when cancelled, and a result without a Bezeichnung is treated
            // the same way, so no file is created.
            DlgNeuerReport.Model? model = DlgNeuerReport.GetNewReportOptionen(Window.GetWindow(this));
            if (model?.Bezeichnung != null)
            {
                this.NewReportFile(model.Bezeichnung);
            }
        }

        private void NewReportFile([NotNull] string name)
        {
            // The view model reports success as a bool, and on false nothing opens; on true the
            // designer opens for whatever report and file the view model has selected at that
            // point.
            bool ok = _model.CreateNewReportFile(name);
            if (ok)
            {
                CreateReport(true);
            }
        }

        private void CreateReport(bool designMode)
        {
            // Set before the try so the finally always clears it, even when one of the checks
            // below throws.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // Both a selected report and a selected file are required; a missing one throws,
                // and the catch below shows it as a message instead of passing it to the caller.
                Lib.Model.Report? report = _model.GetSelectedReport();
                if (report == null)
                    throw new ApplicationException("Kein Report ausgewählt");

                if (_model.SelectedFile == null)
                    throw new ApplicationException("Keine Datei ausgewählt");

                // The chosen file's Bezeichnung becomes the report's file name and the global Word
                // setting is copied onto it, so the helpers receive a fully prepared report.
                report.FileName = _model.SelectedFile.Bezeichnung;
                report.OptionWinword = Global.Konfig.UseWord;

                // Text templates go through one shared handler; every other report is dispatched
                // by its name.
                if (report.IstTextVorlage)
                {
                    CreateReportvorlage(report, designMode);
                }
                else
                {
                    CreateNormalReport(report, designMode);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Report erstellen");
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private void CreateNormalReport([NotNull] Lib.Model.Report report, bool designMode)
        {
            // Dispatch relies on an exact, case-sensitive match of the report's Bezeichnung; a
            // name missing from the list reaches the default branch and throws.
            string typ = report.Bezeichnung;
            ReportHelper helper = new ReportHelper();

            // Built fresh on each call and passed to several report families below: the two
            // Ausweis reports, Heizkostenauflistung, Rücklagen-Übersicht, BWA and all
            // Heizkostenabrechnung variants.
            Lib.Reports.DruckOptionen ausweisOptionen = new Lib.Reports.DruckOptionen
                                                        {
                                                            AusweistypHnd = 1,
                                                            WwFaktor = 0.179
                                                        };

            Window? window = Window.GetWindow(this);
            // The report helpers need an owning window; without one the report is not started, and
            // CreateReport's catch shows the error.
            if (window == null) throw new NullReferenceException("window");

            switch (typ)
            {
                case "Abrechnungsinformation":
                    ReportHelper.ProcessAbrechungsinformation(window, report, designMode);
                    break;
                case "Vermögensbericht":
                    ReportHelper.ProcessVermögensbericht(window, report, designMode);
                    break;
                case "Beschluss-Sammlung":
                    ReportHelper.ProcessBeschlussSammlung(window, report, designMode);
                    break;
                // Auskunft, Einwilligung/Verschwiegenheit and Kontrolliste use the helper instance
                // created above, while the other cases call static ReportHelper methods.
                case "Auskunft":
                    helper.ProcessAuskunft(window, report, designMode);
                    break;
                case "Einwilligung":
                case "Verschwiegenheit":
                    helper.ProcessEinwilligung(window, report, designMode);
                    break;
                case "Kontrolliste":
                    helper.ProcessKontrolliste(window, report, designMode);
                    break;
                case "Kontaktliste":
                case "Kontaktkartei":
                    ReportHelper.ProcessAdressen(window, report, designMode, null);
                    break;
                case "Gebäudekartei":
                case "Gebäudeliste":
                    ReportHelper.ProcessGebäuden(window, report, designMode, null);
                    break;
                case "Ausweis Haushaltsnahe Dienstleistungen":
                    ReportHelper.AusweisHndDoWork(window, report, designMode, ausweisOptionen);
                    break;
                case "Eigentümerausweis Haushaltsnahe Dienstleistungen":
                    ReportHelper.AusweisHndEigDoWork(window, report, designMode, ausweisOptionen);
                    break;
                case "Heizkostenauflistung":
                    ReportHelper.HeizkostenauflistungDoWork(window, report, designMode, ausweisOptionen);
                    break;
                case "Rücklagen-Übersicht":
                    ReportHelper.RücklagenübersichtDoWork(window, report, designMode, ausweisOptionen);
                    break;
                case "BWA":
                    ReportHelper.BwaDoWork(window, report, designMode, ausweisOptionen);
                    break;
                // All of these Heizkostenabrechnung names share one handler and the same
                // ausweisOptionen, so a new variant only works once its exact name is added here.
                case "Heizkostenabrechnung (Prozentuale Aufteilung)":
                case "Heizkostenabrechnung m² Brennwertheizkessel (ab 2009)":
                case "Heizkostenabrechnung m² Fernwärme (ab 2009)":
                case "Heizkostenabrechnung nach §9 HKV":
                case "Heizkostenabrechnung nach §9 HKV (ab 2009)":
                case "Heizkostenabrechnung nach §9 HKV (Brennwertheizkessel)":
                case "Heizkostenabrechnung nach §9 HKV (Fernwärme ab 2009)":
                case "Heizkostenabrechnung nach §9 HKV (Fernwärme)":
                case "Heizkostenabrechnung nach Quadratmeter":
                case "Heizkostenabrechnung nach Warmwasserwärmemengenzähler":
                    ReportHelper.HeizabrechnungDoWork(window, report, designMode, ausweisOptionen);
                    break;
                case "Wirtschaftsplan":
                    ReportHelper.WirtschaftsplanDoWork(window, report, designMode, new Lib.Reports.DruckOptionen(), false);
                    break;
                case "Umlagekonten":
                case "Wohnungsliste":
                case "Wohnungskartei":
                    ReportHelper.ProcessReport(window, report, designMode, new Lib.Reports.DruckOptionen());
                    break;
                case "Mieterhöhung":
                    ReportHelper.MieterhöhungDoWork(window, report, designMode);
                    break;
                case "SEPA Prenotification":
                    ReportHelper.SepaprenotificationDoWork(window, report, designMode);
                    break;
                case "Homebanking Auftragsübersicht":
                    ReportHelper.HomebankingDoWork(window, report, designMode);
                    break;
                case "Mahnschreiben":
                case "Mahnschreiben Kontroll-Liste":
                    // Same generic ProcessReport path as the other list reports, but with both
                    // MieterDrucken and EigentümerDrucken switched on.
                    ReportHelper.ProcessReport(window, report, designMode, new Lib.Reports.DruckOptionen
                                                                           {
                                                                               MieterDrucken = true,
                                                                               EigentümerDrucken = true
                                                                           });
                    break;
                case "MieterlisteGebäude":
                case "EigentümerlisteGebäude":
                case "OP-Liste":
                    // Passes no print options and false as the last argument.
                    ReportHelper.ProcessReport(window, report, designMode, null, false);
                    break;
                case "SEPA Mandat":
                case "SEPA Mandatsliste":
                    ReportHelper.ProcessSepamandate(window, report, designMode, new Lib.Parameters.SepamandatDruckOptionen
                                                                                {
                                                                                    Typ = Lib.Parameters.SepamandatDruckOptionen.Listtyp.SepaBasislastschriften
                                                                                });
                    break;
                case "Gesamt- und Einzelabrechnung":
                case "Mieterabrechnung":
                case "interne Kontrollabrechnung":
                {
                    // Gets its own options object with the same two values as ausweisOptionen,
                    // passed to ProcessReport with null as the last argument.
                    Lib.Reports.DruckOptionen options = new Lib.Reports.DruckOptionen
                                                        {
                                                            AusweistypHnd = 1,
                                                            WwFaktor = 0.179
                                                        };

                    ReportHelper.ProcessReport(window, report, designMode, options, null);
                    break;
                }
                case "Kautionskonto":
                    ReportHelper.KautionDoWork(window, report, designMode);
                    break;
                case "Kontoauszug":
                    // Covers the range from a fixed early start date up to today, with null for
                    // the fourth argument.
                    ReportHelper.ProcessKontoauszug(window, report, designMode, null, new DateTime(1900, 1, 1), DateTime.Today);
                    break;
                case "Ausgabenjournal":
                    ReportHelper.ProcessAusgaben(window, report, designMode, new Lib.Parameters.DruckAusgabenParameter(new DateTime(1900, 1, 1), DateTime.Today, true, null, null, true));
                    break;
                case "Personentageliste":
                case "Kontrollliste über Guthaben und Nachzahlung":
                    ReportHelper.ProcessReport(window, report, designMode, new Lib.Reports.DruckOptionen(), null);
                    break;
                case "Zählerdaten":
                    ReportHelper.ProcessZählerdaten(window, report, designMode);
                    break;
                case "Kostenumlagen":
                    ReportHelper.ProcessKostenumlagen(window, report, designMode);
                    break;
                case "Einnahmenjournal":
                    ReportHelper.ProcessEinnahmen(window, report, designMode);
                    break;
                case "Einzelwirtschaftsplan":
                case "Einzelwirtschaftsplan Gesamt":
                    // Both names get fresh default print and plan options on each call.
                    ReportHelper.EinzelwirtschaftsplanDoWork(window, report, designMode, new Lib.Reports.DruckOptionen(), null, new Lib.Optionen.WirtschaftpsplanOptionen());
                    break;
                case "Sonderumlageliste":
                    ReportHelper.SonderumlageDoWork(window, report, designMode);
                    break;
                default:
                    // Caught by CreateReport and shown to the user, with the unmatched name in the
                    // text.
                    throw new ApplicationException(@"Report '" + report.Bezeichnung + @"' ist nicht vorgesehen!");
            }
        }

        private void CreateReportvorlage([NotNull] Lib.Model.Report report, bool designMode)
        {
            // Follows the same owner-window rule as CreateNormalReport: no window means an
            // exception, which CreateReport's catch shows.
            ReportHelper.ProcessTextvorlage(Window.GetWindow(this) ?? throw new NullReferenceException("Window"), report, designMode);
        }

        private void BtnDrucken_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Printing is the non-design path; CreateReport already shows its own errors, and
                // this catch covers anything thrown outside it.
                this.CreateReport(false);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Report erstellen");
            }
        }

        private void BtnDesigner_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the Plus flavour may open the designer; other flavours get the dialog
                // presenting the report designer as a Plus feature.
                if (Global.AppSettings.Flavour == Flavour.Plus)
                {
                    CreateReport(true);
                }
                else
                {
                    DlgOnlyPlus.ShowMe(Window.GetWindow(this), Lib.Enums.PlusOnly.Reportdesigner);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void BtnNeu_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Creating a report is gated by the same Plus check and the same Reportdesigner
                // notice, because a new file opens straight in design mode.
                if (Global.AppSettings.Flavour == Flavour.Plus)
                {
                    NewReport();
                }
                else
                {
                    DlgOnlyPlus.ShowMe(Window.GetWindow(this), Lib.Enums.PlusOnly.Reportdesigner);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        private void BtnLöschen_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The view model decides which file is deleted and whether to ask first; an
                // exception is shown with a delete-specific caption.
                _model.DeleteSelectedFile();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Reportdatei löschen");
            }
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                CloseClick?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        #region Interface IEditableData

        /// <summary>
        /// Reports no unsaved changes, so a host checking this never needs to prompt before
        /// closing.
        /// </summary>
        public bool DataChanged()
        {
            return false;
        }

        public bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Closing only raises CloseClick; CloseOhneFrage does the same, since there is nothing to
        /// confirm.
        /// </summary>
        public void Close()
        {
            CloseClick?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Nothing is held here for saving, so saving always reports success.
        /// </summary>
        public bool SaveData()
        {
            return true;
        }

        public void CloseOhneFrage()
        {
            Close();
        }

        /// <summary>
        /// Plain property for the host; nothing in this control reads or writes it.
        /// </summary>
        public string? Text { get; set; }

        #endregion

        private void BtnHilfe_OnClick(object sender, RoutedEventArgs e)
        {
            ShowHelp();
        }

        private void ShowHelp()
        {
            Hilfe.Show(Lib.Enums.HilfeId.ReportVerwaltung);
        }

        private void Ctrl_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F1:
                    // Marked handled before help opens so F1 does not travel further up the
                    // element tree; other keys pass through untouched.
                    e.Handled = true;
                    ShowHelp();
                    break;
            }
        }

        private void ShowException(Exception ex, string caption = "Fehler")
        {
            // Errors are shown against the window that contains this control, as found by
            // Window.GetWindow.
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }

    }
}
