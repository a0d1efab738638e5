/*
 * Wraps InfosViewModel so that a host can load, edit and save the info entries for one InfoTyp and
 * an optional id. SetData has to come first to initialise the model; SetId changes the id on the
 * model that is already set up, and SaveData saves and then reloads. Deleting a category asks a
 * yes/no question through the model's LöschMessage event.
 */
using System;
using System.Windows;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.ViewModels;
using WpfControls.Forms;
using WpfElements;

namespace WpfControls.Controls
{
    public partial class CtrlInfos : IDisposable
    {
        [NotNull]
        private readonly InfosViewModel _model;

        public CtrlInfos()
        {
            InitializeComponent();
            _model = new InfosViewModel();
            _model.LöschMessage += Model_LöschMessage;
            DataContext = _model;
        }

        public void SetData(InfoTyp typ, int? id)
        {
            // IndentLevel is raised only for the duration of Ini. If Ini throws, the decrement and
            // the closing log line are skipped.
            Logger.Log(@"CtrlInfos.SetData()");
            Logger.IndentLevel++;
            _model.Ini(typ, id);
            Logger.IndentLevel--;
            Logger.Log(@"CtrlInfos.SetData()-Finisch");
        }

        public void SetId(int id)
        {
            _model.SetId(id);
        }

        public bool DataChanged()
        {
            var res = _model.DataChanged();
            Logger.Log($@"CtrlInfos.DataChanges, res={res}");
            return res;
        }

        public void SaveData()
        {
            Logger.Log(@"CtrlInfos.SaveData()");
            Logger.IndentLevel++;
            _model.SaveUndReload();
            Logger.IndentLevel--;
            Logger.Log(@"CtrlInfos.SaveData()-Finisch");
        }

        public void SetBemerkung(string bemerkung)
        {
            _model.Bemerkung = bemerkung;
        }

        public string GetBemerkung()
        {
            // An empty Bemerkung is returned as null, so "" and null both come back as null, while
            // "x" comes back unchanged.
            return string.IsNullOrEmpty(_model.Bemerkung) ? null : _model.Bemerkung;
        }

        private void BtnAdd_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The category dialog gets the model's database and type and is owned by this
                // control's window; its result is not read.
                var f = new DlgInfoCategorie(_model.Database, _model.Typ)
                {
                    Owner = Window.GetWindow(this)
                };
                f.ShowDialog();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnRemove_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.KategorieLöschen();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Eintrag löschen");
            }
        }

        private void Model_LöschMessage(object sender, [NotNull] FrageEventArgs e)
        {
            var res = MessageBoxEx.Show(Window.GetWindow(this), e.Message, "Benutzerdefiniertes Feld löschen",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None, null, null);
            // Stores the pressed button as the int value of its MessageBoxResult, 6 for Yes or 7
            // for No.
            e.IntResult = (int) res;
        }

        public void Dispose()
        {
            _model.Dispose();
            _model.LöschMessage -= Model_LöschMessage;
        }

        private void ShowException(Exception ex, string caption = @"Fehler")
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }
    }
}
