/*
 * Edits the Heizanlage data of a Gebäude in a WPF user control bound to a HeizanlageViewModel.
 * Before Init switches to another building, it saves the building shown so far if that building
 * has a nonzero Id, so switching buildings stores edits without asking. The Bestand buttons add
 * and delete entries through the model. The Abrechnungsinformation and CO2 dialogs open only when
 * there are no unsaved changes. Exceptions from handlers are shown in a message box instead of
 * being rethrown.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.Model;
using Lib.ViewModels;
using Lib.ViewModels.frmUmlagekonto;
using WpfControls.Elements;
using WpfControls.Forms;
using WpfControls.Helpers;
using WpfElements;

#endregion

namespace WpfControls.Controls
{
    /// <summary>
    /// Interaction logic for CtrlHeizanlage.xaml
    /// </summary>
    public partial class CtrlHeizanlage : UserControl, IDisposable
    {
        /// <summary>
        /// Created in the constructor and disposed in Dispose, so this control owns it.
        /// </summary>
        [NotNull]
        private readonly HeizanlageViewModel _model;


        public CtrlHeizanlage()
        {
            InitializeComponent();

            _model = new HeizanlageViewModel();
            _model.FrageMessage += _model_FrageMessage;

            DataContext = _model;
        }

        private void _model_FrageMessage(object sender, FrageEventArgs e)
        {
            // Unlike CtrlBankkonto, this always offers Yes/No/Cancel and passes e.Header as it is.
            // The chosen button is stored as an int for the view model to read.
            var result = MessageBoxEx.Show(Window.GetWindow(this), e.Message, e.Header, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

            e.IntResult = (int)result;
        }

        public void Init(Gebäude gebäude)
        {
            Logger.Log( "CtrlHeizanlage.Init()");
            Logger.IndentLevel++;

            if (_model == null) throw new NullReferenceException("_model");

            // An Id of 0 counts as a building that was never stored, so nothing is saved for it.
            // On the first Init, Gebäude is null and the code goes straight to IniGebäude.
            if (_model.Gebäude != null && _model.Gebäude.Id != 0)
            {
                _model.SaveData(_model.Gebäude.Id);
            }

            _model.IniGebäude(gebäude);

            Logger.IndentLevel--;
            Logger.Log( "CtrlHeizanlage.Init()-Finish");
        }


        public bool IstFernwärme()
        {
            return _model.IstFernwärme();
        }



        public void Dispose()
        {
            _model.Dispose();
        }



        public void FillObjekt()
        {
            _model.FillObjekt();
        }



        public bool DataChanged()
        {
            return _model.DataChanged();
        }


        public bool DataOk()
        {
            if (_model == null) throw new NullReferenceException("_model");
            return _model.DataOk();
        }

        public void SaveData(int gebäudeId)
        {
            Logger.Log("CtrlHeizanlage.SaveData()");
            Logger.IndentLevel++;

            // Moving focus first can let an editor that updates its binding on lost focus push its
            // value into the model before SaveData runs.
            ChkHkSelber?.Focus();


            _model.SaveData(gebäudeId);

            Logger.IndentLevel--;
            Logger.Log("CtrlHeizanlage.SaveData()-finisch");
        }




        private void BestandHinzufügen_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_model.Gebäude == null) throw new NullReferenceException("_model.Gebäude");

                // A new building has no stored Id yet, so Bestände can only be added after it is
                // saved. The exception is shown under the caption "Bestand hinzufügen".
                if (_model.Gebäude.EditState == EditState.New)
                {
                    throw new ApplicationException("Speichern Sie bitte zuerst die Daten!");
                }

                UmlagekontobestandViewModel vm = _model.AddBestand();
                // Puts the grid into edit mode on the newly added Bestand.
                DataGridExtension.SetEditMode(GridBestände, vm);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Bestand hinzufügen");
            }
        }

        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }

        private void BestandLöschen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the model has no selected Bestand, the grid's active row is used, but only
                // when it is a UmlagekontobestandViewModel. Otherwise BestandLöschen runs with no
                // Bestand selected.
                if (_model.Bestand == null)
                {
                    if (GridBestände.ActiveDataItem != null)
                    {
                        if (GridBestände.ActiveDataItem is UmlagekontobestandViewModel vm)
                        {
                            _model.Bestand = vm;
                        }
                    }
                }

                _model.BestandLöschen();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            
        }

        private void BtnAbrechnungsinformation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Throwing here leads to the catch block, which shows the message and does not
                // open the dialog.
                if (_model.DataChanged())
                {
                    throw new ApplicationException("Speichern Sie die Daten!");
                }
                

                DlgAbrechnungsinfos.ShowMe(Window.GetWindow(this), _model.Gebäude.Id, _model.Gebäude.AbrechnungsperiodeHeizkosten);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnCo2Angaben_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same check as for the Abrechnungsinformation dialog: the CO2 dialog opens only
                // when there are no unsaved changes.
                if (_model.DataChanged()) throw new ApplicationException("Bitte zuerst Daten speichern!");

                DlgCo2.ShowMe(Window.GetWindow(this), _model.Gebäude.Id);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
    }
}
