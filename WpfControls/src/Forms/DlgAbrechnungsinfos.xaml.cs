/*
 * Window that edits the Abrechnungsinfo of one Abrechnungsperiode for one building, together with
 * its list of Energieträger rows and their percentage shares. The nested MyViewModel loads
 * everything in its constructor. It first finds the building's Brennstoff through its
 * Brennstoffkonto, then FillData loads the stored Abrechnungsinfo or creates a new one, and loads
 * its Energieträger or proposes defaults. Changes are tracked through each object's EditState, and
 * stored rows removed from the grid are kept in a removal list so their deletion can still be
 * saved. Saving validates first, then writes the Abrechnungsinfo and all changed rows in one
 * database transaction and reloads; the window routes the model's question and error events to
 * message boxes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Lib;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Extensions;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using WpfControls.Elements;
using WpfElements;

namespace WpfControls.Forms
{
  /// <summary>
  /// Interaction logic for DlgAbrechnungsinfos.xaml
  /// </summary>
  public partial class DlgAbrechnungsinfos : Window
  {
    /// <summary>
    /// Wraps an Abrechnungsinfo for binding: each setter writes straight through to Original and
    /// raises PropertyChanged only when the value differs, so Original carries the edited values
    /// that Speichern_ later passes to the manager.
    /// </summary>
    public class AbrechnungsinfoViewModel : INotifyPropertyChanged
    {
      public AbrechnungsinfoViewModel (Abrechnungsinfo original)
      {
        Original = original;
      }

      public Abrechnungsinfo Original { get; }

      public int Id => Original.Id;

      public int AbrechnungsperiodeId 
      {
        get { return Original.AbrechnungsperiodeId; }
        set
        {
          if (value == Original.AbrechnungsperiodeId) return;
          Original.AbrechnungsperiodeId = value;
          OnPropertyChanged();
        }
      }

      public double Primärenergiefaktor 
      {
        get { return Original.Primärenergiefaktor; }
        set
        {
          // Equals is used instead of == so that a NaN compared with a stored NaN counts as equal
          // and raises no change notification.
          if (value.Equals(Original.Primärenergiefaktor)) return;
          Original.Primärenergiefaktor = value;
          OnPropertyChanged();
        }
      }

      public double Klimafaktor
      {
        get { return Original.Klimafaktor; }
        set
        {
          if (value.Equals(Original.Klimafaktor)) return;
          Original.Klimafaktor = value;
          OnPropertyChanged();
        }
      }

      public event PropertyChangedEventHandler PropertyChanged;
      protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
      {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    /// <summary>
    /// ViewModel für die Anzeige der Daten
    /// </summary>
    public class MyViewModel : BaseViewModel
    {
      #region private fields
      private readonly Database _database;
      private readonly Gebäude _gebäude;
      private readonly Abrechnungsperiode _abrechnungsperiode;
      private List<Brennstoff> _brennstoffe;
      private AbrechnungsinfoViewModel _abrechnungsinfo;
      private ObservableCollection<Energieträger> _energieträgers;
      private Energieträger _energieträger;
      /// <summary>
      /// Stored Energieträger removed from the grid, marked Deleted; they are kept here because the
      /// grid collection no longer holds them, and GetChangedList must still send them to the
      /// manager.
      /// </summary>
      private readonly List<Energieträger> _removedList;
      /// <summary>
      /// Brennstoff of the building's Brennstoffkonto; it decides whether the Primärenergie input
      /// is shown, what DataOk checks and which default row a new Abrechnungsinfo gets.
      /// </summary>
      private readonly Brennstoff _gebäudeBrennstoff;
      #endregion

      public MyViewModel(int gebäudeId, Abrechnungsperiode abrechnungsperiode)
        : base()
      {
        _removedList = new List<Energieträger>();

        _database = Global.Database;
        _gebäude = new GebäudenManager(_database).Select(gebäudeId);

        _abrechnungsperiode = abrechnungsperiode;

        // Brennstoffe
        var brennstoffe = new BrennstoffeManager(_database).SelectWithEinheiten();
        // Sorted by the type's own ordering, so Brennstoffe[0], the default for rows added in
        // AddItem, is the first entry of that order.
        brennstoffe.Sort();

        _gebäudeBrennstoff = GetGebäudeBrennstoff(brennstoffe);

        // Fixed at construction: the Primärenergiefaktor input is shown only when the building's
        // Brennstoff has the Ferwärme id.
        PrimärenergieVisible = _gebäudeBrennstoff.Id == Lib.Constants.BrennstoffeIds.Ferwärme;

        BrennstoffBezeichnung = _gebäudeBrennstoff.ToString();

        Brennstoffe = brennstoffe;
        AbrechnungsperiodeBezeichnung = abrechnungsperiode.Bezeichnung;

        // FillData runs last because GetNeueEnergieträger reads _gebäudeBrennstoff, which must
        // already be set.
        FillData();
      }

      public string GebäudeBezeichnung => _gebäude.BezeichnungMitNummer;

      public string BrennstoffBezeichnung { get; set; }

      public string AbrechnungsperiodeBezeichnung { get; set; }

      public bool PrimärenergieVisible { get; }

      private bool _btnLöschenVisible;
      public bool BtnLöschenVisible
      {
        get { return _btnLöschenVisible; }
        set
        {
          if (value == _btnLöschenVisible) return; _btnLöschenVisible = value; OnPropertyChanged();
        }
      }

      public List<Brennstoff> Brennstoffe
      {
        get { return _brennstoffe; }
        set
        {
          if (Equals(value, _brennstoffe)) return;

          _brennstoffe = value;
          OnPropertyChanged();
        }
      }

      public ObservableCollection<Energieträger> Energieträgers
      {
        get { return _energieträgers; }
        set
        {
          if (Equals(value, _energieträgers)) return;

          _energieträgers = value;
          OnPropertyChanged();
        }
      }

      public Energieträger Energieträger
      {
        get { return _energieträger; }
        set
        {
          if (Equals(value, _energieträger)) return;
          _energieträger = value;
          OnPropertyChanged();
        }
      }

      public AbrechnungsinfoViewModel Abrechnungsinfo
      {
        get { return _abrechnungsinfo; }
        set
        {
          if (Equals(value, _abrechnungsinfo)) return;

          _abrechnungsinfo = value;
          OnPropertyChanged();
        }
      }

      private void FillData()
      {
        Abrechnungsinfo = GetAbrechnungsinfo(_abrechnungsperiode.Id);

        // Deleting is offered only for an Abrechnungsinfo whose EditState is not New.
        BtnLöschenVisible = Abrechnungsinfo.Original.EditState != EditState.New;
        // Assigning a new collection raises PropertyChanged, so the bound grid switches to the
        // freshly loaded rows after loading and after each save.
        Energieträgers = new ObservableCollection<Energieträger>(GetEnergieträgers(Abrechnungsinfo.Id));
      }

      private List<Energieträger> GetEnergieträgers(int abrechnungsinfoId)
      {
        // An Id above zero means the Abrechnungsinfo is stored and its rows are read from the
        // database; otherwise a default list is built. Example: a new record with Id 0 goes to
        // GetNeueEnergieträger.
        var liste = abrechnungsinfoId > 0 ? new EnergieträgerManager(_database).SelectByAbrechnungsinfo(abrechnungsinfoId) : GetNeueEnergieträger();

        return liste;
      }

      private List<Energieträger> GetNeueEnergieträger()
      {
        var result = new List<Energieträger>();
        // For Ferwärme the list starts empty; for any other Brennstoff a single row with that
        // Brennstoff and Anteil 100 is proposed, which already passes the sum check in DataOk.
        if (_gebäudeBrennstoff.Id != Lib.Constants.BrennstoffeIds.Ferwärme)
        {
          result.Add(new Energieträger {BrennstoffId = _gebäudeBrennstoff.Id, Anteil = 100});
        }

        return result;
      }

      private AbrechnungsinfoViewModel GetAbrechnungsinfo(int abrechnungsperiodeId)
      {
        // When the period has no Abrechnungsinfo yet, an unsaved one holding only the period id is
        // created, so the dialog never binds to null.
        var abrechnungsinfo = new AbrechnungsinfosManager(_database).SelectByAbrechnungsperiode(abrechnungsperiodeId) ?? new Abrechnungsinfo
        {
          AbrechnungsperiodeId = abrechnungsperiodeId
        };

        return new AbrechnungsinfoViewModel(abrechnungsinfo);
      }

      private Brennstoff GetGebäudeBrennstoff(List<Brennstoff> brennstoffe)
      {
        // The building's Brennstoff is matched by Id against the loaded list; Find returns null
        // when no entry has that Id.
        var umlagekonto = new UmlagekontenManager(_database).SelectBrennstoffkonto(_gebäude.Id);

        var result = brennstoffe.Find(x => x.Id == umlagekonto.BrennstoffId);
        return result;
      }

      public Energieträger AddItem()
      {
        // Brennstoffe must not be empty or the index throws. AbrechnungsinfoId is overwritten in
        // Speichern_ with the current Abrechnungsinfo.Id for every changed row.
        var energieträger = new Energieträger {AbrechnungsinfoId = Abrechnungsinfo.Id, BrennstoffId = Brennstoffe[0].Id};

        Energieträgers.Add(energieträger);

        return energieträger;
      }

      public void DeleteItem()
      {
        // Energieträger is the selected row; with none selected the exception is shown to the user
        // by DeleteItem_Click.
        if (Energieträger == null)
        {
          throw new ApplicationException("Wählen Sie bitte eine Zeile zum Löschen!");
        }

        if (AntwortIstPositiv("Soll der ausgewählte Energieträger wirklich gelöscht werden?", "Energieträger löschen"))
        {
          // Rows never saved are simply dropped; stored rows are marked Deleted and parked in
          // _removedList so the next save deletes them.
          if (Energieträger.EditState != EditState.New)
          {
            Energieträger.EditState = EditState.Deleted;
            _removedList.Add(Energieträger);
          }

          Energieträgers.Remove(Energieträger);
        }
      }

      /// <summary>
      /// Löscht die Abrechnungsinfo
      /// </summary>
      /// <returns>true, wenn die Daten gelöscht wurden, andernfalls false</returns>
      public bool DeleteAbrechnungsinfo()
      {
        var result = false;

        // An Abrechnungsinfo with EditState New has nothing stored to delete, so false is returned
        // without asking.
        if (Abrechnungsinfo.Original.EditState != EditState.New)
        {
          if (AntwortIstPositiv("Möchten Sie wirklich diese Abrechnungsinformation löschen?", "Abrechnungsinformation löschen"))
          {
            Abrechnungsinfo.Original.EditState = EditState.Deleted;

            // The deletion is sent through the manager's Update with EditState Deleted, outside
            // any transaction, unlike Speichern.
            new AbrechnungsinfosManager(_database).Update(Abrechnungsinfo.Original);

            result = true;
          }
        }

        return result;
      }

      public bool Speichern()
      {
        var result = false;

        // Nothing is written and false is returned when nothing changed; DataOk never returns
        // false but throws on invalid input, so the message reaches the caller.
        if (DataChanged())
        {
          if (DataOk())
          {
            try
            {
              // Abrechnungsinfo and Energieträger are written in one transaction, so a failure in
              // either rolls both back; FillData then reloads the stored state.
              _database.BeginTransaction();

              result = Speichern_();

              _database.Commit();

              FillData();
            }
            catch
            {
              // The exception is rethrown after rollback so DatenSpeichern can show it and report
              // failure.
              _database.Rollback();
              throw;
            }
          }
        }

        return result;
      }

      public bool DataChanged()
      {
        // A changed Abrechnungsinfo is enough; otherwise any removed row or grid row whose
        // EditState is not Unchanged counts as a change.
        if (Abrechnungsinfo != null && Abrechnungsinfo.Original.EditState != EditState.Unchanged) return true;

        var changedList = GetChangedList();
        return changedList.Count > 0;
      }

      private List<Energieträger> GetChangedList()
      {
        var result = new List<Energieträger>();

        // Removed rows come first, then grid rows whose EditState is not Unchanged; Speichern_
        // passes both to the manager in one call.
        result.AddRange(_removedList);
        result.AddRange(Energieträgers.ToList().FindAll(x => x.EditState != EditState.Unchanged));

        return result;
      }

      private bool DataOk()
      {
        // Primärenergiefaktor is checked only for Ferwärme buildings, the same case in which the
        // input is visible; it must be strictly positive, so -1 and 0 are each rejected with their
        // own message.
        if (_gebäudeBrennstoff.Id == Lib.Constants.BrennstoffeIds.Ferwärme)
        {
          if (PrimärenergieVisible)
          {
            if (Abrechnungsinfo.Primärenergiefaktor < 0)
            {
              throw new ApplicationException("Es ist ein negativer Wert hinterlegt, bitte nur positive Werte eingeben!");
            }

            if (Abrechnungsinfo.Primärenergiefaktor == 0)
            {
              throw new ApplicationException("Primärenergiefaktor muss > 0 sein!");
            }
          }
        }

        // Klimafaktor must be above zero whatever the Brennstoff.
        if (Abrechnungsinfo.Klimafaktor <= 0)
        {
          throw new ApplicationException("Klimafaktor muss > 0 sein!");
        }

        var energieträgers = Energieträgers.ToList();

        // Es muss mindestens ein Energieträger angegeben werden
        if (energieträgers.Count == 0)
        {
          throw new ApplicationException("Wählen Sie bitte mindestens ein Energieträger!");
        }

        // Die Summe der Anteile muss 100% betragen
        var anteile = energieträgers.Sum(x => x.Anteil);
        // The sum is compared against 100 with a tolerance of 0.00001 instead of exact equality.
        // Example: 50 + 50 passes, while 60 + 30 gives 90 and fails with the total shown in the
        // message.
        if (Math.Abs(anteile - 100) > 0.00001)
        {
          throw new AppException(
            $"Die Gesamtsumme der Anteile sollte 100,00 betragen, aktuell liegt sie bei {anteile:N}." + Environment.NewLine + "Bitte korrigieren Sie die Summe der Anteile.", "Fehlerhafte Gesamtsumme");
        }

        // Alle Brennstoffe müssen verschieden sein
        var distinct = energieträgers.Where(x => x != null).Select(x => x.BrennstoffId).Distinct();
        // Duplicates are found by comparing the number of distinct BrennstoffIds with the row
        // count. Example: Ids 3, 3, 5 give 2 distinct against 3 rows.
        if (distinct.Count() < energieträgers.Count)
        {
          throw new ApplicationException("Alle Brennstoffe müssen sich unterscheiden!");
        }

        // Alle Anteile müssen > 0 sein 
        var result = energieträgers.FindAll(x => x.Anteil <= 0);
        // Without this check a row with Anteil 0 could pass alongside others summing to 100, e.g.
        // 100 + 0.
        if (result.Count > 0)
        {
          throw new ApplicationException("Alle Anteile müssen > 0 sein!");
        }

        return true;
      }

      private bool Speichern_()
      {
        var result = false;

        if (Abrechnungsinfo.Original.EditState != EditState.Unchanged)
        {
          new AbrechnungsinfosManager(_database).Update(Abrechnungsinfo.Original);

          result = true;
        }

        var energieträgers = GetChangedList();
        if (energieträgers.Count > 0)
        {
          foreach (var item in energieträgers)
          {
            // Every changed row, deleted ones included, is pointed at the current
            // Abrechnungsinfo.Id before the manager writes them.
            item.AbrechnungsinfoId = Abrechnungsinfo.Id;
          }
          new EnergieträgerManager(_database).Update(energieträgers);
          // Cleared only after the manager call succeeds, so when it throws the pending deletions
          // stay for another attempt.
          _removedList.Clear();

          result = true;
        }

        return result;
      }
    }// end Model

    private readonly MyViewModel _model;

    public static void ShowMe(Window owner, int gebäudeId, Abrechnungsperiode abrechnungsperiode)
    {
      var dialog = new DlgAbrechnungsinfos(gebäudeId, abrechnungsperiode) {Owner = owner};
      dialog.ShowDialog();
    }

    /// <summary>
    /// Set to false after the Abrechnungsinfo is deleted so closing does not offer to save the
    /// deleted data.
    /// </summary>
    Boolean _fragenGeändert = true;

    public DlgAbrechnungsinfos(int gebäudeId, Abrechnungsperiode abrechnungsperiode)
    {
      try
      {
        // The wait cursor covers the database loading in the model's constructor and is reset in
        // finally even when loading throws.
        Mouse.OverrideCursor = Cursors.Wait;

        InitializeComponent();

        SourceInitialized += (sender, args) => this.HideMinimizeAndMaximizeButtons();

        _model = new MyViewModel(gebäudeId, abrechnungsperiode);
        // The model's question and error events are answered by this window's message boxes.
        _model.ExceptionPassiert += _model_ExceptionPassiert;
        _model.FrageMessage += _model_FrageMessage;

        DataContext = _model;
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    private void _model_FrageMessage(object sender, FrageEventArgs e)
    {
      var result = MessageBoxEx.Show(this, e.Message, e.Header, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

      // The chosen MessageBoxResult is handed back as an int through the event args for the model
      // to read.
      e.IntResult = (int)result;
    }

    private void _model_ExceptionPassiert(object sender, ExceptionEventArgs e)
    {
      ShowException(e.Exception);
    }

    private void DlgAbrechnungsinfos_OnClosing(object sender, CancelEventArgs e)
    {
      try
      {
        // With unsaved changes, answering Yes saves; if the save fails, closing is cancelled so
        // the input stays. Answering No closes without saving.
        if (_fragenGeändert && _model.DataChanged())
        {
          var text = "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?";
          if (MessageBoxEx.Show(this, text, "Abrechnungsinformationen speichern", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
          {
            e.Cancel = !DatenSpeichern();
          }
        }
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
      if (DatenSpeichern())
      {
        Close();
      }
    }

    private void BtnAbbrechen_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void AddItem_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var item = _model.AddItem();
        // The new row is put straight into edit mode in the grid.
        MyDataGrid.SetEditMode(item);
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    private void DeleteItem_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        _model.DeleteItem();
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
    {
      try
      {
        var result = sender as Hyperlink;
        if (result != null)
        {
          var uri = result.NavigateUri;
          // Starts a process for the hyperlink's absolute URI; any failure is shown rather than
          // thrown.
          Process.Start(new ProcessStartInfo(uri.AbsoluteUri));
        }
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    private void BtnLöschen_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var result = _model.DeleteAbrechnungsinfo();
        if (result)
        {
          _fragenGeändert = false;
          Close();
        }
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    private bool DatenSpeichern()
    {
      var result = false;

      try
      {
        // The return value of Speichern is not used: only an exception counts as failure, so
        // unchanged data still lets the window close.
        _model.Speichern();

        result = true;
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }

      return result;
    }

    private void ShowException(Exception ex, string header = "Fehler")
    {
      MessageBoxEx.ShowException(this, ex, header);
    }

    private void ShowHelp()
    {
      try
      {
        Hilfe.Show(HilfeId.Abrechnungsinformationen);
      }
      catch (Exception ex)
      {
        ShowException(ex);
      }
    }

    private void DlgAbrechnungsinfos_OnKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.F1)
      {
        // F1 is marked handled before the help opens so no other handler reacts to it.
        e.Handled = true;
        ShowHelp();
      }

    }
  }
}
