/*
 * Edits the list of salutations (Anrede) in a grid through the nested MyViewModel, which loads
 * them sorted from the database, tracks added, changed and deleted items and writes all of them in
 * one AnredenManager.Update call. Deleted items that were already stored leave the bound
 * collection at once but are kept in a separate list until saving. The view model asks its
 * confirmation questions through the FrageMessage event, which the window answers with a message
 * box. Closing with unsaved changes offers to save, and a failed save cancels the close.
 */
using Infragistics.Windows.DataPresenter;
using Lib;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Model;
using Lib.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WpfControls.Elements;
using WpfElements;

#nullable enable
namespace WpfControls.Forms
{
  public partial class DlgAnreden : BaseWindow
  {

    [NotNull]
    private readonly DlgAnreden.MyViewModel _model;

    public static void ShowMe(Window owner)
    {
      new DlgAnreden() { Owner = owner }.ShowDialog();
    }

    public DlgAnreden()
    {
      try
      {
        Mouse.OverrideCursor = Cursors.Wait;
        this.InitializeComponent();
        this.SourceInitialized += (sender, args) => WindowExtensions.HideMinimizeAndMaximizeButtons(this);
        this._model = new DlgAnreden.MyViewModel();
        // The view model raises FrageMessage when it needs a yes/no/cancel answer from the user.
        this._model.FrageMessage += new EventHandler<FrageEventArgs>(this.Model_FrageMessage);
        this.DataContext = this._model;
      }
      finally
      {
        Mouse.OverrideCursor = null;
      }
    }

    private void Model_FrageMessage(object? sender, [NotNull] FrageEventArgs e)
    {
      // The MessageBoxResult is handed back as an int in IntResult.
      e.IntResult = (int) MessageBoxEx.Show(this, e.Message, e.Header, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.None, null, null);
    }

    private void AddItem(object? sender, RoutedEventArgs e)
    {
      try
      {
        // AddItem appends a new Anrede and selects it, and the grid then opens that new row for
        // editing.
        this.DataGrid.SetEditMode(this._model.AddItem());
      }
      catch (Exception ex)
      {
        this.ShowException(ex, "Anrede hinzufügen");
      }
    }

    private void DeleteItem(object? sender, RoutedEventArgs e)
    {
      try
      {
        // When the model has no selection, the grid's active row is used, and a non-Anrede active
        // item leaves it null so DeleteItem throws its selection message.
        if (this._model.Anrede == null)
        {
          if (this.DataGrid.ActiveDataItem != null)
          {
            Anrede dataItem = this.DataGrid.ActiveDataItem as Anrede;
            if (dataItem != null)
              this._model.Anrede = dataItem;
          }
        }
        this._model.DeleteItem();
      }
      catch (Exception ex)
      {
        this.ShowException(ex, "Anrede löschen");
      }
    }

    private void BtnOk_OnClick(object sender, RoutedEventArgs e)
    {
      if (!this.DatenSpeichern())
        return;
      this.Close();
    }

    private void BtnCancel_OnClick(object sender, RoutedEventArgs e) => this.Close();

    private void ShowException(Exception ex, string header = "Fehler")
    {
      MessageBoxEx.ShowException(this, ex, header);
    }

    /// <summary>
    /// Yes saves and cancels the close only if saving failed, No closes and drops the changes, and
    /// any exception also keeps the window open.
    /// </summary>
    private void DlgAnreden_OnClosing(object? sender, [NotNull] CancelEventArgs e)
    {
      try
      {
        if (this._model.DataChanged())
        {
          if (MessageBoxEx.Show(this, "Daten in diesem Formular wurden geändert. Möchten Sie die Daten speichern?", "Anreden speichern", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            e.Cancel = !this.DatenSpeichern();
        }
      }
      catch (Exception ex)
      {
        this.ShowException(ex);
        e.Cancel = true;
      }
    }

    /// <summary>
    /// Returns false after showing the error, so both OK and closing can keep the window open on a
    /// failed save.
    /// </summary>
    private bool DatenSpeichern()
    {
      bool gespeichert = false;
      try
      {
        this._model.Speichern();
        gespeichert = true;
      }
      catch (Exception ex)
      {
        this.ShowException(ex);
      }
      return gespeichert;
    }

    private void ShowHelp() => Hilfe.Show(HilfeId.Anreden);

    private void DlgAnreden_OnKeyDown(object? sender, [NotNull] KeyEventArgs e)
    {
      if (e.Key != Key.F1)
        return;
      e.Handled = true;
      this.ShowHelp();
    }

    public class MyViewModel : BaseViewModel
    {
      private readonly Database _database;
      private ObservableCollection<Anrede> _anreden;
      private Anrede _anrede;
      /// <summary>
      /// Holds stored items deleted in this session, marked Deleted, so Speichern can still send
      /// them after they left the grid.
      /// </summary>
      [NotNull]
      private readonly List<Anrede> _removedList;

      public MyViewModel()
      {
        this._database = Global.Database;
        this._removedList = new List<Anrede>();
        this.FillGrid();
      }

      public ObservableCollection<Anrede> Anreden
      {
        get => this._anreden;
        set
        {
          // Skipping equal values avoids raising PropertyChanged when nothing changed.
          if (object.Equals(value, this._anreden))
            return;
          this._anreden = value;
          this.OnPropertyChanged();
        }
      }

      public Anrede Anrede
      {
        get => this._anrede;
        set
        {
          if (object.Equals(value, this._anrede))
            return;
          this._anrede = value;
          this.OnPropertyChanged();
        }
      }

      public Anrede AddItem()
      {
        Anrede anrede = new Anrede();
        ObservableCollection<Anrede> anreden = this.Anreden;
        if (anreden == null)
          throw new NullReferenceException("Anreden");
        anreden.Add(anrede);
        this.Anrede = anrede;
        return anrede;
      }

      public void DeleteItem()
      {
        if (this.Anrede == null)
          throw new ApplicationException("Wählen Sie bitte eine Anrede zum Löschen!");
        // IstLöschbar throws when an address still uses the Anrede, so that message reaches the
        // caller, while a declined confirmation just returns.
        if (!this.IstLöschbar(this.Anrede) || !this.AntwortIstPositiv("Soll die Anrede '" + this.Anrede.Bezeichnung + "' wirklich gelöscht werden?", "Anrede löschen"))
          return;
        // A New item was never stored, so it is only removed from the collection and not queued
        // for deletion.
        if (this.Anrede.EditState != EditState.New)
        {
          this.Anrede.EditState = EditState.Deleted;
          this._removedList.Add(this.Anrede);
        }
        this.Anreden?.Remove(this.Anrede);
      }

      public void Speichern()
      {
        List<Anrede> changeList = this.GetChangeList();
        // DataOk throws on bad data instead of returning false, so in practice the early return
        // happens only when nothing changed.
        if (changeList.Count <= 0 || !this.DataOk())
          return;
        new AnredenManager(this._database).Update(changeList);
        // After Update the removal list is cleared and the grid reloaded, which replaces the
        // edited items with fresh ones from the database.
        this._removedList.Clear();
        this.FillGrid();
      }

      public bool DataChanged()
      {
        return this.GetChangeList().Count > 0;
      }

      private bool DataOk()
      {
        List<Anrede> list = this.Anreden.ToList();
        // Whitespace-only names count as empty here.
        if (list.Exists(x => string.IsNullOrWhiteSpace(x != null ? x.Bezeichnung : null)))
          throw new ApplicationException("Anreden dürfen nicht leere Bezeichnungen haben!");
        // Default string equality makes this case-sensitive, so "Herr", "Frau", "Herr" gives 2
        // distinct values for 3 items and throws, while "Herr" and "herr" pass.
        if (list.Where(x => x != null).Select(x => x.Bezeichnung).Distinct().Count() < list.Count)
          throw new ApplicationException("Alle Bezeichnungen müssen sich unterscheiden!");
        return true;
      }

      [NotNull]
      private List<Anrede> GetChangeList()
      {
        if (this.Anreden == null)
          throw new NullReferenceException("Anreden");
        // Removed items come first, then every New or changed item still in the grid, so one
        // deleted stored item plus one new item gives a list of 2.
        List<Anrede> anredeList = new List<Anrede>();
        anredeList.AddRange(this._removedList);
        anredeList.AddRange(this.Anreden.ToList().FindAll(x => x != null && x.EditState != EditState.Unchanged));
        return anredeList;
      }

      private bool IstLöschbar([NotNull] Anrede anrede)
      {
        if (anrede.EditState != EditState.New)
        {
          // All addresses are loaded and filtered by AnredeId; New items skip this check, and the
          // method either returns true or throws.
          List<Adresse> adressenMitAnrede = new AdressenManager(this._database).Select().FindAll(x =>
          {
            if (x == null)
              return false;
            return x.AnredeId == anrede.Id;
          });
          if (adressenMitAnrede.Count > 0)
          {
            throw new ApplicationException("Anrede kann nicht gelöscht werden, da sie bereits mindestens einer Adresse zugeordnet wurde. Bitte wählen Sie in den entsprechenden Adressen eine andere Anrede aus und probieren Sie es dann erneut!");
          }
        }
        return true;
      }

      private void FillGrid()
      {
        // Replacing the collection raises PropertyChanged through the setter, and the current
        // Anrede selection is not reset here.
        this.Anreden = new ObservableCollection<Anrede>(new AnredenManager(this._database).SelectSortiert());
      }
    }
  }
}
