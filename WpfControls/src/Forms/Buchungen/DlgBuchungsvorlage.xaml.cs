/*
 * Provides a modal dialog for editing a booking template and splitting its amount across
 * allocation accounts, with the nested view model holding all of the state. The constructor loads
 * the buildings, bank accounts, template and distributions, and choosing a building reloads the
 * allocation accounts that new rows can use. The window forwards the grid's summary total, its
 * button clicks and the closing event into the view model. Saving validates first and then writes
 * the template and every changed or removed distribution in one transaction. Closing without a
 * save asks whether to save changed data, and a failed save keeps the window open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter.Events;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using Lib.ViewModels.frmBuchungen;
using WpfControls.Elements;
using WpfElements;

namespace WpfControls.Forms.Buchungen
{
  public partial class DlgBuchungsvorlage
  {
    private readonly MyViewModel _model;
    /// <summary>
    /// Set only after a save from the OK button, so the closing handler skips its save prompt.
    /// </summary>
    private bool _gespeichert;

    #region Internal Methods

    /// <summary>
    /// Blocks until the dialog closes; any save happens inside the dialog itself.
    /// </summary>
    public static void ShowMe(Window owner, Buchungsvorlage buchungsvorlage)
    {
      var frm = new DlgBuchungsvorlage(buchungsvorlage) {Owner = owner};
      frm.ShowDialog();
    }

    public DlgBuchungsvorlage(Buchungsvorlage buchungsvorlage)
    {
      try
      {
        // The wait cursor covers the view model's database loads, and the finally block restores
        // the cursor even if construction throws.
        Mouse.OverrideCursor = Cursors.Wait;
        InitializeComponent();

        SourceInitialized += (sender, args) =>
                             {
                               this.HideMinimizeAndMaximizeButtons();
                             };

        _model = new MyViewModel(buchungsvorlage);
        _model.ExceptionPassiert += _model_ExceptionPassiert;
        this.DataContext = _model;
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    #endregion

    #region Private Methods

    void _model_ExceptionPassiert(object sender, ExceptionEventArgs e)
    {
      ShowException(e.Exception, "Fehler");
    }

    #endregion

    #region Events

    /// <summary>
    /// Receives the grid's summary total of the distribution amounts. A null or non-convertible
    /// result is ignored, so the remaining amount keeps its last value.
    /// </summary>
    private void MyGrid_OnSummaryResultChanged(object sender, SummaryResultChangedEventArgs e)
    {
      try
      {
        var value = e.SummaryResult?.Value;
        if (value is IConvertible iConvertible)
        {
          var summe = iConvertible.ToDouble(null);
          _model.NeueSumme(summe);
        }
      }
      catch (Exception exception)
      {
        ShowException(exception);
      }
    }

    private void BtnAbbrechen_OnClick(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void BtnOK_OnClick(object sender, RoutedEventArgs e)
    {
      try
      {
        _model.Speichern();
        _gespeichert = true;
        Close();
      }
      catch (Exception exception)
      {
        ShowException(exception);
      }
    }

    private void BtnAdd_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // The new row is already in the bound collection, so the grid can switch it straight into
        // edit mode.
        var vm = _model.AddVerteilung();
        MyGrid.SetEditMode(vm);
      }
      catch (Exception exception)
      {
        ShowException(exception);
      }
    }

    private void BtnDelete_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        _model.DeleteVerteilung();
      }
      catch (Exception exception)
      {
        ShowException(exception);
      }
    }

    private void DlgBuchungsvorlage_OnClosing(object sender, CancelEventArgs e)
    {
      try
      {
        // After a save from the OK button the model is no longer compared, so the prompt is
        // skipped.
        if (!_gespeichert)
        {
          if (_model.DataChanged())
          {
            var message = "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?";
            var result = MessageBoxEx.Show(this, message, "Anreden speichern",
                                            MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
              // Answering Yes with a failed save cancels the close so the user can correct the
              // data. Answering No closes the dialog and discards the changes.
              e.Cancel = !DatenSpeichern();
            }
          }
        }
      }
      catch (Exception exception)
      {
        ShowException(exception);
      }
    }

    /// <summary>
    /// Converts the view model's validation or database exception into a message and a false result
    /// for the closing handler.
    /// </summary>
    private bool DatenSpeichern()
    {
      var result = false;
      try
      {
        _model.Speichern();
        result = true;
      }
      catch (Exception exception)
      {
        ShowException(exception);
      }

      return result;
    }

    #endregion

    #region Help

    private void ShowException(Exception ex, string header = "Fehler")
    {
      MessageBoxEx.ShowException(this, ex, header);
    }

    private void ShowHelp()
    {
      try
      {
        Hilfe.Show(Lib.Enums.HilfeId.BuchungsvorlageBearbeiten);
      }
      catch (Exception exception)
      {
        ShowException(exception);
      }
    }

    private void DlgBuchungsvorlage_OnKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.F1)
      {
        e.Handled = true;
        ShowHelp();
      }
    }

    #endregion

    #region MyViewModel

    public class MyViewModel : BaseViewModel
    {
      #region  fields

      /// <summary>
      /// Shared database connection taken from the global; saves use it for their transaction.
      /// </summary>
      private readonly Database _database;
      /// <summary>
      /// Persisted distributions that were deleted or dropped by a building change. They are kept
      /// here with state Deleted because they are no longer in the grid collection but must still
      /// reach the database on save.
      /// </summary>
      private readonly List<BuchungsvorlageVerteilung> _removedList;

      private Buchungsvorlage _main;
      private List<GebäudeViewModel> _gebäuden;
      private ObservableCollection<BuchungsvorlageverteilungViewModel> _verteilungen;
      private BuchungsvorlageverteilungViewModel _verteilung;
      private ObservableCollection<Umlagekonto> _umlagekonten;
      private GebäudeViewModel _gebäude;
      /// <summary>
      /// Last grid summary total, used to compute the amount still to be distributed.
      /// </summary>
      private double _summe;
      private double _nochZuVerteilen;

      #endregion

      #region Constructor

      public MyViewModel(Buchungsvorlage buchungsvorlage)
      {
        _database = Lib.Global.Database;
        _removedList = new List<BuchungsvorlageVerteilung>();

        // Setting the building here also loads its allocation accounts through the Gebäude setter,
        // which FillVerteilungen needs below. If no active building matches, the setter returns
        // early and the account list stays null.
        Gebäuden = GebäudeViewModel.GetList(new GebäudenManager(_database).SelectSortiertAktive());
        Gebäude = Gebäuden.Find(x => x.Id == buchungsvorlage.GebäudeId);

        Bankkonten = new BankkontenManager(_database).SelectGlobale()
                                                     .OrderBy(x => x.DisplayTextohneSaldo)
                                                     .ToList();

        // A new template is edited as the passed object itself; an existing one is reloaded from
        // the database by its id.
        Main = buchungsvorlage.EditState == EditState.New ? buchungsvorlage : 
               new BuchungsvorlagenManager(_database).Select(buchungsvorlage.Id, false);

        FillVerteilungen();
      }


      #endregion

      #region Public Properties

      public Buchungsvorlage Main
      {
        get => _main;
        set
        {
          if (Equals(value, _main)) return;
          _main = value;
          OnPropertyChanged();
        } 
      }

      public double Betrag
      {
        get => _main.Betrag;
        // Writes straight into the template so that validation and saving see the new amount, then
        // recomputes the remainder.
        set
        {
          if (value.Equals(_main.Betrag)) return;
          _main.Betrag = value;
          OnPropertyChanged();
          RefreshZuVerteilen();
        }
      }

      public ObservableCollection<Umlagekonto> Umlagekonten
      {
        get => _umlagekonten;
        set
        {
          if (Equals(value, _umlagekonten)) return;
          _umlagekonten = value;
          OnPropertyChanged();
        }
      }

      public List<GebäudeViewModel> Gebäuden
      {
        get => _gebäuden;
        set
        {
          if (Equals(value, _gebäuden)) return;
          _gebäuden = value;
          OnPropertyChanged();
        }
      }

      /// <summary>
      /// Order matters: VorGebäudeChange runs while the old building is still set, then the new
      /// building's accounts are loaded. During construction the old building is null, so no rows
      /// are removed.
      /// </summary>
      public GebäudeViewModel Gebäude
      {
        get => _gebäude;
        set
        {
          if (Equals(value, _gebäude)) return;
          VorGebäudeChange();
          _gebäude = value;
          OnPropertyChanged();
          GebäudeChanged();
        }
      }

      /// <summary>
      /// Global bank accounts sorted by their display text without balance.
      /// </summary>
      public List<Bankkonto> Bankkonten { get; set; }

      public ObservableCollection<BuchungsvorlageverteilungViewModel> Verteilungen
      {
        get => _verteilungen;
        set
        {
          if (Equals(value, _verteilungen)) return;
          _verteilungen = value;
          OnPropertyChanged();
        }
      }

      public BuchungsvorlageverteilungViewModel Verteilung
      {
        get => _verteilung;
        set
        {
          if (Equals(value, _verteilung)) return;
          _verteilung = value;
          OnPropertyChanged();
        }
      }

      public double NochZuVerteilen
      {
        get => _nochZuVerteilen;
        set
        {
          if (value.Equals(_nochZuVerteilen)) return;
          _nochZuVerteilen = value;
          OnPropertyChanged();
        }
      }

      #endregion


      #region Private Methods

      private void FillVerteilungen()
      {
        // A new template has no stored distributions. Without a loaded account list, an empty list
        // is passed to the row view models.
        var list = Main.EditState == EditState.New ? new List<BuchungsvorlageVerteilung>()
                        : new BuchungsvorlageVerteilungenManager(_database).SelectByBuchungsvorlage(Main.Id);
        Verteilungen = new ObservableCollection<BuchungsvorlageverteilungViewModel>(
          BuchungsvorlageverteilungViewModel.GetList(list, Umlagekonten?.ToList() ?? new List<Umlagekonto>()));
      }

      private void Speichern_()
      {
        // The template is written first so that a new template receives an id before its
        // distributions are linked to it.
        var hauptId = Main.Id;
        if (Main.EditState != EditState.Unchanged)
        {
          hauptId = new BuchungsvorlagenManager(_database).Update(Main);
        }

        var list = GetChangedList();
        // Every changed row, including deleted ones, is stamped with the template id before the
        // batch update.
        foreach (var item in list)
        {
          item.BuchunngsvorlageId = hauptId;
        }

        new BuchungsvorlageVerteilungenManager(_database).Update(list);
      }

      /// <summary>
      /// Checks the rules in a fixed order and throws an ApplicationException carrying a user
      /// message at the first failure; it returns true only when every check passes.
      /// </summary>
      private bool DataOk()
      {
        if (Main.GebäudeId == 0)
        {
          throw new ApplicationException("Bitte Gebäude auswählen!");
        }

        if (Main.BankkontoId == 0)
        {
          throw new ApplicationException("Bitte Umlagekonto auswählen!");
        }
        
        // Amounts under one cent in absolute value count as zero.
        if (Math.Abs(Betrag) < 0.01)
        {
          throw new ApplicationException("Der Betrag von 0,00 Euro ist nicht zulässig!");
        }

        if (string.IsNullOrWhiteSpace(Main.Bezeichnung))
        {
          throw new ApplicationException("Die Bezeichnung darf nicht leer sein!");
        }
        
        var list = new BuchungsvorlagenManager(_database).SelectByGebäude(Main.GebäudeId);
        // The name must be unique within the building; the template itself is excluded by id so
        // that it can be saved again.
        if (list.Exists(x => x.Bezeichnung == Main.Bezeichnung && x.Id != Main.Id))
        {
          throw new ApplicationException($"Die Bezeichnung '{Main.Bezeichnung}' existiert schon!");
        }

        BelegnummerIstOk(Main.Beleg);

        if (Verteilungen.Count == 0)
        {
          throw new ApplicationException("Es muss mindestens eine Verteilung exisiteren!");
        }

        var vList = Verteilungen.ToList();
        if (vList.Exists(x => x.UmlagekontoId == 0))
        {
          throw new ApplicationException("Jede Verteilung muss ein Umlagkonto haben!");
        }

        if (vList.Exists(x => Math.Abs(x.Betrag) < 0.01))
        {
          throw new ApplicationException("Der Betrag in einer Verteilung darf nicht 0 sein!");
        }

        // Quantity is checked only for rows where quantity is enabled.
        var mengeList = vList.FindAll(x => x.MengeIsEnabled && x.Menge <= 0.0);
        if (mengeList.Count > 0)
        {
          throw new ApplicationException("Die Menge in einer Verteilung darf nicht 0 oder negativ sein!");
        }

        // Example: three rows on accounts 5, 5 and 7 give two distinct ids, fewer than three rows,
        // so this throws.
        var distincts = vList.Select(x => x.UmlagekontoId).Distinct();
        if (distincts.Count() < vList.Count)
        {
          throw new ApplicationException("Alle Verteilungen müssen unterschiedliche Umlagekonten haben!");
        }

        // Example: an amount of 100.00 with rows 60.00 and 39.99 leaves a difference of 0.01,
        // above the 0.001 tolerance, so this throws.
        var summeList = vList.Sum(x => x.Betrag);
        if (Math.Abs(summeList - Main.Betrag) > 0.001)
        {
          throw new ApplicationException(
            $"Betrag '{Main.Betrag:C}' muss exakt der Summe aller Verteilungen '{summeList:C}' sein!");
        }

        return true;

      }

      private void BelegnummerIstOk(string belegNr)
      {
        if (!string.IsNullOrEmpty(belegNr))
        {
          // The comparison ignores case, so "Auto" and "AUTO" are rejected as well.
          if (belegNr.ToLower() == "auto")
          {
            throw new ApplicationException(
              "Das Wort 'AUTO' darf nicht als Belegnummer verwendet werden." + Environment.NewLine +
              "Es ist programmintern für die Kennzeichnung von Automatik-Buchungen reserviert." + Environment.NewLine +
              "Bitte legen Sie eine andere Belegnummer fest.");
          }
        }
      }

      #endregion

      #region Public Methods

      /// <summary>
      /// Called with the grid's summary total. Example: an amount of 100 and a total of 60 give 40
      /// still to distribute.
      /// </summary>
      public void NeueSumme(double summe)
      {
        _summe = summe;
        RefreshZuVerteilen();
      }

      public BuchungsvorlageverteilungViewModel AddVerteilung()
      {
        // Also throws when no building is selected, because the account list is then null.
        if (Umlagekonten == null || Umlagekonten.Count == 0)
        {
          throw new ApplicationException("Es existieren keine Umlagekonten für dieses Gebäude!");
        }

        // A new row defaults to the first allocation account of the building.
        var m = new BuchungsvorlageVerteilung
                {
                  UmlagekontoId = Umlagekonten[0].Id,
                };
        var vvm = new BuchungsvorlageverteilungViewModel(m, Umlagekonten.ToList());
        Verteilungen.Add(vvm);
        return vvm;
      }

      public void DeleteVerteilung()
      {
        // With no rows this does nothing, even when nothing is selected.
        if (Verteilungen.Count > 0)
        {
          if (Verteilung == null)
          {
            throw new ApplicationException("Wählen Sie bitte eine Zeile aus!");
          }

          // Rows created in this session are only removed from the collection; persisted rows are
          // marked Deleted and remembered so the save deletes them.
          if (Verteilung.Original.EditState != EditState.New)
          {
            _verteilung.Original.EditState = EditState.Deleted;
            _removedList.Add(Verteilung.Original);
          }

          Verteilungen.Remove(Verteilung);
        }
      }

      /// <summary>
      /// Returns false without touching the database when nothing changed. On any failure during
      /// writing, the transaction is rolled back and the exception is rethrown so the dialog can
      /// show it.
      /// </summary>
      public bool Speichern()
      {
        var result = false;
        if (DataOk())
        {
          if (DataChanged())
          {
            try
            {
              _database.BeginTransaction();
              Speichern_();
              result = true;
              _database.Commit();
            }
            catch
            {
              _database.Rollback();
              throw;
            }
          }
        }

        return result;
      }

      public bool DataChanged()
      {
        // A changed template counts as a change even when no distribution rows changed.
        if (Main.EditState != EditState.Unchanged) return true;

        var list = GetChangedList();
        return list.Count > 0;
      }

      /// <summary>
      /// Rebuilt on each call: first the removed rows, then the rows still in the grid whose state
      /// is not Unchanged.
      /// </summary>
      public List<BuchungsvorlageVerteilung> GetChangedList()
      {
         var result = new List<BuchungsvorlageVerteilung>();

        result.AddRange(_removedList);
        result.AddRange(Verteilungen.Select(x => x.Original).ToList()
                                   .FindAll(x => x.EditState != EditState.Unchanged));

        return result;
      }

      #endregion

      #region Private Events

      private void RefreshZuVerteilen()
      {
        // Uses the template amount minus the last grid total, so it is refreshed when either of
        // them changes.
        NochZuVerteilen = Main.Betrag - _summe;
      }

      private void VorGebäudeChange()
      {
        try
        {
          // On the first assignment the old building is null, so the loaded rows are kept; later
          // changes discard all rows because their accounts belong to the old building.
          if (Gebäude != null && Verteilungen != null)
          {
            var list = Verteilungen.ToList();
            foreach (var item in list)
            {
              if (item.Original.EditState != EditState.New)
              {
                item.Original.EditState = EditState.Deleted;
                _removedList.Add(item.Original);
              }
            }

            Verteilungen.Clear();
          }
        }
        catch (Exception exception)
        {
          // Errors are reported through OnException instead of being thrown, so the building
          // setter still completes.
          OnException(exception);
        }
      }

      private void GebäudeChanged()
      {
        try
        {
          if (Gebäude != null)
          {
            // Replaces the whole collection so bindings on Umlagekonten receive a change
            // notification; rows that were already created keep the account list they were given.
            var list = new UmlagekontenManager(_database).SelectByGebäudeSorted(Gebäude.Id);
            Umlagekonten = new ObservableCollection<Umlagekonto>(list);
          }
        }
        catch (Exception exception)
        {
          OnException(exception);
        }
      }

      #endregion
    }

    #endregion
  }
}
