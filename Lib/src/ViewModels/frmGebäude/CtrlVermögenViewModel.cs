/*
 * Lets the user edit the asset entries (Gebäudevermögen) of one building, which is chosen through
 * LoadData. LoadData stores the id, drops pending deletions and reloads the list through Refresh
 * and GetData. AddItem and RemoveItem change only the in-memory collection; removed entries that
 * carry a database Id are marked Deleted and kept aside. GetChanges merges the edited entries
 * still in the list with those kept deletions, and DataChanged, DataOk and SaveData all work from
 * that set. SaveData sends the set to the manager, then clears the deletions and reloads.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

#endregion Usings

namespace Lib.ViewModels.frmGebäude
  {
    public class CtrlVermögenViewModel : BaseViewModel
      {
        #region private Member

        /// <summary>
        /// A null id means no building is loaded: AddItem then returns null and GetData returns an
        /// empty list.
        /// </summary>
        private int? _gebäudeId;

        /// <summary>
        /// Removed entries with a non-zero Id are no longer in VermögenItems, so this list alone
        /// carries their deletion into GetChanges. It is emptied when another building is loaded
        /// and after a save.
        /// </summary>
        [NotNull]
        private readonly List<Gebäudevermögen> _deletedItems;

        /// <summary>
        /// Date given to each new entry; it starts as today and changes only through SetBis.
        /// </summary>
        private DateTime _bis;

        private bool _addIsEnabled;

        private ObservableCollection<Gebäudevermögen> _items;

        private Gebäudevermögen _item;

        private bool _deleteIsEnabled;

        [NotNull]
        private readonly Database _database;

        #endregion private Member

        #region public Methods

        public CtrlVermögenViewModel()
          {
            // Stops construction at once when the global database has not been set.
            _database = Global.Database ?? throw new NullReferenceException(nameof(Global.Database));
            _deletedItems = new List<Gebäudevermögen>();
            _bis = DateTime.Today; 
          }

        public int? GebäudeId => _gebäudeId;

        public Gebäudevermögen AddItem()
          {
            // With no building loaded nothing is added and the caller gets null.
            if (_gebäudeId == null) return null;
            var item = new Gebäudevermögen
              {
                GebäudeId = (int)_gebäudeId,
                Typ = Vermögentyp.ForderungenKreditinstitute,
                Datum = _bis
              };

            (VermögenItems ?? throw new NullReferenceException(nameof(VermögenItems))).Add(item);
            // Selecting the new entry also turns on DeleteIsEnabled through the setter.
            VermögenItem = item;
            return VermögenItem;
          }

        public void RemoveItem()
          {
            if (VermögenItem == null) return;
            // An Id of 0 is treated as never saved, so the entry is just dropped from the
            // collection and nothing is queued for deletion.
            if (VermögenItem.Id != 0)
              {
                VermögenItem.EditState = EditState.Deleted;
                _deletedItems.Add(VermögenItem);
              }
            (VermögenItems ?? throw new NullReferenceException(nameof(VermögenItems))).Remove(VermögenItem);
          }

        public void LoadData(int? gebäudeId)
          {
            Logger.Log("CtrlVermögenViewModel.LoadData()");
            // Loading the same id again keeps current edits and deletions. Only a different id,
            // including a switch to or from null, discards them and reloads.
            if (gebäudeId == _gebäudeId) return;
            _gebäudeId = gebäudeId;
            _deletedItems.Clear();
            AddIsEnabled = _gebäudeId != null;
            Refresh();
          }

        public void SetBis(DateTime bis)
          {
            _bis = bis;
          }

        public bool DataChanged()
          {
            Logger.Log("CtrlVermögenViewModel.DataChanged()");
            var changes = GetChanges();
            return changes.Count > 0;
          }

        public bool DataOk()
          {
            Logger.Log("CtrlVermögenViewModel.DataOk()");
            // Validation runs only while a building is loaded; a failure throws instead of
            // returning false.
            if (_gebäudeId != null )
              {
                // Only Modified and New entries are checked, so an entry marked Deleted may keep
                // an empty name.
                var changes = GetChanges().FindAll(x => x != null && (x.EditState == EditState.Modified || x.EditState == EditState.New));
                if (changes.Any(item => string.IsNullOrEmpty(item.Bezeichnung)))
                  {
                    throw new ApplicationException("Die Vermögen-Bezeichnung darf nicht leer sein!");
                  }
              }
            return true;
          }

        public void SaveData()
          {
            Logger.Log("CtrlVermögenViewModel.SaveData()");
            var changes = GetChanges();
            if (changes.Count > 0)
              {
                new GebäudevermögenManager(Global.Database).Update(changes);                
                // Deletions are cleared only after Update returns; if Update throws, they stay
                // queued for the next attempt.
                _deletedItems.Clear();
                // Reloading replaces the edited objects with fresh ones from the database.
                Refresh();
              }            
          }

        public void Refresh()
          {
            VermögenItems = new ObservableCollection<Gebäudevermögen>(GetData());
          }

        #endregion public Methods

        #region Properties

        public bool AddIsEnabled
          {
            get => _addIsEnabled;
            set
              {
                if (value == _addIsEnabled) return;
                _addIsEnabled = value;
                OnPropertyChanged();
              }
          }

        public bool DeleteIsEnabled
          {
            get => _deleteIsEnabled;
            set
              {
                if (value == _deleteIsEnabled) return;
                _deleteIsEnabled = value;
                OnPropertyChanged();
              }
          }

        public ObservableCollection<Gebäudevermögen> VermögenItems
          {
            get => _items;
            set
              {
                // Compares by reference, so each Refresh assigns a new collection and always
                // raises the notification.
                if (Equals(value, _items)) return;
                _items = value;
                OnPropertyChanged();
              }
          }

        public Gebäudevermögen VermögenItem
          {
            get => _item;
            set
              {
                if (Equals(value, _item)) return;
                _item = value;
                OnPropertyChanged();

                // Keeps the delete button in step with the selection, including when it is cleared
                // to null.
                DeleteIsEnabled = _item != null;
              }
          }

        #endregion Properties

        #region private Methods

        [NotNull]
        private List<Gebäudevermögen> GetData()
          {
            Logger.Log("CtrlVermögenViewModel.GetData()");
            // Sorted by Typ, then by Bezeichnung; null entries are tolerated by the
            // null-conditional keys.
            return _gebäudeId != null
              ? new GebäudevermögenManager(_database).SelectByGebäude((int)_gebäudeId).OrderBy(x => x?.Typ).ThenBy(x => x?.Bezeichnung).ToList()
              : new List<Gebäudevermögen>();
          }

        [NotNull]
        private List<Gebäudevermögen> GetChanges()
          {
            Logger.Log("CtrlVermögenViewModel.GetChanges()");
            if (VermögenItems == null) return new List<Gebäudevermögen>();
            // ToList takes a snapshot, and the kept deletions are appended after it. They cannot
            // appear twice, because RemoveItem has already taken them out of the collection.
            var changes = VermögenItems.ToList().FindAll(x => x != null && x.EditState != EditState.Unchanged);
            changes.AddRange(_deletedItems);
            return changes;
          }

        #endregion private Methods
      }
  }
