/*
 * A print panel that binds its own DruckViewModel as DataContext and leaves the printing itself to
 * whoever subscribes to Drucken. Ini has to be called to give the model its report name and the
 * label for the cancel button. Cancelling closes the window that hosts the panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lib.Annotations;
using Lib.Events;
using Lib.ViewModels.Druck;
using WpfElements;

namespace WpfControls.Controls
{
    public partial class CtrlDrucken 
    {
        [NotNull]
        private readonly DruckViewModel _model;

        public EventHandler<EventArgs> Drucken;
        
        public CtrlDrucken()
        {
            InitializeComponent();

            _model = new DruckViewModel();
            DataContext = _model;
        }

        public void Ini(string reportName, string abbrechenText = "Abbrechen")
        {
            _model.Ini(reportName, abbrechenText);
        }

        [NotNull]
        public DruckViewModel Model => _model;

        private void BtnDrucken_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // An exception thrown by a subscriber is caught here and shown in a message box,
                // so it does not escape the click handler.
                Drucken?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
        {
            // When the control is not hosted in a window, GetWindow returns null and the click
            // does nothing.
            var window = Window.GetWindow(this);
            window?.Close();
        }

        private void ShowException(Exception ex, string caption = @"Fehler")
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }
    }
}
