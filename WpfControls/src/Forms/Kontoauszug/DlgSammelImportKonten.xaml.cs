/*
 * Lets the user edit the global bank accounts that have Onlinebanking and IstSepaFähig set, and
 * saves those that changed. ShowMe first asks MyViewModel.GetKonten for these accounts; if there
 * are none, it shows a message instead of the dialog. The view model loads the same list into
 * Bankkonten. The OK button writes changed accounts back through BankkontenManager before closing,
 * and cancel closes without saving.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Lib;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using WpfElements;

namespace WpfControls.Forms.Kontoauszug
{
  public partial class DlgSammelImportKonten
  {
    #region Fields

    private readonly MyViewModel _model;

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns true only when no account qualifies, mitFrage is set and the user answers Yes. Every
    /// other path returns false, including the one that shows the dialog.
    /// </summary>
    public static bool ShowMe(Window owner, bool mitFrage = false)
    {
      var kontenFähig = MyViewModel.GetKonten();
      if (kontenFähig.Count == 0)
      {
        var msg = "Es sind keine HBCI-fähigen Bankkonten vorhanden." +
                Environment.NewLine + "Sie müssen zunächst Bankkonten als HBCI-fähig definieren.";

        if (mitFrage)
        {
          msg += Environment.NewLine + Environment.NewLine + "Möchten Sie Bankkonten als HBCI-fähig definieren ?";
          var result = MessageBoxEx.Show(owner, msg, "Sammelimport",
                                        MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes;
          return result;
        }

        MessageBoxEx.Show(owner, msg, "Sammelimport", MessageBoxButton.OK, MessageBoxImage.Asterisk);
      }
      else
      {
        var dlg = new DlgSammelImportKonten { Owner = owner };
        dlg.ShowDialog();
      }

      return false;
    }

    #endregion

    #region Constructors

    public DlgSammelImportKonten()
    {
      InitializeComponent();

      SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();

      _model = new MyViewModel();
      DataContext = _model;
    }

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
        // If saving throws, the dialog stays open and shows the error.
        _model.SaveChanges();
        Close();
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    #endregion

    #region Help/Exception

    private void ShowHelp()
    {
      Hilfe.Show(HilfeId.ZahlungenKontoauszug);
    }

    private void DlgSammelImportKonten_OnKeyDown(object sender, [NotNull] KeyEventArgs e)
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

    #region MyViewModel

    public class MyViewModel : BaseViewModel
    {
      #region Fields

      /// <summary>
      /// Taken from Global.Database, the same database that GetKonten reads.
      /// </summary>
      private readonly Database _database;
      private ObservableCollection<Bankkonto> _bankkonten;

      #endregion

      #region Public Methods

      /// <summary>
      /// Null entries drop out, and the result is sorted by the accounts' own ordering. Used both
      /// to decide whether the dialog opens and to fill it.
      /// </summary>
      public static List<Bankkonto> GetKonten()
      {
        var manager = new BankkontenManager(Global.Database);
        var kontenFähig = manager.SelectGlobale().FindAll(x => x != null && x.Onlinebanking && x.IstSepaFähig);
        kontenFähig.Sort();

        return kontenFähig;
      }

      public void SaveChanges()
      {
        // Only accounts whose EditState is not Unchanged are sent, in a single Update call; if
        // nothing changed, the database is not touched.
        var changed = _bankkonten.ToList().FindAll(x => x is { EditState: not EditState.Unchanged });
        if (changed.Count > 0)
        {
          var manager = new BankkontenManager(_database);
          manager.Update(changed);
        }
      }

      #endregion

      #region Constructors

      public MyViewModel()
      {
        _database = Global.Database;

        Bankkonten = new ObservableCollection<Bankkonto>(GetKonten());
      }

      #endregion

      #region Properties

      public ObservableCollection<Bankkonto> Bankkonten
      {
        get { return _bankkonten; }
        set
        {
          if (Equals(value, _bankkonten)) return;
          _bankkonten = value;
          OnPropertyChanged("Bankkonten");
        }
      }
      #endregion
    }

    #endregion
  }
}
