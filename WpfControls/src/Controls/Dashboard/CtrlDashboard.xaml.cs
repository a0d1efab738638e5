/*
 * Hosts the dashboard's child panels, forwards data loading to the evaluation panel and disposes
 * the panels together. F1 opens the dashboard help page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lib;
using Lib.Enums;
using Lib.Interfaces;
using Lib.Tasks;
using Lib.Annotations;
using WpfElements;
using MessageBox = WpfElements.MessageBoxEx;

namespace WpfControls.Controls.Dashboard
{
    public partial class CtrlDashboard : IDisposable
    {
        public CtrlDashboard()
        {
            InitializeComponent();
            AddEvents();
        }


        /// <summary>
        /// Only CtrlBwAuswertung is loaded here. CtrlOffenePosten, CtrlZahlaufträge and
        /// CtrlExterneInhalte call Refresh on their view models in their own constructors.
        /// </summary>
        public void LoadData()
        {
            CtrlBwAuswertung?.LoadData();
        }



        public void Dispose()
        {
            // If one Dispose call throws, the panels after it are skipped, and the error is shown
            // in a message box instead of being rethrown.
            try
            {
                CtrlBwAuswertung?.Dispose();
                CtrlOffenePosten?.Dispose();
                CtrlZahlaufträge?.Dispose();
                CtrlBanksalden?.Dispose();
                CtrlExterneInhalte?.Dispose();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Fehler");
            }
        }






        private void AddEvents()
        {
        }

        private void ShowHelp()
        {
            Hilfe.Show(HilfeId.CockpitDashboard);
        }




        private void CtrlDashboard_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            // Marking the event handled stops the F1 key from being routed further after the help
            // is shown.
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }



        private void ShowException(Exception ex, string caption = "Fehler")
        {
            MessageBox.ShowException(Window.GetWindow(this), ex, caption);
        }
    }
}
