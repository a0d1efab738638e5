/*
 * Lets the user choose which Sammelimport items to import and hands them back to the caller.
 * GetSammelimportItems shows the dialog modally and returns Result, which only the OK button sets,
 * so closing or cancelling returns null. SammelImportViewModel supplies the items from the given
 * database and the optional Bankkonto.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Model;
using Lib.Parameters;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms.Kontoauszug
{
  public partial class DlgSammelImport : Window
  {
    #region Fields

    [NotNull]
    private readonly SammelImportViewModel _model;

    #endregion

    #region Public Methods

    public static List<SammelimportItem> GetSammelimportItems(Window owner, Database database,
                                                              Bankkonto bankkonto = null)
    {
      var dlg = new DlgSammelImport(database, bankkonto) { Owner = owner };
      dlg.ShowDialog();

      return dlg.Result;
    }

    #endregion

    #region Constructors

    public DlgSammelImport(Database database, Bankkonto bankkonto)
    {
      InitializeComponent();

      SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();

      _model = new SammelImportViewModel(database, bankkonto);
      DataContext = _model;

      // Clears any override cursor so the dialog appears with the normal pointer.
      Mouse.OverrideCursor = null;
    }

    #endregion

    #region Properties

    public List<SammelimportItem> Result { get; private set; }

    #endregion

    #region Event-Handling

    private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void BtnOk_OnClick(object sender, RoutedEventArgs e)
    {
      try
      {
        // Only non-null items with Import set are returned; the list can be empty if none is
        // ticked.
        Result = _model.Daten.FindAll(x => x != null && x.Import);
        Close();
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    private void DlgSammelImport_OnLoaded(object sender, RoutedEventArgs e)
    {
    }

    #endregion

    #region Help/Exception

    private void ShowHelp()
    {
      Hilfe.Show(HilfeId.ZahlungenKontoauszug);
    }

    /// <summary>
    /// F1 opens the ZahlungenKontoauszug help topic and is marked handled.
    /// </summary>
    private void DlgSammelImport_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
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
    #endregion
  }
}
