/*
 * Lists documents in a WPF overview control bound to a DokumenteViewModel, which can be filtered
 * by a document category the host sets. Ribbon button Ids are dispatched in Menü_Click, and
 * unknown ones are forwarded to the main window. A new document starts with a dialog for choosing
 * a building or apartment, preset from the current selection. Whatever is chosen becomes the
 * document's owner before the edit dialog opens. Opening starts the file at the document's path
 * with the help of ProcessHelper. Deletion marks the document Deleted after confirmation and saves
 * it through a DokumentenManager.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Ribbon;
using Lib;
using Lib.Enums;
using Lib.Interfaces;
using Lib.Manager;
using Lib.Model;
using Lib.Parameters;
using Lib.Tasks;
using Lib.ViewModels;
using Lib.ViewModels.DataOverview;
using Lib.Annotations;
using WpfControls.Forms;
using WpfControls.Helpers;
using WpfElements;

namespace WpfControls.Controls.Overview
{
    /// <summary>
    /// Interaction logic for CtrlDokumente.xaml
    /// </summary>
    public partial class CtrlDokumente : IClickSupport, IDisposable
    {
        [NotNull]
        private readonly DokumenteViewModel _model;

        public EventHandler<EventArgs> CloseClick;

        /// <summary>
        /// The constructor only creates and binds the view model; unlike the other overviews, it
        /// calls no Refresh here.
        /// </summary>
        public CtrlDokumente()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                InitializeComponent();
                _model = new DokumenteViewModel();
                DataContext = _model;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        public void Dispose()
        {
            try
            {
                _model.Dispose();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }

        public void SetMenü(RibbonTabItem tab)
        {
            MyRibbon?.SetRibbon(tab);
        }

        public void AktivateMenü(bool aktivate)
        {
            if (_model == null) throw new NullReferenceException("_model");
            _model.RibbonVisible = aktivate;
        }

        public void Menü_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ButtonTool button = sender as ButtonTool;
                if (button != null)
                {
                    // Wenn die Fenster von Kategorie Hauptfenster gesteuert werden
                    switch (button.Id)
                    {
                        case "Schließen":
                            CloseClick?.Invoke(this, EventArgs.Empty);
                            break;
                        case "NewDokument":
                            NewDokument();
                            break;
                        case "OpenDokument":
                            OpenDokument();
                            break;
                        case "Delete":
                            Delete();
                            VisualHelper.ActivatePane(this);
                            break;
                        default:
                            IClickSupport main = Global.MainWindow as IClickSupport;
                            main?.Menü_Click(sender, e);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }


        /// <summary>
        /// The nullable category id is passed unchanged to the view model; this throws if the view
        /// model is missing.
        /// </summary>
        public void SetDokumentenKategorie(int? dokumentKategorieId)
        {
            if (_model == null) throw new NullReferenceException("_model");
            _model.SetDokumentenKategorie(dokumentKategorieId);
        }

        public int? GetDokumentenKategorie()
        {
            // Unlike the setter, this does no null check on the view model.
            return _model.GetDokumentenKategorie();
        }

        /// <summary>
        /// Needs a selection and a Yes answer. There is no in-use check and no local catch, so a
        /// save failure reaches the handler in Menü_Click.
        /// </summary>
        private void Delete()
        {
            var dok = GetSelectedDokument();
            if (dok != null)
            {
                if (MessageBoxEx.Show(Window.GetWindow(this), "Möchten Sie das ausgewählte Dokument wirklich löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    var man = new DokumentenManager(Global.Database);
                    dok.EditState = EditState.Deleted;
                    // Persists the Deleted state through the manager's transactional update.
                    man.UpdateTrans(dok);
                }
            }
        }


        private void OpenDokument()
        {
            var dok = GetSelectedDokument();
            if (dok != null)
            {
                OpenDokument(dok);
            }

        }

        private void NewDokument()
        {
            // The current selection presets the location dialog, so a new document defaults to the
            // building or apartment already selected in the grid.
            var wohnungId = GetSelectedWohnungId();
            var gebäudeId = GetSelectedGebäudeId();
            var selGebWhg = DlgWohnungAuswahl.SelektiereObjekt(Window.GetWindow(this), gebäudeId, wohnungId, WohnungauswahlTyp.Dokumente);
            // If the dialog returns neither a building nor an apartment, no document is created.
            if (selGebWhg.Gebäude != null || selGebWhg.Wohnung != null)
            {
                var dok = new Dokument();
                var whg = selGebWhg.Wohnung?.Id;
                // The apartment takes precedence: choosing apartment 12 sets only WohnungId = 12,
                // while choosing only building 3 sets GebäudeId = 3.
                if (whg.HasValue)
                {
                    dok.WohnungId = whg;
                }
                else
                {
                    dok.GebäudeId = selGebWhg.Gebäude?.Id;
                }

                // The modal edit dialog is owned by the enclosing window, and its result is not
                // evaluated here.
                var dlg = new DlgDokumentBearbeiten(dok) { Owner = Window.GetWindow(this) };
                dlg.ShowDialog();
            }
        }

        private void OpenDokument([NotNull] Dokument dok)
        {
            // An empty or missing path does nothing silently; a path to a file that no longer
            // exists shows a warning instead of starting a process.
            if (!string.IsNullOrEmpty(dok.Pfad))
            {
                if (!File.Exists(dok.Pfad))
                {
                    MessageBoxEx.Show(Window.GetWindow(this), "Das Dokument kann nicht geöffnet werden, weil die Datei nicht gefunden wurde.", "Dokument öffnen", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    ProcessHelper.StartProcess(dok.Pfad);
                }
            }
        }


        /// <summary>
        /// Returns null both when nothing is selected and when the selected item is not a
        /// DokumentViewModel.
        /// </summary>
        public Dokument GetSelectedDokument()
        {
            if (_model == null) throw new NullReferenceException("_model");

            if (_model.SelectedItem != null)
            {
                if (_model.SelectedItem is DokumentViewModel dok)
                {
                    return dok.Original;
                }
            }

            return null;
        }

        public int? GetSelectedWohnungId()
        {
            if (_model == null) throw new NullReferenceException("_model");
            return _model.GetSelectedWohnungId();
        }

        public int? GetSelectedGebäudeId()
        {
            if (_model == null) throw new NullReferenceException("_model");
            return _model.GetSelectedGebäudeId();
        }

        #region Event Handlers

        private void BtnExport_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ExcelExportHelper.ExportGrid(DataGrid);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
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

        private void DataGrid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // No selection check is needed here, because OpenDokument already ignores a null
                // selection.
                OpenDokument();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }


        #endregion

        /// <summary>
        /// Fehler anzeigen. Innerhalb von Window/catch aufrufen.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="caption"></param>
        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }
    }
}
