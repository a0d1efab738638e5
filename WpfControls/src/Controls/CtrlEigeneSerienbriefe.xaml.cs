/*
 * Lists the user's own serial-letter templates from DlgEigeneSerienbriefeViewModel and lets the
 * user create, duplicate, edit, delete, print or design them. Creating, duplicating and editing
 * all open DlgEigeneSerienbrief. A positive id returned from that dialog is selected in the model
 * and opened straight away in design mode through CreateReport. The model reports errors and
 * yes/no/cancel questions through events, and this control turns them into message boxes. Closing
 * is delegated: the control only raises CloseClick, and the parent form carries out the close.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Selection;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.Extensions;
using Lib.Interfaces;
using Lib.Model.Serienbirefe;
using Lib.ViewModels.Serienbriefe;
using WpfControls.Forms.Serienbriefe;
using WpfControls.Helpers;
using WpfElements;

namespace WpfControls.Controls
{
    public partial class CtrlEigeneSerienbriefe : IEditableData, IDisposable
    {
        /// <summary>
        /// Set once in the constructor, together with its two event subscriptions, and used by
        /// every handler below.
        /// </summary>
        [NotNull] private readonly DlgEigeneSerienbriefeViewModel _model;

        public EventHandler<EventArgs> CloseClick;
        public CtrlEigeneSerienbriefe()
        {
            try
            {
                // The wait cursor covers the XAML load and the creation of the view model, and the
                // finally block clears it even when either of them throws.
                Mouse.OverrideCursor = Cursors.Wait;

                InitializeComponent();

                _model = new DlgEigeneSerienbriefeViewModel();
                _model.ExceptionPassiert += Model_ExceptionPassiert;
                _model.FrageMessage += Model_FrageMessage;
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
                // An error while disposing the model is shown instead of thrown, so Dispose does
                // not throw from here.
                _model.Dispose();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        public bool DataChanged()
        {
            return _model.DataChanged();
        }

        public bool CanClose()
        {
            // Stays false unless SaveData completes, so a failed save both shows the error and
            // keeps the control open.
            var res = false;
            try
            {
                // Focus is moved onto the close button before saving, so the save runs after focus
                // has left whatever editor in the grid held it.
                FocusManager.SetFocusedElement(this, BtnClose);
                _model.SaveData();
                res = true;
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            return res;
        }

        public void Close()
        {
            try
            {
                // The close only goes ahead when the save succeeded; CanClose has already shown
                // any save error.
                if (CanClose())
                {
                    // an übergeordnete Form weitergeben.
                    // dort wird die Close-Methode sowie der Event-Handler aufgerufen
                    CloseClick?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        public bool SaveData()
        {
            var res = false;
            try
            {
                FocusManager.SetFocusedElement(this, BtnClose);
                _model.SaveData();
                res = true;
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            return res;
        }

        /// <summary>
        /// Unlike Close, this raises CloseClick without saving first.
        /// </summary>
        public void CloseOhneFrage()
        {
            // an übergeordnete Form weitergeben.
            // dort wird die Close-Methode sowie der Event-Handler aufgerufen
            CloseClick?.Invoke(this, EventArgs.Empty);
        }

        public string Text => "Eigene Briefvorlagen";

        private void Model_FrageMessage(object sender, [NotNull] FrageEventArgs e)
        {
            var res = MessageBoxEx.Show(Window.GetWindow(this), e.Message, e.Header, MessageBoxButton.YesNoCancel, MessageBoxImage.Question,
                MessageBoxResult.None, null, null);
            // The pressed button goes back through the event args as the int value of its
            // MessageBoxResult, for example Yes as 6, No as 7 and Cancel as 2.
            e.IntResult = (int)res;
        }

        private void Model_ExceptionPassiert(object sender, [NotNull] ExceptionEventArgs e)
        {
            ShowException(e.Exception);
        }

        /// <summary>
        /// The close button raises CloseClick directly and does not call SaveData here.
        /// </summary>
        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // an übergeordnete Form weitergeben.
                // dort wird die Close-Methode sowie der Event-Handler aufgerufen
                CloseClick?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void FilterZurücksetzen(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.EmptyFilter();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void BtnNeu_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenNewSerienbrief(null);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Neue Vorlage");
            }
        }

        private void BtnLöschen(object sender, RoutedEventArgs e)
        {
            try
            {
                _model.Löschen();
            }
            catch (Exception ex)
            {
                ShowException(ex, "Vorlage löschen");
            }
        }

        private void BtnDuplizieren(object sender, RoutedEventArgs e)
        {
            try
            {
                // These three checks run in order, and the first one that fails stops the
                // duplicate with its own message: no template selected, template file missing on
                // disk, or template not registered.
                if (_model.Vorlage == null)
                {
                    throw new ApplicationException("Wählen Sie bitte eine Vorlage zum Duplizieren!");
                }
                // Wurde die Vorlage bereits als Datei auf eine Festpaltte gespeichert?
                var o = _model.Vorlage.Original;
                if (!o.DateiVorhanden)
                {
                    throw new ApplicationException(string.Format("Bei der Vorlage '{0}' die Datei '{1}' ist nicht vorhanden!", o, o.Dateiname));
                }
                if (!o.RegistrierungVorhanden)
                {
                    throw new ApplicationException(string.Format("Die Vorlage '{0}' ist noch nicht registriert (grün)!", o));
                }

                // The selected template's Original is passed as the source for the new template;
                // BtnNeu passes null instead.
                OpenNewSerienbrief(o);
            }
            catch (Exception ex)
            {
                ShowException(ex, "Vorlage duplizieren");
            }
        }

        private void OpenNewSerienbrief(Vorlage vorlage)
        {
            if (_model is null)
                throw new NullReferenceException(@"_model");
            // New and duplicate pass true as the last argument, while Grid_DoubleClick passes
            // false when it edits an existing template.
            var result = DlgEigeneSerienbrief.ShowMe(Window.GetWindow(this), _model.Database, vorlage, true);
            // Only a positive int result goes on; null, an object that is not an int, 0 or a
            // negative number leave the list as it is. For a result of 17, the model selects
            // template 17 and opens it in design mode. If SelectVorlage returns false, an
            // exception naming id 17 is thrown instead.
            if (result is int id && id > 0)
            {
                var b = _model.SelectVorlage(id);
                if (!b)
                    throw new ApplicationException(string.Format("Vorlage mit Id={0} existiert nicht!", id));

                CreateReport(true);
            }
        }

        private void Drucken(object sender, RoutedEventArgs e)
        {
            try
            {
                CreateReport(false);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void Design_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                CreateReport(true);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void CreateReport(bool design)
        {
            // The wait cursor is set before the try, so the finally resets it in every case,
            // including when no template is selected.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (_model.Vorlage == null)
                {
                    throw new ApplicationException("Wählen Sie bitte eine Vorlage!");
                }
                // Drucken passes false here, while Design_OnClick and the dialog flows pass true.
                SerienbriefeHelper.ProcessSerienbrief(Window.GetWindow(this), _model.Vorlage.Original, design);
            }
            catch (Exception ex)
            {
                // Exceptions are shown here under the caption "Report erstellen", so they never
                // reach the try blocks of Drucken, Design_OnClick or the dialog callers.
                ShowException(ex, "Report erstellen");
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Grid_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double-click on the grid edits the selected template; with nothing selected,
                // the message is shown and no dialog opens.
                if (_model.Vorlage == null)
                {
                    throw new ApplicationException("Wählen Sie bitte eine Vorlage zum Bearbeiten !");
                }
                var result = DlgEigeneSerienbrief.ShowMe(Window.GetWindow(this), _model.Database, _model.Vorlage.Original, false);
                // Same result handling as OpenNewSerienbrief: a positive id is selected again and
                // opened in design mode.
                if (result is int id && id > 0)
                {
                    var b = _model.SelectVorlage(id);
                    if (!b)
                        throw new ApplicationException(string.Format("Vorlage mit Id={0} existiert nicht!", id));

                    CreateReport(true);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex, "Vorlage bearbeiten");
            }
        }

        private void BtnHilfe_OnClick(object sender, RoutedEventArgs e)
        {
            ShowHelp();
        }

        public void ShowHelp()
        {
            Hilfe.Show(HilfeId.Serienbriefe);
        }

        private void UserControl_PreviewKeyDown(object sender, [NotNull] KeyEventArgs e)
        {
            // Marking F1 as handled in the preview phase keeps the normal KeyDown handlers of
            // child controls from processing it as well.
            if (e.Key == Key.F1)
            {
                e.Handled = true;
                ShowHelp();
            }
        }

        private void ShowException(Exception ex, string caption = @"Fehler")
        {
            MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
        }
    }
}
