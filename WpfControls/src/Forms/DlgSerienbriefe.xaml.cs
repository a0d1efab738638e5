/*
 * Lets the user pick addresses for a serial letter, or export them to Outlook, with the selection
 * kept in DlgSerienbriefeViewModel. GetSelektierteAdressen returns the Parameter stored by the OK
 * click, or null after Cancel. AdressenNachOutliookExportieren opens the same dialog with type 0
 * and ignores the result. OK refuses an empty selection and keeps the window open. When the view
 * model is in export mode, OK writes each address to Outlook before closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Lib;
using Lib.ViewModels.dlgSerienbrief;
using Lib.Wrapper;

using WpfElements;

namespace WpfControls.Forms
{
  /// <summary>
  /// Auswahl der Adressen für den Serienbrief
  /// </summary>
  public partial class DlgSerienbriefe : BaseWindow
  {
    private readonly DlgSerienbriefeViewModel _model;
    /// <summary>
    /// Public so the static helpers can read it after ShowDialog; it stays null unless OK was
    /// clicked.
    /// </summary>
    public SelectParameter Parameter;

    public static SelectParameter GetSelektierteAdressen(Window owner, int serienbriefTyp)
    {
      var dlg = new DlgSerienbriefe(serienbriefTyp) { Owner = owner };
      dlg.ShowDialog();
      return dlg.Parameter;
    }

    public static void AdressenNachOutliookExportieren(Window owner)
    {
      var dlg = new DlgSerienbriefe(0) { Owner = owner };
      dlg.ShowDialog();
    }

    public DlgSerienbriefe(int serienbriefTyp)
    {
      Mouse.OverrideCursor = Cursors.Wait;
      try
      {
        InitializeComponent();

        this.SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();

        _model = new DlgSerienbriefeViewModel(serienbriefTyp);
        DataContext = _model;
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    private void BtnAlleAuswählen_OnClick(object sender, RoutedEventArgs e)
    {
      try
      {
        _model.SelectAll();
      }
      catch (Exception ex)
      {
        ShowException(ex, "Alle auswählen");
      }
    }

    private void BtnAuswahlUmkehren_OnClick(object sender, RoutedEventArgs e)
    {
      Mouse.OverrideCursor = Cursors.Wait;
      try
      {
        _model.SelectRevert();
      }
      catch (Exception ex)
      {
        ShowException(ex, "Auswahl umkehren");
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    /// <summary>
    /// Parameter is stored before the empty check, so it already holds the current selection while
    /// the warning is shown. An exception from GetParameter or from the export is shown and skips
    /// Close, leaving the dialog open.
    /// </summary>
    private void BtnOk_OnClick(object sender, RoutedEventArgs e)
    {
      var closeWindow = true;
      try
      {
        Parameter = _model.GetParameter();
        if (Parameter.Adressen.Count == 0)
        {
          MessageBoxEx.Show(this, "Bitte wählen Sie mindestens eine Adresse aus!", "Keine Adresse gewählt", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None);
          closeWindow = false;
        }
        else
        {
          if (_model.ExportModus)
          {
            ExportOutlook(Parameter.Adressen);
          }
        }
        if(closeWindow)Close();
      }
      catch (Exception ex)
      {
        ShowException(ex, "Fehler");
      }
    }

    /// <summary>
    /// Null entries are skipped, and each remaining address is passed with both of its sets of
    /// street, postcode, town, phone, mobile, fax, mail and web fields. The using block disposes
    /// the automation object on success and on failure. Any error is rethrown as an
    /// ApplicationException carrying the original message, which BtnOk_OnClick then displays.
    /// </summary>
    private void ExportOutlook(List<Lib.Model.Adresse> adressen)
    {
      using (var outlook = new OutlookAutomation())
      {
        try
        {
          foreach (var adresse in adressen.Where(x => x != null))
          {
            outlook.AddContact(adresse.Firma, adresse.Vorname, adresse.Nachname, adresse.Strasse1, adresse.Plz1, adresse.Ort1, adresse.Telefon1,
              adresse.Mobil1, adresse.Telefax1, adresse.Email1, adresse.Web1, adresse.Strasse2, adresse.Plz2, adresse.Ort2, adresse.Telefon2,
              adresse.Mobil2, adresse.Telefax2, adresse.Email2, adresse.Web2);
          }

          MessageBoxEx.Show(this, "Die gewählten Adressen wurden erfolgreich exportiert!", "Outlook Export", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
        }
        catch (Exception e)
        {
          var msg = string.Format("Beim Zugriff auf Outlook ist ein Fehler aufgetreten: \n\n{0}", e.Message);
          throw new ApplicationException(msg);
        }
      }
    }

    private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
    {
      Parameter = null;
      Close();
    }

    private void ShowHelp()
    {
      Hilfe.Show(Lib.Enums.HilfeId.SerienbriefeBasis);
    }

    private void DlgSerienbriefe_OnKeyDown(object sender, KeyEventArgs e)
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
