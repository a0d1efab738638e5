/*
 * Keeps a sorted, observable list of bank account overview rows and a selected row for binding.
 * Refresh hands off to the base worker, whose BackgroundWork override builds a fresh collection
 * from SelectGlobale and replaces Items. Between reloads, static BankkontenManager events patch
 * the existing collection one row at a time. A database switch triggers a full reload instead. The
 * static subscriptions made in the constructor stay in place until Dispose removes them.
 */
#nullable enable

using Lib.Annotations;
using Lib.DB;
using Lib.Manager;
using Lib.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lib.ViewModels.DataOverview
{
    public class BankkontenViewModel : BaseWorkerViewModel
    {
        private ObservableCollection<BankkontoOverview>? _items;
        private BankkontoOverview? _selectedItem;
        private bool _ribbonVisible;

        public BankkontenViewModel()
        {
            AddEvents();
        }

        /// <summary>
        /// Handlers are attached to static events, so the managers keep this instance reachable
        /// until RemoveEvents runs from Dispose.
        /// </summary>
        private void AddEvents()
        {
            DatabaseFactory.DatabaseChanged          += DatabaseFactory_DatabaseChanged;
            BankkontenManager.Deleted                += BankkontenManager_Deleted;
            BankkontenManager.Inserted               += BankkontenManager_Inserted;
            BankkontenManager.Updated                += BankkontenManager_Updated;
        }

        private void RemoveEvents()
        {
            DatabaseFactory.DatabaseChanged          -= DatabaseFactory_DatabaseChanged;
            BankkontenManager.Deleted                -= BankkontenManager_Deleted;
            BankkontenManager.Inserted               -= BankkontenManager_Inserted;
            BankkontenManager.Updated                -= BankkontenManager_Updated;
        }


        private void DatabaseFactory_DatabaseChanged(object? sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// Matches on Id and replaces only the first matching row. Assigning into the slot makes
        /// the ObservableCollection raise a Replace change, so bound views pick up the new wrapper.
        /// A Bankkonto that is not in the list is ignored.
        /// </summary>
        private void BankkontenManager_Updated(object? sender, EventArgs e)
        {
            if (sender is Bankkonto bk && Items != null)
            {
                var obj = Items.FirstOrDefault(x => x != null && x.Original.Id == bk.Id);
                if (obj != null)
                {
                    var index = Items.IndexOf(obj);
                    Items[index] = new BankkontoOverview(bk);
                }
            }
        }

        /// <summary>
        /// The new row is appended at the end, so it sits outside the sort order until the next
        /// reload. If Items is still null, the insert is dropped.
        /// </summary>
        private void BankkontenManager_Inserted(object? sender, EventArgs e)
        {
            if (sender is Bankkonto bk)
            {
                Items?.Add(new BankkontoOverview(bk));
            }
        }

        private void BankkontenManager_Deleted(object? sender, EventArgs e)
        {
            if (sender is Bankkonto bk && Items != null)
            {
                var obj = Items.FirstOrDefault(x => x != null && x.Original.Id == bk.Id);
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

        public ObservableCollection<BankkontoOverview>? Items
        {
            get => _items;
            set
            {
                // Comparison is by reference, so a new collection from GetData always differs and
                // each load raises PropertyChanged.
                if (Equals(value, _items))
                {
                    return;
                }
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public BankkontoOverview? SelectedItem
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

        public void Dispose()
        {
            DisposeWorker();
            RemoveEvents();
        }

        protected override void BackgroundWork(Database db) => Items = GetData(db);

        /// <summary>
        /// The list is sorted before wrapping, so the row order follows Sort rather than the query.
        /// </summary>
        private ObservableCollection<BankkontoOverview> GetData(Database db)
        {
            var manager = new BankkontenManager(db);
            var data    = manager.SelectGlobale();
            data.Sort();
            return BankkontoOverview.GetCollection(data);
        }
    }
}
