/*
 * Wizard dialog for an Umlagekonto, given by id or null, with nurSchlüssel passed on to the view
 * model. The view model runs the pages; the window only forwards Next and Previous clicks. The
 * view model reports back through two events: ExceptionPassiert shows an error and Fertig closes
 * the window. The handlers are attached right after the view model is created and detached on
 * Unloaded. A second instance of the same dialog can be opened modally for keys, after which this
 * one refills its key list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Lib.Annotations;
using Lib;
using Lib.Enums;
using Lib.Events;
using Lib.ViewModels;

namespace WpfControls.Forms
{
   public partial class DlgUmlagekontoassistent
   {
      [NotNull]
      private readonly UmlagekontoAssistentViewModel _model;

      public static void ShowMe(Window owner, int? umlagekontoId = null, bool nurSchlüssel = false)
      {
         var dlg = new DlgUmlagekontoassistent(umlagekontoId, nurSchlüssel) { Owner = owner };
         dlg.ShowDialog();
      }

      public DlgUmlagekontoassistent(int? umlagekontoId, bool nurSchlüssel = false)
      {
         try
         {
            Mouse.OverrideCursor = Cursors.Wait;

            InitializeComponent();
            _model = new UmlagekontoAssistentViewModel(umlagekontoId, nurSchlüssel);
            // Events are hooked before the view model becomes the DataContext, so anything it
            // raises once bindings are active already reaches this window.
            AddEvents();
            DataContext = _model;
         }
         finally
         {
            Mouse.OverrideCursor = null;
         }
      }

      private void AddEvents()
      {
         // These two subscriptions must match the two removals in RemoveEvents one to one.
         _model.ExceptionPassiert += Model_ExceptionPassiert;
         _model.Fertig += Model_Fertig;
      }

      private void RemoveEvents()
      {
         _model.ExceptionPassiert -= Model_ExceptionPassiert;
         _model.Fertig -= Model_Fertig;
      }

      private void Model_Fertig(object sender, EventArgs e)
      {
         // Besides the window's own close control, this is how the wizard ends: when the view
         // model raises Fertig.
         Close();
      }

      private void Model_ExceptionPassiert(object sender, [NotNull] Lib.Events.ExceptionEventArgs e)
      {
         // Errors raised inside the view model, rather than thrown to the caller, arrive here and
         // are shown with this window as owner. The wizard stays open.
         ShowException(e.Exception, "Fehler");
      }

      private void NextPage(object sender, RoutedEventArgs e)
      {
         try
         {
            // An exception from navigation is caught and shown; the dialog stays on whatever page
            // the view model is on.
            _model.NextPage();
         }
         catch (Exception ex)
         {
            ShowException(ex, "Fehler");
         }
      }

      private void PreviousPage(object sender, RoutedEventArgs e)
      {
         try
         {
            _model.PreviousPage();
         }
         catch (Exception ex)
         {
            ShowException(ex, "Fehler");
         }
      }

      private void DlgUmlagekontoassistent_OnUnloaded(object sender, RoutedEventArgs e)
      {
         // Unloaded detaches both view-model handlers added in AddEvents.
         RemoveEvents();
      }

      private void BtnNeueSchlüssel(object sender, RoutedEventArgs e)
      {
         try
         {
            // Opens a nested instance for the current Umlagekonto id with nurSchlüssel true, modal
            // over this window. After it closes, RefillUmlageschlüssel reloads the keys so this
            // page reflects changes made there.
            var dlg = new DlgUmlagekontoassistent(_model.GetUmlagekontoId(), true) { Owner = this };
            dlg.ShowDialog();
            _model.RefillUmlageschlüssel();
         }
         catch (Exception ex)
         {
            ShowException(ex, "Fehler");
         }
      }

      private void ShowHelp()
      {
         Hilfe.Show(HilfeId.AssistentUmlagekonto);
      }

      private void DlgUmlagekontoassistent_OnKeyDown(object sender, [NotNull] System.Windows.Input.KeyEventArgs e)
      {
         if (e.Key == System.Windows.Input.Key.F1)
         {
            e.Handled = true;
            ShowHelp();
         }
      }

      private void ShowException(Exception ex, string header = "Fehler")
      {
         WpfElements.MessageBoxEx.ShowException(this, ex, header);
      }
   }
}
