/*
 * Keeps a sorted, observable list of SEPA mandate overview rows and a selected row for binding.
 * Refresh starts the base worker, whose BackgroundWork override replaces Items with a newly loaded
 * and sorted collection. Between loads, static SepamandateManager events insert, replace or remove
 * single rows in place, and a database switch forces a full reload. Dispose detaches the handlers
 * after disposing the worker.
 */
using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lib.ViewModels.DataOverview
{
    public class SepamandateViewModel : BaseWorkerViewModel
    {
        private ObservableCollection<SepaMandatOverview>? _items;
        private SepaMandatOverview? _selectedItem;
        private bool _ribbonVisible;

        public SepamandateViewModel()
        {
            AddEvents();
        }

        /// <summary>
        /// Handlers go on static events, so the managers hold this instance until RemoveEvents
        /// runs.
        /// </summary>
        private void AddEvents()
        {
            DatabaseFactory.DatabaseChanged          += DatabaseFactory_DatabaseChanged;
            SepamandateManager.Deleted               += SepamandateManager_Deleted;
            SepamandateManager.Updated               += SepamandateManager_Updated;
            SepamandateManager.Inserted              += SepamandateManager_Inserted;
        }

        /// <summary>
        /// Disposes the worker before detaching the static handlers, so Dispose needs nothing else.
        /// </summary>
        private void RemoveEvents()
        {
            DisposeWorker();
            DatabaseFactory.DatabaseChanged          -= DatabaseFactory_DatabaseChanged;
            SepamandateManager.Deleted               -= SepamandateManager_Deleted;
            SepamandateManager.Updated               -= SepamandateManager_Updated;
            SepamandateManager.Inserted              -= SepamandateManager_Inserted;
        }

        private void DatabaseFactory_DatabaseChanged(object? sender, EventArgs e)
        {
            Refresh();
        }


        /// <summary>
        /// Appends at the end, outside the sort order until the next load. Nothing happens while
        /// Items is null.
        /// </summary>
        private void SepamandateManager_Inserted(object? sender, EventArgs e)
        {
            if (sender is SepaMandat mandat)
            {
                Items?.Add(new SepaMandatOverview(mandat));
            }
        }

        /// <summary>
        /// Finds the first row with the mandate's Id and assigns a new wrapper into its slot, which
        /// raises a Replace change for bound views. A mandate that is not in the list is ignored.
        /// </summary>
        private void SepamandateManager_Updated(object? sender, EventArgs e)
        {
            if (sender is SepaMandat mandat && Items != null)
            {
                var obj = Items.FirstOrDefault(x => x != null && x.Original.Id == mandat.Id);
                if (obj != null)
                {
                    var index = Items.IndexOf(obj);
                    Items[index] = new SepaMandatOverview(mandat);
                }
            }
        }


        /// <summary>
        /// Removes only the first row whose Id matches. Null entries are skipped by the lookup.
        /// </summary>
        private void SepamandateManager_Deleted(object? sender, EventArgs e)
        {
            if (sender is SepaMandat mandat && Items != null)
            {
                var obj = Items.FirstOrDefault(x => x != null && x.Original.Id == mandat.Id);
                if (obj != null)
                {
                    Items.Remove(obj);
                }
            }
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

        public ObservableCollection<SepaMandatOverview>? Items
        {
            get => _items;
            set
            {
                // Compares by reference, so every newly loaded collection raises PropertyChanged.
                if (Equals(value, _items))
                {
                    return;
                }
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public SepaMandatOverview? SelectedItem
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

        public void Refresh() => StartWorker();

        protected override void BackgroundWork(Database db) => Items = GetData(db);


        /// <summary>
        /// Loads all mandates through Select and sorts them before wrapping, so the row order
        /// follows Sort.
        /// </summary>
        private ObservableCollection<SepaMandatOverview>? GetData(Database db)
        {
            var manager = new SepamandateManager(db);
            var data    = manager.Select();
            data.Sort();
            return SepaMandatOverview.GetCollection(data);
        }


        public void Dispose()
        {
            RemoveEvents();
        }
    }
}
