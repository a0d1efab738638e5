/*
 * Shows the list of external content entries and keeps it current. The full list is loaded on the
 * background worker through Refresh and BackgroundWork, and a database switch triggers a complete
 * reload. Inserts reported by ExterneInhalteManager are re-read by Id on a separate connection and
 * appended, while updates replace the matching entry in place. Deleting writes the entry as
 * Deleted through the manager and then removes it from the list. Dispose detaches the handlers
 * attached in the constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.frmDashboard
{
  public class ExterneInhalteViewModel : BaseWorkerViewModel
  {
    private ExterneInhalt _selectedInhalt;
    private ObservableCollection<ExterneInhalt> _externeInhalte;

    public ExterneInhalteViewModel()
    {
      AddEvents();
    }
    private void AddEvents()
    {
      Logger.Log("ExterneInhalteViewModel.AddEvents()");
      ExterneInhalteManager.Updated += ExterneInhalteManager_Updated;
      ExterneInhalteManager.Inserted += ExterneInhalteManager_Inserted;
     
      DatabaseFactory.DatabaseChanged += Global_DatabaseChanged;
    }

    private void RemoveEvents()
    {
      Logger.Log("ExterneInhalteViewModel.RemoveEvents()");
      DisposeWorker();
      ExterneInhalteManager.Updated -= ExterneInhalteManager_Updated;
      ExterneInhalteManager.Inserted -= ExterneInhalteManager_Inserted;
     
      DatabaseFactory.DatabaseChanged -= Global_DatabaseChanged;
    }

    private void Global_DatabaseChanged(object sender, EventArgs e)
    {
      Refresh();
    }

    public void Dispose()
    {
      RemoveEvents();
    }

    private void ExterneInhalteManager_Inserted(object sender, EventArgs e)
    {
      if (sender is ExterneInhalt inhalt)
      {
        // The entry is re-read from its own connection instead of taking the sender as is; nothing
        // is added when the read returns null or no list has been loaded yet.
        ExterneInhalt inhaltAusDb = GetInhaltAusDb(inhalt.Id);
        if (inhaltAusDb != null)
        {
          _externeInhalte?.Add(inhaltAusDb);  
        }
      }
    }

    private void ExterneInhalteManager_Updated(object sender, EventArgs e)
    {
      if ((sender is ExterneInhalt inhalt) && _externeInhalte != null)
      {
        // Entries are matched by Id, so updates for entries not currently listed are ignored.
        ExterneInhalt inhaltInBox = _externeInhalte.FirstOrDefault(x => x != null && x.Id == inhalt.Id);
        if (inhaltInBox != null)
        {
          int index = _externeInhalte.IndexOf(inhaltInBox);
          // The sender object itself replaces the listed one and is marked Unchanged so the list
          // shows it as saved.
          inhalt.EditState = EditState.Unchanged;
          // Assigning by index raises a replace notification, so a bound view redraws only that
          // row.
          _externeInhalte[index] = inhalt;
        }
      }
    }

    public ObservableCollection<ExterneInhalt> ExterneInhalte
    {
      get => _externeInhalte;
      set
      {
        if (Equals(value, _externeInhalte)) 
          return;
        _externeInhalte = value;
        OnPropertyChanged("ExterneInhalte");
      }
    }

    public ExterneInhalt SelectedInhalt
    {
      get => _selectedInhalt;
      set
      {
        if (Equals(value, _selectedInhalt))
          return;
        _selectedInhalt = value;
        OnPropertyChanged();
      }
    }

    public void Refresh()
    {
      Logger.Log("ExterneInhalteViewModel.Refresh()");
      StartWorker();
    }

    public void InhaltLöschen([NotNull] ExterneInhalt inhalt)
    {
      // The database write comes before the null check, so when no list is loaded the entry is
      // already deleted by the time the exception is thrown.
      InhaltLöschen_(inhalt);
      if (ExterneInhalte == null)
        throw new NullReferenceException("ExterneInhalte");
      ExterneInhalte.Remove(inhalt);
    }

    private void InhaltLöschen_([NotNull] ExterneInhalt inhalt)
    {
      using (Database db = DatabaseFactory.CreateDatabase())
      {
        db.Open();

        // Deletion goes through Update, with EditState Deleted telling the manager what to do.
        inhalt.EditState = EditState.Deleted;
        var inhaltManager = new ExterneInhalteManager(db);
        inhaltManager.Update(inhalt);
      }
    }

    protected override void BackgroundWork(Database db)
    {
      var inhaltsmanager = new ExterneInhalteManager(db);
      var inhalte = inhaltsmanager.Select();
      // The whole collection is replaced, so views bound to ExterneInhalte receive a new instance.
      ExterneInhalte = new ObservableCollection<ExterneInhalt>(inhalte);
    }

    private ExterneInhalt GetInhaltAusDb(int id)
    {
      ExterneInhalt inhalt;
      using (Database db = DatabaseFactory.CreateDatabase())
      {
        db.Open();
        var inhaltManager = new ExterneInhalteManager(db);
        inhalt = inhaltManager.Select(id, false);
      }

      // Returns null when the manager finds no entry for the Id; the insert handler checks for
      // that.
      return inhalt;
    }
  }
}
