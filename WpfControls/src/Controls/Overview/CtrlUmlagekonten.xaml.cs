/*
 * Shows the Umlagekonten overview grid, backed by an UmlagekontenViewModel that serves as the
 * DataContext. Ribbon buttons and grid double-clicks go through Menü_Click, Edit and Delete, which
 * fetch the selected object from the view model. Buildings are handed to the main window's
 * IMainMenu, and Umlagekonten are opened there too. Umlagekonten are deleted through an
 * UmlagekontenHelper, whose question and info events this control answers with message boxes.
 * Unknown button ids fall through to the main window, F1 opens help, and the close actions raise
 * CloseClick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Ribbon;
using Lib;
using Lib.Enums;
using Lib.Events;
using Lib.Helpers;
using Lib.Interfaces;
using Lib.Model;
using Lib.Tasks;
using Lib.ViewModels.DataOverview;
using Lib.Annotations;
using WpfControls.Helpers;
using WpfElements;

namespace WpfControls.Controls.Overview
{
  /// <summary>
  /// Interaktionslogik für CtrlUmlagekonten.xaml
  /// </summary>
  // ReSharper disable once RedundantExtendsListEntry
  public partial class CtrlUmlagekonten : IClickSupport, IDisposable
  {
    [NotNull]
    private readonly UmlagekontenViewModel _model;
    /// <summary>
    /// Dieses Event wird gefeuert, wenn der User auf den Schließen-Button drückt.
    /// Der Aufrufer wird damit informiert, dass dieses Control jetzt nicht mehr benötigt wird.
    /// </summary>
    public EventHandler<EventArgs> CloseClick;

    public CtrlUmlagekonten()
    {
      Mouse.OverrideCursor = Cursors.Wait;
      // If InitializeComponent or Refresh throws, the exception leaves the constructor, but the
      // finally block still resets the wait cursor.
      try
      {
        InitializeComponent();
        _model = new UmlagekontenViewModel();
        DataContext = _model;
        _model.Refresh(); // muss nach dem Binding aufgerufen werden.
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    /// <summary>
    /// Löst beim Model das OnDispose() aus und ermöglicht es somit, dem Model Aufräumarbeiten vorzunehmen
    /// und sich aus Events auszuklinken.
    /// </summary>
    public void Dispose()
    {
      // Unlike the click handlers, this does not catch exceptions from the model's disposal, so
      // they reach the caller.
      _model.Dispose();
    }

    public void SetMenü(RibbonTabItem tab)
    {
      MyRibbon?.SetRibbon(tab);
    }

    public void AktivateMenü(bool aktivate)
    {
      _model.RibbonVisible = aktivate;
    }

    public void Menü_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Only ButtonTool senders are handled; other senders are ignored. An unmatched id goes to
        // the main window only if it implements IClickSupport; otherwise nothing happens.
        if (sender is ButtonTool button)
          switch (button.Id)
          {
            case @"Schließen":
              CloseClick?.Invoke(this, EventArgs.Empty);
              break;
            case @"Delete":
              Delete();
              // Nachher das Tree aktivieren, damit es die Focus-Rahmen (WinXP-Style-Action zeigt) und das Keyboard
              // verfügbar ist.
              VisualHelper.ActivatePane(this);
              break;
            case @"Edit":
              Edit();
              break;
            default:
              (Global.MainWindow as IClickSupport)?.Menü_Click(sender, e);
              break;
          }
      }
      catch (Exception ex)
      {
        // Errors from Delete or Edit are shown in a message box captioned "Fehler" and are not
        // rethrown.
        ShowException(ex);
      }
    }

    private void Delete()
    {
      // The selection may be null or of another type; then both branches are skipped. If the main
      // window is not an IMainMenu, nothing is deleted, not even an Umlagekonto.
      var obj = GetSelectedGebäudeOderUmlagekonto();
      if (Global.MainWindow is IMainMenu menu)
      {
        if (obj is Gebäude gebäude)
        {
          // A Gebäude whose Id is 0 is not passed on to the main window.
          if (gebäude.Id != 0)
            menu.DeleteGebäude(gebäude.Id);
        }
        else if (obj is Umlagekonto umlagekonto)
        {
          var helper = new UmlagekontenHelper(Global.Database);
          // The handlers are attached before DeleteUmlagekonto runs, so any question or info
          // raised during the deletion gets a dialog. A fresh helper is created per call, so
          // subscriptions never pile up.
          helper.InfoMessage += Helper_InfoMessage;
          helper.FrageMessage += Helper_FrageMessage;
          helper.DeleteUmlagekonto(umlagekonto.Id);
        }
      }
    }

    private Window GetOwner()
    {
      // This falls back to the main window as owner when the control is not hosted in a window.
      return Window.GetWindow(this) ?? (Window)Global.MainWindow;
    }

    private void Helper_FrageMessage(object sender, [NotNull] FrageEventArgs e)
    {
      var result = MessageBoxEx.Show(GetOwner(), e.Message, e.Header, MessageBoxButton.YesNo, MessageBoxImage.Question);

      // The cast keeps the numeric value, so the helper reads Yes or No correctly only while both
      // enums use the same numbers for them.
      e.Result = (Lib.Enums.MessageboxResult)result;
    }

    private void Helper_InfoMessage(object sender, [NotNull] InfomessageEventArgs e)
    {
      MessageBoxEx.Show(GetOwner(), e.Message, e.Header, MessageBoxButton.OK, MessageBoxImage.Asterisk);
    }

    private void Edit()
    {
      var obj = GetSelectedGebäudeOderUmlagekonto();
      EditObjekt(obj);
    }

    private void EditObjekt(object obj)
    {
      // An empty selection is ignored, so a double-click on nothing does nothing.
      if (obj == null)
        return;
      if (Global.MainWindow is IMainMenu menu)
      {
        if (obj is Gebäude gebäude)
        {
          if (gebäude.Id != 0)
            menu.ShowGebäude(gebäude.Id);
        }
        else if (obj is Umlagekonto umlagekonto)
          menu.ShowUmlagekonto(umlagekonto.Id);
      }
    }


    private void DataGrid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      try
      {
        Edit();
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    public object GetSelectedGebäudeOderUmlagekonto()
    {
      if (_model == null) throw new NullReferenceException("_model");
      return _model.GetSelectedGebäudeOderUmlagekonto();
    }

    #region Eventhandler vom Schliessen- und Export-Button

    private void BtnExport_OnClick(object sender, RoutedEventArgs e)
    {
      try
      {
        ExcelExportHelper.ExportGrid(DataGrid);
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    /// <summary>
    /// Wenn der CloseClick gefeuert wird, kann der aufrufende Fenster-Container dieses Control
    /// als nicht benötigt ansehen und schliessen.
    /// </summary>
    private void BtnClose_OnClick(object sender, RoutedEventArgs e)
    {
      try
      {
        CloseClick?.Invoke(this, EventArgs.Empty);
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    #endregion

    // Lokale Methoden
    private void ShowException(Exception ex, string caption = "Fehler")
    {
      MessageBoxEx.ShowException(Window.GetWindow(this), ex, caption);
    }

    private void ShowHelp()
    {
      Hilfe.Show(HilfeId.Umlagekonten);
    }

    private void CtrlUmlagekonten_OnKeyUp(object sender, KeyEventArgs e)
    {
      // Help is handled on KeyUp, and marking the event handled stops it from routing further.
      if (e.Key != Key.F1)
        return;

      e.Handled = true;
      ShowHelp();
    }
  }

}
