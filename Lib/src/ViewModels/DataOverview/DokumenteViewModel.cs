/*
 * Shows buildings with their documents, optionally narrowed to one document category, together
 * with a caption and selection helpers for the archive navigation. The category id set through
 * SetDokumentenKategorie drives three things: the caption, the navigation item and the query in
 * GetData, which runs when Refresh starts the base worker. Finished update transactions from the
 * building, apartment and document managers, and a database switch, all cause a full reload rather
 * than patching single rows. Category names are read once at construction from Global.Database and
 * reused for every caption.
 */
#nullable enable

using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lib.Enums;

namespace Lib.ViewModels.DataOverview
{
    public class DokumenteViewModel : BaseWorkerViewModel
    {
        /// <summary>
        /// Null means no category filter. The value is also read by GetAktiveNaviItem and GetData.
        /// </summary>
        private          int?                        _dokumentKategorieId;
        private readonly List<DokumentKategorie>     _dokumentKategorien;
        private          ObservableCollection<GebäudeDokumente>? _items;
        private          object?                     _selectedItem;
        private          string?                     _listBezeichnung;
        private          bool                        _ribbonVisible;

        public DokumenteViewModel()
        {
            AddEvents();
            // The list is loaded once here, so later category changes are not reflected in
            // captions of this instance.
            _dokumentKategorien = new DokumentKategorienManager(Global.Database).SelectSortiert();
        }

        private void AddEvents()
        {
            DatabaseFactory.DatabaseChanged                      += DatabaseFactory_DatabaseChanged;
            GebäudenManager.UpdateTransactionBeendet             += GebäudenManager_UpdateTransactionBeendet;
            WohnungenManager.UpdateTransactionBeendet            += WohnungenManager_UpdateTransactionBeendet;
            DokumentenManager.UpdateTransactionBeendet           += DokumentenManager_UpdateTransactionBeendet;
        }

        

        /// <summary>
        /// The worker is disposed here before the static handlers are detached, so Dispose only
        /// needs to call this method.
        /// </summary>
        private void RemoveEvents()
        {
            DisposeWorker();
            DatabaseFactory.DatabaseChanged             -= DatabaseFactory_DatabaseChanged;
            GebäudenManager.UpdateTransactionBeendet    -= GebäudenManager_UpdateTransactionBeendet;
            WohnungenManager.UpdateTransactionBeendet   -= WohnungenManager_UpdateTransactionBeendet;
            DokumentenManager.UpdateTransactionBeendet  -= DokumentenManager_UpdateTransactionBeendet;
        }

        private void DokumentenManager_UpdateTransactionBeendet(object? sender, EventArgs e)
        {
            Refresh();
        }

        private void DatabaseFactory_DatabaseChanged(object? sender, EventArgs e)
        {
            Refresh();
        }

        private void GebäudenManager_UpdateTransactionBeendet(object? sender, EventArgs e)
        {
            Refresh();
        }

        private void WohnungenManager_UpdateTransactionBeendet(object? sender, EventArgs e)
        {
            Refresh();
        }


        public bool RibbonVisible
        {
            get => _ribbonVisible;
            set
            {
                if (value == _ribbonVisible)
                {
                    return;
                }
                _ribbonVisible = value;
                OnPropertyChanged(nameof(RibbonVisible));
            }
        }

        public ObservableCollection<GebäudeDokumente>? Items
        {
            get => _items;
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

        public object? SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(value, _selectedItem))
                {
                    return;
                }
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// Checks the selected object in order: a WohnungDokumente row gives its own Id, and a
        /// DokumentViewModel gives its WohnungId. Anything else, or an id of 0 or less, gives null.
        /// For example, a selected document with WohnungId null or 0 returns null even though a row
        /// is selected.
        /// </summary>
        public int? GetSelectedWohnungId()
        {
            if (_selectedItem != null )
            {
                if (_selectedItem is WohnungDokumente wd && wd.Original.Id > 0) return wd.Original.Id;
                if (_selectedItem is DokumentViewModel vm && vm.Original.WohnungId is > 0) return vm.Original.WohnungId;
            }

            return null;
        }

        /// <summary>
        /// Unlike the apartment lookup, a GebäudeDokumente row returns its Id without the
        /// greater-than-zero check. A WohnungDokumente row returns its GebäudeId as is. Only a
        /// DokumentViewModel is filtered by GebäudeId &gt; 0.
        /// </summary>
        public int? GetSelectedGebäudeId()
        {
            if (_selectedItem != null)
            {
                if (_selectedItem is GebäudeDokumente gb) return gb.Original.Id;
                if (_selectedItem is WohnungDokumente wd) return wd.Original.GebäudeId;
                if (_selectedItem is DokumentViewModel vm && vm.Original.GebäudeId is > 0) return vm.Original.GebäudeId;
            }

            return null;
        }

        public string? ListBezeichnung
        {
            get => _listBezeichnung;
            set
            {
                if (value == _listBezeichnung)
                {
                    return;
                }
                _listBezeichnung = value;
                OnPropertyChanged(nameof(ListBezeichnung));
            }
        }

        public void Refresh() => StartWorker();

        /// <summary>
        /// The id is stored before Refresh because GetData reads _dokumentKategorieId for the
        /// query. The caption is updated right away, not after the load finishes.
        /// </summary>
        public void SetDokumentenKategorie(int? dokumentKategorieId)
        {
            _dokumentKategorieId = dokumentKategorieId;
            ListBezeichnung      = GetListBezeichung(dokumentKategorieId);
            Refresh();
        }

        /// <summary>
        /// Ids 1 to 4 map to fixed archive items and null maps to all documents. Any other id, such
        /// as 7, falls through to ArchivSonstige.
        /// </summary>
        public NaviItems GetAktiveNaviItem()
        {
            return _dokumentKategorieId switch
            {
                1 =>  NaviItems.ArchivAbrechungen,
                2 =>  NaviItems.ArchivHeizkostenabrechnungen,
                3 =>  NaviItems.ArchivWirtschaftspläne,
                4 =>  NaviItems.ArchivMahnungen,
                null => NaviItems.ArchivAlleDokumente,
                _ =>  NaviItems.ArchivSonstige
            };
        }

        public int? GetDokumentenKategorie() => _dokumentKategorieId;
        
        public void Dispose()
        {
            RemoveEvents();
        }

        /// <summary>
        /// For example, null gives "Dokumentenarchiv - Alle Dokumente". For a set id, Find returns
        /// null if that id is not in the list loaded at construction, and the default text is kept.
        /// </summary>
        private string GetListBezeichung(int? id)
        {
            var text = "Alle Dokumente";
            if (id.HasValue)
            {
                text = _dokumentKategorien.Find(x =>x.Id == id)?.Bezeichnung ?? text;
            }

            return "Dokumentenarchiv - " + text;
        }

        protected override void BackgroundWork(Database db)
        {
            Items = GetData(db);
        }

        /// <summary>
        /// Loads buildings for the current category, passes them through the static
        /// FiltereGebäudeMitDokumenten and wraps the result into the bound collection type.
        /// </summary>
        private ObservableCollection<GebäudeDokumente> GetData(Database db)
        {
            var manager = new GebäudenManager(db);
            return GebäudeDokumente.GetCollection(GebäudenManager.FiltereGebäudeMitDokumenten(manager.SelectMitDokuments(_dokumentKategorieId)));
        }

       
    }
}
