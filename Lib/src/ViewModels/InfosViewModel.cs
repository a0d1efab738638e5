/*
 * Edits the free-text info entries of one address, building or apartment, with one entry for each
 * info category of that type. Ini sets the type and owner id and loads the rows. SelectData pairs
 * each category with its stored Info or with a fresh empty one. GetChanges, SaveData and
 * DataChanged work on the Original objects behind those rows. The view model listens to the static
 * Inserted event for categories and saves and reloads when one is added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Events;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels
{
    public class InfosViewModel : BaseViewModel, IDisposable
    {
        private readonly Database _database;
        private InfoTyp _typ;
        /// <summary>
        /// Owner id of the entries; while it is null, only empty entries are shown until SetId
        /// supplies the id.
        /// </summary>
        private int? _id;

        public event EventHandler<FrageEventArgs> LöschMessage;

        public InfosViewModel()
        {
            _database = Global.Database;
            AddEvents();
        }

        [NotNull]
        public Database Database
        {
            get
            {
                if (_database == null) throw new NullReferenceException("Datenbank ist nicht initialisiert!");
                return _database;
            }
        }

        private void AddEvents()
        {
            // The event is static, so the subscription keeps this instance reachable until Dispose
            // runs RemoveEvents.
            BaseManager<InfoKategorie>.Inserted += InfokategorienManager_Inserted;
        }

        private void RemoveEvents()
        {
            BaseManager<InfoKategorie>.Inserted -= InfokategorienManager_Inserted;
        }

        public void Dispose()
        {
            RemoveEvents();
        }

        /// <summary>
        /// Pending edits are saved before the reload, so the new category's row appears without
        /// losing typed text.
        /// </summary>
        private void InfokategorienManager_Inserted(object sender, EventArgs e)
        {
            SaveUndReload();
        }

        public void Ini(InfoTyp typ, int? id)
        {
            _typ = typ;
            _id = id;
            LoadData();
        }

        #region properties

        public ObservableCollection<CustomInfoView> Infos
        {
            get => _infos;
            private set
            {
                if (Equals(value, _infos)) return;
                _infos = value;
                OnPropertyChanged(nameof(Infos));
            }
        }

        public CustomInfoView SelectedInfo { get; set; }

        public string Bemerkung
        {
            get => _bemerkung;
            set
            {
                if (value == _bemerkung) return;
                _bemerkung = value;
                OnPropertyChanged(nameof(Bemerkung));
            }
        }

        public InfoTyp Typ => _typ;

        #endregion

        #region public

        /// <summary>
        /// Writes the new owner id into every loaded entry, into the field chosen by the type; any
        /// type other than Adresse or Gebäude is treated as an apartment.
        /// </summary>
        public void SetId(int id)
        {
            if (Infos == null) throw new NullReferenceException("Infos");
            _id = id;
            foreach (var info in Infos.Where(x => x != null))
            {
                if (_typ == InfoTyp.Adresse) info.Original.AdresseId = _id;
                else if (_typ == InfoTyp.Gebäude) info.Original.GebäudeId = _id;
                else info.Original.WohnungId = _id;
            }
        }

        #endregion

        #region Verarbeitung

        public bool DataChanged()
        {
            Logger.Log("InfosViewModel.DataChanged()");
            Logger.IndentLevel++;
            // GetChanges returns null when nothing is loaded, and null?.Count > 0 is false;
            // GetChanges also marks emptied entries as Deleted, so this check changes their state.
            var ret = GetChanges()?.Count > 0;
            Logger.IndentLevel--;
            Logger.Log($"InfosViewModel.DataChanged({ret})-finisch");

            return ret;
        }

        public bool SaveData()
        {
            Logger.Log("InfosViewModel.SaveData()");
            Logger.IndentLevel++;
            var ret = false;
            var changes = GetChanges();
            if (changes is {Count: > 0})
            {
                new InfoManager(Database).Update(changes);
                ret = true;
            }
            Logger.IndentLevel--;
            Logger.Log("InfosViewModel.SaveData()-finisch");

            return ret;
        }

        public void SaveUndReload()
        {
            Logger.Log("InfosViewModel.SaveUndReload");
            Logger.IndentLevel++;
            SaveData();
            LoadData();
            Logger.IndentLevel--;
        }

        public void KategorieLöschen()
        {
            if(SelectedInfo == null) throw new ApplicationException("Wählen Sie bitte ein Eintrag!");
            var info = SelectedInfo;
            // Pending entry edits are written before the category goes, so the reload does not
            // drop them.
            if (Löschen())
            {
                SaveData();
                info.Categorie.EditState = EditState.Deleted;
                new InfokategorienManager(Database).Update(info.Categorie);
                LoadData();
            }

        }

        /// <summary>
        /// With no handler the result stays None, which counts as yes, so the delete goes ahead
        /// without asking; any answer other than Yes stops it.
        /// </summary>
        private bool Löschen()
        {
            var result = MessageboxResult.None;
            if (LöschMessage != null)
            {
                var e = new FrageEventArgs(GetLöschFrage());
                LöschMessage?.Invoke(this, e);
                result = e.Result;
            }

            return result == MessageboxResult.Yes || result == MessageboxResult.None;
        }

        private string GetLöschFrage()
        {
            if(SelectedInfo == null) throw new NullReferenceException(nameof(SelectedInfo));
            // The plural noun for the question: Adresse gives "Adressen", Gebäude gives
            // "Gebäuden", and any other type gives "Wohnungen".
            var temp = _typ == InfoTyp.Adresse ? "Adressen" : _typ == InfoTyp.Gebäude ? "Gebäuden" : "Wohnungen";

            return $"Soll das Feld '{SelectedInfo.Bezeichnung}' wirklich aus allen {temp} gelöscht werden?";
        }

        #endregion

        /// <summary>
        /// Stored entries (Id not 0) whose EditState changed are included, and those now empty are
        /// marked Deleted; new entries (Id 0) are added only if they have text. So a new row left
        /// empty is skipped, and a stored row that was cleared becomes a delete.
        /// </summary>
        public List<Info> GetChanges()
        {
            if (Infos != null)
            {
                var alle = Infos.ToList().Where(x=> x!=null).Select(x => x.Original).ToList();
                var changes =   alle.FindAll(x => x is {} && x.Id != 0 && x.EditState != EditState.Unchanged);
                foreach (var info in changes)
                {
                    if (String.IsNullOrEmpty(info.Inhalt))
                        info.EditState = EditState.Deleted;
                }

                changes.AddRange(alle.FindAll(x => x is {Id: 0} && !String.IsNullOrEmpty(x.Inhalt)));
                return changes;
            }

            return null;
        }

        private void LoadData()
        {
            Logger.Log("InfosViewModel.LoadData()");
            Logger.IndentLevel++;
            Infos = new ObservableCollection<CustomInfoView>(SelectData());
            Logger.IndentLevel--;
            Logger.Log("InfosViewModel.LoadData()-finisch");
        }

        [NotNull]
        private List<CustomInfoView> SelectData()
        {
            var ret = new List<CustomInfoView>();
            var categories = new InfokategorienManager(Database).Select(_typ);
            categories.Sort();
            // Without an owner id nothing is queried, and every category gets a new empty entry.
            var einträge = _id == null ? new List<Info>() : new InfoManager(Database).Select(_typ, _id.Value);
            foreach (var categorie in categories)
            {
                // Find takes the first stored Info with this category id, so each category shows
                // one entry.
                var info = einträge.Find(x => x is {InfokategorieId: var id} && id == categorie.Id) ?? GetNewCustomInfo(categorie.Id);
                ret.Add(new CustomInfoView(info, categorie));
            }

            return ret;
        }

        [NotNull]
        private Info GetNewCustomInfo(int categorieId)
        {
            var info = new Info {InfokategorieId = categorieId};
            info.Constructed();

            // The new entry is tied to the current owner id, which may be null until SetId.
            if (_typ == InfoTyp.Adresse) info.AdresseId = _id;
            else if (_typ == InfoTyp.Gebäude) info.GebäudeId = _id;
            else info.WohnungId = _id;

            return info;
        }

        private ObservableCollection<CustomInfoView> _infos;
        private string _bemerkung;
    }
}
