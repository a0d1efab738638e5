/*
 * Produces a serial letter from a template. It resolves the template file, collects recipient data
 * by the template's recipient group, and hands both to Word or to List & Label depending on
 * IstWord. In design mode, test data replaces the selection dialogs. ProcessSerienbrief drives
 * this: GetFullPath and GetData run first, then WordDoWork or ListLabelDoWork. A wait cursor and
 * logger indentation cover the run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Helpers;
using Lib.Manager.Serienbriefe;
using Lib.Model.Serienbirefe;
using Lib.Reports.Serienbriefe;
using Lib.Reports.Serienbriefe.Adressen;
using Lib.Reports.Serienbriefe.Eigentümers;
using Lib.Reports.Serienbriefe.Mieters;
using WpfElements;
using Slave = Lib.Reports.Serienbriefe.Mieters.Slave;
using Eigentümers = Lib.Reports.Serienbriefe.Eigentümers;

namespace WpfControls.Helpers
{
    public class SerienbriefeHelper
    {
        public static void ProcessSerienbrief([NotNull] Window owner, [NotNull] Vorlage vorlage, bool designMode)
        {
            Logger.Log("SerienbriefeHelper.ProcessSerienbrief(" + vorlage.Bezeichnung + ")");
            Logger.IndentLevel++;
            Mouse.OverrideCursor = Cursors.Wait;
            // A null file name becomes empty, so the path is the template directory itself,
            // File.Exists fails, and the exception below is thrown.
            string fullPath = GetFullPath(vorlage.Dateiname ?? "");
            if (!File.Exists(fullPath))
            {
                throw new ApplicationException("Die Datei '" + fullPath + "' ist nicht vorhanden!");
            }
            IList data = GetData(owner, vorlage, designMode);
            // Null data means the user cancelled a selection dialog; then nothing runs, and the
            // wait cursor is reset after this block.
            if (data != null)
            {
                try
                {
                    if (vorlage.IstWord)
                    {
                        WordDoWork(fullPath, designMode, data);
                    }
                    else
                    {
                        ListLabelDoWork(owner, fullPath, designMode, data);
                    }
                }
                finally
                {
                    // This finally clears the cursor even when Word processing throws. WordDoWork
                    // does not catch errors, so they reach the caller.
                    Mouse.OverrideCursor = null;
                }
            }
            // Covers the null-data path, where the block above did not run.
            Mouse.OverrideCursor = null;
            Logger.IndentLevel--;
            Logger.Log("SerienbriefeHelper.ProcessSerienbrief()-finisch");
        }

        static IList GetData(Window owner, [NotNull] Vorlage vorlage, bool designMode)
        {
            Logger.Log("SerienbriefeHelper.GetData()");
            Logger.IndentLevel++;
            // Without a reference date, contracts are loaded as of today.
            DateTime bezugsdatum = vorlage.Bezugsdatum ?? DateTime.Today;

            IList data = null;
            // A recipient group not listed here leaves data null, which ProcessSerienbrief treats
            // like a cancelled dialog.
            switch (vorlage.EmpfängerkreisId)
            {
                case Empfängerkreis.Kontakt:
                {
                    if (!designMode)
                    {
                        // A null result from the address dialog leaves data null.
                        var adressen = Forms.Serienbriefe.DlgAdressenAuswahl.GetSelektierteAdressen(owner);
                        if (adressen != null)
                        {
                            data = SerienbriefeAdressenTask.GetData(adressen);
                        }
                    }
                    else
                    {
                        data = SerienbriefeAdressenTask.GetTestData();
                    }
                    break;
                }
                case Empfängerkreis.Mieter:
                {
                    if (!designMode)
                    {
                        var mieter = SerienbriefeMieterTask.GetData(bezugsdatum);
                        // Contracts are wrapped in view models for the selection dialog.
                        // Afterwards they are cast back to report rows.
                        List<VertragViewModel> vms = VertragViewModel.ToList(mieter);
                        // The third argument is true here and false in the owner case.
                        List<VertragViewModel> selectedMieters = Forms.Serienbriefe.DlgMieterAuswahl.GetSelektierteVerträge(owner, vms, true);
                        if (selectedMieters != null)
                        {
                            List<Slave> mietsAusViewModel = GetMietersAusViewModel(selectedMieters);
                            data = mietsAusViewModel;
                        }
                    }
                    else
                    {
                        data = SerienbriefeMieterTask.GetTestData();
                    }
                    break;
                }
                case Empfängerkreis.Eigentümer:
                {
                    if (!designMode)
                    {
                        var eigentümer = SerienbriefeEigentümerTask.GetData(bezugsdatum);
                        List<VertragViewModel> vms = VertragViewModel.ToList(eigentümer);
                        List<VertragViewModel> selectedEigentümers = Forms.Serienbriefe.DlgMieterAuswahl.GetSelektierteVerträge(owner, vms, false);
                        if (selectedEigentümers != null)
                        {
                            List<Eigentümers.Slave> eigentümersAusViewModel = GetEigentümersAusViewModel(selectedEigentümers);
                            data = eigentümersAusViewModel;
                        }
                    }
                    else
                    {
                        data = SerienbriefeEigentümerTask.GetTestData();
                    }
                    break;
                }
            }
            Logger.IndentLevel--;
            Logger.Log("SerienbriefeHelper.GetData()-finisch");

            return data;
        }

        [NotNull]
        static List<Slave> GetMietersAusViewModel([NotNull] List<VertragViewModel> list)
        {
            var newList = new List<Slave>();
            foreach (var viewModel in list.Where(x => x != null))
            {
                newList.Add((Slave)viewModel.Vertrag);
            }
            return newList;
        }

        [NotNull]
        static List<Eigentümers.Slave> GetEigentümersAusViewModel([NotNull] List<VertragViewModel> list)
        {
            var newList = new List<Eigentümers.Slave>();
            foreach (var viewModel in list.Where(x => x != null))
            {
                newList.Add((Eigentümers.Slave)viewModel.Vertrag);
            }
            return newList;
        }

        [NotNull]
        static string GetFullPath([NotNull] string dateiName)
        {
            return Path.Combine(VorlagenManager.GetEigeneSerienbriefeVerzeichnis(), dateiName);
        }

        static void ListLabelDoWork([NotNull] Window owner, [NotNull] string fullPath, bool designMode, [NotNull] IList data)
        {
            try
            {
                // The owner's window handle is passed so the report engine can attach its windows
                // to it.
                IntPtr hw = new WindowInteropHelper(owner).Handle;
                var listLabelHelper = new ListLabelHelper();
                listLabelHelper.ProcessReport(hw, fullPath, designMode, data, false, "Slave");
            }
            catch (Exception exp)
            {
                // List & Label errors end here as a dialog and are not rethrown, unlike the Word
                // path.
                MessageBoxEx.ShowException(owner, exp, "Verarbeitung nicht möglich");
            }
        }

        static void WordDoWork(string fullPath, bool designMode, IList data)
        {
            WordHelper.ProcessReport(fullPath, designMode, data);
        }
    }
}
