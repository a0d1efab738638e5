/*
 * Dashboard panel listing open items per Gebäude. The constructor creates the view model, binds it
 * and refreshes it, with log lines around that work. Double-clicking a row that has a Gebäude
 * opens that building's bookings through the main window. Dispose releases the view model, and
 * errors in both handlers are shown in a message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lib.Interfaces;
using Lib.ViewModels.frmDashboard;
using WpfElements;
using Lib.Annotations;
using Lib;
using Lib.Tasks;
using Lib.ViewModels;
using MessageBox = WpfElements.MessageBoxEx;

namespace WpfControls.Controls.Dashboard
{
    public partial class CtrlOffenePosten : IDisposable
    {
        [NotNull] private readonly OffenePostenViewModel _model;

        public CtrlOffenePosten()
        {
            Logger.Log("CtrlOffenePosten.Constructor()");
            // IndentLevel is raised for the constructor's work and lowered before the closing log
            // line, so log output written during construction appears indented.
            Logger.IndentLevel++;
            InitializeComponent();
            _model = new OffenePostenViewModel();
            DataContext = _model;
            _model.Refresh();
            Logger.IndentLevel--;
            Logger.Log("CtrlOffenePosten.Constructor()-Finisch");
        }

        private void DataGrid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (_model.SelectedGebäude==null) return;
                // Navigation needs the main window to implement IMainMenu. Otherwise the
                // double-click does nothing.
                if (Global.MainWindow is IMainMenu mainMenu)
                {
                    if (_model.SelectedGebäude?.Gebäude != null)
                        mainMenu.ShowBuchungen(true, _model.SelectedGebäude.Gebäude.Id);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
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

        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBox.ShowException(Window.GetWindow(this), ex, caption);
        }
    }
}
