/*
 * Dashboard panel listing payment orders, backed by a view model that the constructor creates,
 * binds and refreshes. Double-clicking a selected order asks the main window, if it implements
 * IMainMenu, to call ShowZahlungsverkehr with that order's Gebäude Id. Dispose releases the view
 * model and shows any error instead of throwing.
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
    public partial class CtrlZahlaufträge : IDisposable
    {
        [NotNull] private readonly ZahlaufträgeViewModel _model;

        public CtrlZahlaufträge()
        {
            InitializeComponent();
            _model = new ZahlaufträgeViewModel();
            DataContext = _model;
            _model.Refresh();
        }

        private void Control_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Nothing happens without a selection or when the selected order has no Gebäude.
                if (_model.SelectedZahlauftrag==null) return;
                if (Global.MainWindow is IMainMenu mainMenu)
                {
                    if (_model.SelectedZahlauftrag.Gebäude != null)
                        mainMenu.ShowZahlungsverkehr(_model.SelectedZahlauftrag.Gebäude.Id, true);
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
