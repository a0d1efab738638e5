/*
 * Keeps the text of a search box and a flag for a hint. Setting SearchText raises a property
 * change and sets EinladungVisible to true only while the text is null or empty. It then raises
 * SearchtextChanged with the new text.
 */
using System;
using Lib.Events;
using Lib.ViewModels;

namespace WpfControls.Classes
{
    public class SearchControlViewModel : BaseViewModel
    {
        string _searchText;
        bool _einladungVisible;
        public EventHandler<StringEventArgs> SearchtextChanged;

        public SearchControlViewModel()
        {
            // The backing text starts as null, so the flag starts true to match an empty search.
            EinladungVisible = true;
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // Assigning an unchanged value returns before any notification, so listeners see
                // each distinct value once.
                if (value == _searchText) return;
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));

                EinladungVisible = string.IsNullOrEmpty(_searchText);

                SearchtextChanged?.Invoke(this, new StringEventArgs(SearchText));
            }
        }

        public bool EinladungVisible
        {
            get { return _einladungVisible; }
            set
            {
                if (value == _einladungVisible) return;
                _einladungVisible = value;
                OnPropertyChanged(nameof(EinladungVisible));
            }
        }
    }
}
