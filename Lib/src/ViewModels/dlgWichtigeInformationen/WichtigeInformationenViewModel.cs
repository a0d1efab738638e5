using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lib.DB;
using Lib.Manager;
using Lib.Model;

namespace Lib.ViewModels.dlgWichtigeInformationen
{
    /// <summary>
    /// View model for the important-notices dialog: holds the loaded entries, the read/unread
    /// filter and the entry currently shown.
    /// </summary>
    public class WichtigeInformationenViewModel : BaseViewModel
    {
        private List<ImportantInfoFilter> _filter;
        private ImportantInfoFilter _selectedFilter;
        private readonly Database _database;

        public WichtigeInformationenViewModel()
        {
            _database = Global.ZentralDatabase;
            Filter = new List<ImportantInfoFilter>
                     {
                         new ImportantInfoFilter
                         {
                             FilterName  = "Ungelesen",
                             FilterState = FilterState.Unread
                         },
                         new ImportantInfoFilter
                         {
                             FilterName  = "Alle",
                             FilterState = FilterState.All
                         }
                     };
            // Must run after Filter is set, because LoadData picks SelectedFilter from Filter by
            // index.
            LoadData();
        }

        private List<FaqEntry> FaqEntriesFromJson { get; set; }

        /// <summary>
        /// Marks the active entry read once; an entry already read or a null ActiveFaq leaves the
        /// database untouched, so no second calendar entry is written.
        /// </summary>
        public void SetAktiveItemReaded()
        {
            if (ActiveFaq != null && ActiveFaq.HasBeenRead == false)
            {
                var faqReaded = new FaqReaded
                                {
                                    FaqId = ActiveFaq.FaqId
                                };
                new FaqReadedManager(_database).Update(faqReaded);
                if (ActiveFaq.CreateCalenderEvent)
                {
                    var termin = new Termin
                                 {
                                     Betreff = ActiveFaq.Title,
                                     Von     = ActiveFaq.CalenderEventFrom,
                                     Bis     = ActiveFaq.CalenderEventTo
                                 };
                    // The calendar entry is stored only on the first read of an entry that asks
                    // for one.
                    new TermineManager(Global.Database).Update(termin);
                }

                // Set last, so the flag changes only after both database updates returned without
                // throwing.
                ActiveFaq.HasBeenRead = true;
            }
        }

        /* -------------------------------------------------------------------------------
         * Values for user bindings 
         * ------------------------------------------------------------------------------- */
        public List<ImportantInfoFilter> Filter
        {
            get => _filter;
            private set
            {
                _filter = value;
                OnPropertyChanged(nameof(Filter));
            }
        }

        public ImportantInfoFilter SelectedFilter
        {
            get => _selectedFilter;
            set
            {
                // Ignores any filter change before LoadData has filled the list; the filter then
                // stays null until loading.
                if (FaqEntriesFromJson == null)
                {
                    return;
                }

                if (_selectedFilter == value)
                {
                    return;
                }

                _selectedFilter = value;
                OnPropertyChanged(nameof(SelectedFilter));
                FilterChanged();
            }
        }

        private void FilterChanged()
        {
            FaqEntries = new ObservableCollection<FaqEntry>(GetListGefiltert());
        }

        /// <summary>
        /// Unread shows only unread entries; All and Read both fall through and show everything,
        /// unread first, then by OrderBy.
        /// </summary>
        private List<FaqEntry> GetListGefiltert()
        {
            var list = FaqEntriesFromJson;
            if (SelectedFilter.FilterState == FilterState.Unread)
            {
                list = list.FindAll(x => x.HasBeenRead == false);
            }

            list = list.OrderBy(x => x.HasBeenRead).ThenBy(x => x.OrderBy).ToList();
            return list;
        }

        public ObservableCollection<FaqEntry> FaqEntries
        {
            get => _faqEntries;
            set
            {
                if (Equals(value, _faqEntries))
                {
                    return;
                }

                _faqEntries = value;
                OnPropertyChanged(nameof(FaqEntries));
            }
        }

        private FaqEntry      _activeFaq;
        private ObservableCollection<FaqEntry> _faqEntries;

        public FaqEntry ActiveFaq
        {
            get => _activeFaq;
            set
            {
                if (Equals(value, _activeFaq))
                {
                    return;
                }

                _activeFaq = value;
                OnPropertyChanged(nameof(ActiveFaq));
            }
        }

        private void LoadData()
        {
            var list = new FaqReadedManager(_database).SelectFaqList(true);
            list = list.OrderBy(x => x.HasBeenRead).ToList();

            FaqEntriesFromJson = list;
            // Index 1 is "Alle" and index 0 is "Ungelesen": once any entry has been read, all
            // entries are shown.
            SelectedFilter = list.Any(entry => entry.HasBeenRead) ? Filter[1] : Filter[0];
        }

        public enum FilterState
        {
            All,
            Read,
            Unread
        }


        public class ImportantInfoFilter
        {
            public FilterState FilterState { get; set; }
            public string      FilterName  { get; set; }
        }
    }
}
