/*
 * Binds WohnungsverbräucheViewModel to the Schlüssel grid for one gebäudeId and wohnungId. SetData
 * loads the model for both ids, SetWohnungId switches only the apartment id, and SaveData saves
 * and then reloads. Each edited cell is saved at once. Adding a user-defined Schlüssel opens
 * DlgAddSchlüssel for the building, and deleting one asks for confirmation through the model's
 * LöschMessage event.
 */
using System;
using System.Windows;
using Infragistics.Windows.DataPresenter.Events;
using Lib.Annotations;
using Lib.Events;
using Lib.ViewModels.frmFlat;
using WpfControls.Forms;
using WpfElements;

namespace WpfControls.Controls
{
    public partial class CtrlWohnungsverbräuche : IDisposable
    {
        [NotNull]
        private readonly WohnungsverbräucheViewModel _model;

        public CtrlWohnungsverbräuche()
        {
            InitializeComponent();
            _model = new WohnungsverbräucheViewModel();
            DataContext = _model;
            // The handler is subscribed once here; Dispose removes it again through RemoveEvents
            // before it disposes the model.
            AddEvents();
        }

        private void AddEvents()
        {
            _model.LöschMessage += ModelOnLöschMessage;
        }

        private void RemoveEvents()
        {
            _model.LöschMessage -= ModelOnLöschMessage;
        }

        public void SetData(int gebäudeId, int wohnungId)
        {
            _model.SetData(gebäudeId, wohnungId);
        }

        public void SetWohnungId(int wohnungId)
        {
            _model.SetWohnungId(wohnungId);
        }

        public bool DataChanged()
        {
            return _model.DataChanged();
        }

        public void SaveData()
        {
            try
            {
                _model.SaveUndReload();
            }
            catch (ApplicationException ex)
            {
                ShowException(ex,@"Daten speichern");
            }
        }

        private void ModelOnLöschMessage(object sender, [NotNull] FrageEventArgs e)
        {
            var res = MessageBoxEx.Show(Window.GetWindow(this), e.Message, "Benutzerdefinierten Schlüssel löschen",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None, null, null);
            // Stores the pressed button as the int value of its MessageBoxResult, 6 for Yes or 7
            // for No.
            e.IntResult = (int)res;
        }

        private void BtnAdd_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog gets the model's building id, not the apartment id, and its result is
                // not read.
                var f = new DlgAddSchlüssel(_model.Database, _model.GebäudeId)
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
                _model.SchlüsselLöschen();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Benutzerdefinierten Schlüssel löschen");
            }
        }

        public void Dispose()
        {
            RemoveEvents();
            _model.Dispose();
        }

        private void ShowException(Exception ex, string caption = @"Fehler")
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }

        private void DataPresenterBase_OnCellUpdated(object sender, CellUpdatedEventArgs e)
        {
            try
            {
                // Every updated cell triggers an immediate save of the Umlageschlüssel, and a
                // failure is shown under "Schlüsselname speichern" instead of thrown.
                _model.SaveUmlageschlüssel();
            }
            catch (Exception ex)
            {
                ShowException(ex, @"Schlüsselname speichern");
            }
        }
    }
}
