/*
 * Hosts a BuchungsvorschriftViewModel as its DataContext and turns the model's requests into
 * message boxes. Callers fill the model through one of the two FillRule overloads. The buttons add
 * or remove Verteilung rows and save, and grid summary changes reach the model as a new sum. The
 * model's Beabsichtigt question and ExceptionPassiert events are subscribed in the constructor and
 * unsubscribed only when a close actually goes ahead. Closing with changed data offers to save,
 * and a failed save keeps the window open.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Lib;
using Lib.Annotations;
using Lib.Enums;
using Lib.Events;
using Lib.Model;
using Lib.ViewModels;
using WpfElements;
using WpfControls.Elements;

namespace WpfControls.Forms.Kontoauszug
{
  /// <summary>
  /// Interaktionslogik für DlgBuchungsregel.xaml
  /// </summary>
  public partial class DlgBuchungsregel
  {
    [NotNull] private readonly BuchungsvorschriftViewModel _model;

    public DlgBuchungsregel(int? gebäudeId = null)
    {
      InitializeComponent();
      SourceInitialized += delegate { this.HideMinimizeAndMaximizeButtons(); };

      // gebäudeId is handed to the view model unchanged, including the default null.
      _model = new BuchungsvorschriftViewModel(gebäudeId);
      AddEvents();
      DataContext = _model;
    }

    public void FillRule([NotNull] Buchungsregel buchungsregel)
    {
      _model.FillRule(buchungsregel);
    }

    public void FillRule([NotNull] KontoauszugPosition position)
    {
      _model.FillRuleAusKontoauszug(position);
    }

    private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void BtnAdd_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        BuchungsvorschriftViewModel.MyZiel mzItem = _model.AddVerteilung();
        // AddVerteilung returns the row it created, so the grid can open exactly that row for
        // editing.
        MyGrid.SetEditMode(mzItem);
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    private void BtnDelete_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        _model.DeleteVerteilung();
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    private void BtnOK_OnClick(object sender, RoutedEventArgs e)
    {
      try
      {
        _model.Speichern();
        // Reached only if Speichern did not throw, so a failed save leaves the dialog open with
        // its input intact.
        Close();
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    /// <summary>
    /// Returns false instead of rethrowing, which lets the closing handler decide whether to
    /// cancel.
    /// </summary>
    private bool DatenSpeichern()
    {
      bool ret = false;
      try
      {
        _model.Speichern();
        ret = true;
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }

      return ret;
    }

    private void DlgBuchungsregel_OnClosing(object sender, [NotNull] CancelEventArgs e)
    {
      try
      {
        if (_model.DataChanged())
        {
          string msg = "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?";
          if (MessageBoxEx.Show(this, msg, "Anreden speichern", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
          {
            // A failed save sets Cancel and keeps the window open. Answering No closes without
            // saving.
            e.Cancel = !DatenSpeichern();
          }
        }

        // After a cancelled close the window stays open, so the handlers must stay attached.
        if (!e.Cancel)
        {
          RemoveEvents();
        }
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
      Logger.WriteLogs();
    }

    private void AddEvents()
    {
      _model.Beabsichtigt += _model_Beabsichtigt;
      _model.ExceptionPassiert += _model_ExceptionPassiert;
    }

    private void RemoveEvents()
    {
      _model.Beabsichtigt -= _model_Beabsichtigt;
      _model.ExceptionPassiert -= _model_ExceptionPassiert;
    }

    private void _model_ExceptionPassiert(object sender, [NotNull] ExceptionEventArgs e)
    {
      ShowException(e.Exception);
    }

    private void _model_Beabsichtigt(object sender, [NotNull] FrageEventArgs e)
    {
      // The chosen MessageBoxResult is cast to int and written back into the event args for the
      // view model to read.
      e.IntResult = (int)MessageBoxEx.Show(this, e.Message, "Bitte überprüfen Sie Ihre Eingabe.", MessageBoxButton.YesNo,
        MessageBoxImage.Question, MessageBoxResult.None, null, null);
    }

    private void MyGrid_OnSummaryResultChanged(object sender, [NotNull] SummaryResultChangedEventArgs e)
    {
      try
      {
        object val = e.SummaryResult?.Value;
        // A null summary result fails the pattern match and is ignored. Any IConvertible value,
        // such as a decimal total of 12.5, is passed on as the double 12.5.
        if (val is IConvertible dbl)
        {
          _model.NeueSumme((double)dbl.ToDouble(null));
        }
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    private void ShowHelp()
    {
      Hilfe.Show(HilfeId.BuchenVorschrift);
    }

    private void DlgBuchungsregel_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
    {
      if (e.Key == Key.F1)
      {
        e.Handled = true;
        ShowHelp();
      }
    }

    private void ShowException(Exception ex, string header = "Fehler")
    {
      MessageBoxEx.ShowException(this, ex, header);
    }
  }
}
