/*
 * Keeps a list of document rows for one parent record (address, building or other) in step with
 * the database. SetParent chooses the parent and reloads through the worker base class, and the
 * BackgroundWork override replaces Items. The static DokumentenManager events then insert, remove
 * or replace single rows without a full reload. Selecting a row sets PicturePath when the row is a
 * picture whose file exists. Dispose unhooks the static events; until then they hold on to this
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Lib.Annotations;
using Lib.DB;
using Lib.Enums;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels
{
    public class DokumentenPanelViewModel : BaseWorkerViewModel
    {
        private InfoTyp _parentTyp;
        private int? _parentId;
        /// <summary>
        /// Loaded once in the constructor; the event handlers and GetData all resolve category
        /// names from this list.
        /// </summary>
        private readonly List<DokumentKategorie> _dokumentKategorien;
        private ObservableCollection<DokumentViewModel> _items;
        private DokumentViewModel _selectedItem;
        private string _picturePath;
        private bool _addIsEnabled;

        public DokumentenPanelViewModel()
        {
            // ReSharper disable once PossibleNullReferenceException
            _dokumentKategorien = new DokumentKategorienManager(Global.Database).SelectSortiert();
            // The events are static, so this instance stays subscribed until Dispose calls
            // RemoveEVents.
            AddEvents();
        }

        private void AddEvents()
        {
            DokumentenManager.Deleted += DokumentenManager_Deleted;
            DokumentenManager.Inserted += DokumentenManager_Inserted;
            DokumentenManager.Updated += DokumentenManager_Updated;
        }

        private void RemoveEVents()
        {
            DokumentenManager.Deleted -= DokumentenManager_Deleted;
            DokumentenManager.Inserted -= DokumentenManager_Inserted;
            DokumentenManager.Updated -= DokumentenManager_Updated;
        }

        private void DokumentenManager_Inserted(object sender, EventArgs e)
        {
            Dokument dok = sender as Dokument;
            // Matches on parent type alone; a category that is not found gives an empty name.
            if (dok != null && dok.ParentTyp == _parentTyp)
            {
                // ReSharper disable once AssignNullToNotNullAttribute
                if (Items == null)
                {
                    return;
                }

                DokumentKategorie dokKat = _dokumentKategorien.Find(x => x.Id == dok.DokumentKategorieId);
                Items.Add(new DokumentViewModel(dok.GetCopyUnchanged(), dokKat?.Bezeichnung ?? ""));
            }
        }

        private void DokumentenManager_Deleted(object sender, EventArgs e)
        {
            Dokument dok = sender as Dokument;

            if (dok != null)
            {
                // ReSharper disable once AssignNullToNotNullAttribute
                if (Items == null)
                {
                    return;
                }

                // Rows are matched by document Id; a document without a row here is ignored.
                DokumentViewModel item = (from x in Items
                                          where x?.Original.Id == dok.Id
                                          select x)
                                          .FirstOrDefault();
                if (item != null)
                {
                    Items.Remove(item);
                }
            }
        }

        private void DokumentenManager_Updated(object sender, EventArgs e)
        {
            Dokument dok = sender as Dokument;
            if (dok != null)
            {
                // ReSharper disable once AssignNullToNotNullAttribute
                if (Items == null)
                {
                    return;
                }

                DokumentViewModel item = (from x in Items
                                          where x?.Original.Id == dok.Id
                                          select x)
                                          .FirstOrDefault();

                if (item != null)
                {
                    // Replacing the entry at its index keeps the row's position and raises a
                    // replace notification instead of a remove plus an add.
                    int index = Items.IndexOf(item);
                    DokumentKategorie dokKat = _dokumentKategorien.Find(x => x.Id == dok.DokumentKategorieId);

                    Items[index] = new DokumentViewModel(dok.GetCopyUnchanged(), dokKat?.Bezeichnung ?? "");

                    if (item.Original.Id == dok.Id)
                    {
                        PicturePath = dok.Pfad;
                    }
                }
            }
        }

        public ObservableCollection<DokumentViewModel> Items
        {
            get { return _items; }
            set
            {
                if (Equals(value, _items))
                {
                    return;
                }
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public DokumentViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (Equals(value, _selectedItem))
                {
                    return;
                }
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
                // Runs after the change notification, so listeners see the new SelectedItem before
                // PicturePath changes.
                SelectedItemChanged();
            }
        }

        public string PicturePath
        {
            get { return _picturePath; }
            set
            {
                if (value == _picturePath)
                {
                    return;
                }
                _picturePath = value;
                OnPropertyChanged(nameof(PicturePath));
            }
        }

        public bool AddIsEnabled
        {
            get { return _addIsEnabled; }
            set
            {
                if (value == _addIsEnabled)
                {
                    return;
                }
                _addIsEnabled = value;
                OnPropertyChanged(nameof(AddIsEnabled));
            }
        }

        public void SetParent(InfoTyp parentTyp, int? parentId)
        {
            // Reloads only when type or id actually differ; Add is enabled only while a parent id
            // exists, e.g. a parent with a null id keeps it off.
            if (parentId != _parentId || parentTyp != _parentTyp)
            {
                _parentTyp = parentTyp;
                _parentId = parentId;
                AddIsEnabled = _parentId.HasValue;
                Refresh();
            }
        }

        public InfoTyp ParentTyp => _parentTyp;

        public int? ParentId => _parentId;

        public Dokument GetNewDokument()
        {
            // Needs a stored parent: a null or 0 id throws, e.g. SetParent(Adresse, null) followed
            // by this call fails.
            if (_parentId.HasValue == false || _parentId == 0)
            {
                throw new ApplicationException("Speichern Sie zuerst die Daten!");
            }

            Dokument dok = new Dokument();
            SetId(dok);

            return dok;
        }

        private void SetId([NotNull] Dokument dok)
        {
            // Adresse sets AdresseId, Gebäude sets GebäudeId, and every other parent type sets
            // WohnungId.
            if (_parentTyp == InfoTyp.Adresse)
            {
                dok.AdresseId = _parentId;
            }
            else if (_parentTyp == InfoTyp.Gebäude)
            {
                dok.GebäudeId = _parentId;
            }
            else
            {
                dok.WohnungId = _parentId;
            }
        }

        public void DokumentLöschen([NotNull] DokumentViewModel dokumentViewModel)
        {
            Dokument dok = dokumentViewModel.Original;
            // Deletion is requested by state: the row's Original is marked Deleted and handed to
            // UpdateTrans, so that object itself is changed.
            dok.EditState = EditState.Deleted;

            new DokumentenManager(Global.Database).UpdateTrans(dok);
        }

        public void Refresh()
        {
            StartWorker();
        }

        public void Dispose()
        {
            DisposeWorker();
            // This is the only place the static event handlers are removed.
            RemoveEVents();
        }

        private void SelectedItemChanged()
        {
            PicturePath = GetPicturePath();
        }

        private string GetPicturePath()
        {
            // Returns null when nothing is selected, the document is not a picture, or the file is
            // missing, so PicturePath becomes null.
            if (SelectedItem != null && SelectedItem.Original.IsPicture() && File.Exists(SelectedItem.Original.Pfad))
            {
                return SelectedItem.Original.Pfad;
            }
            return null;
        }

        protected override void BackgroundWork([NotNull] Database db)
        {
            Items = GetData(db);
        }

        [CanBeNull]
        private ObservableCollection<DokumentViewModel> GetData([NotNull] Database db)
        {
            // Without a parent id, GetData returns null, which leaves Items null rather than
            // empty.
            if (_parentId != null)
            {
                return DokumentViewModel.GetCollection(new DokumentenManager(db).SelectByParent(_parentTyp, _parentId.Value),
                                                       _dokumentKategorien);
            }

            return null;
        }
    }
}
