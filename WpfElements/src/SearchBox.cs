/*
 * Provides a search field control whose text lives in the two-way-bindable Suchtext property, with
 * its template parts wired up in OnApplyTemplate. Each change of Suchtext updates the placeholder
 * TextBlock and then raises a bubbling TextChanged event with the old and new text. Pressing Enter
 * with non-blank text, or clicking the search button, raises Search. The clear button empties
 * Suchtext and then raises SearchStop. Template parts that are absent are simply not wired.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WpfElements
{
    [TemplatePart(Name = "PART_NoText", Type=typeof(TextBlock ))]
    public class SearchBox : Control
    {
        /// <summary>
        /// Holds the template's PART_NoText placeholder. It stays null until OnApplyTemplate finds
        /// that part, and the visibility helper skips it while it is null.
        /// </summary>
        public TextBlock TextBlock;

        public static DependencyProperty SuchtextProperty;
        public static readonly RoutedEvent TextChangedEvent;
        public static readonly RoutedEvent SearchEvent;
        public static readonly RoutedEvent SearchStopEvent;

        public string Suchtext
        {
            get => (string)GetValue(SuchtextProperty);
            set => SetValue(SuchtextProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<string> TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        public event RoutedEventHandler Search
        {
            add { AddHandler(SearchEvent, value); }
            remove { RemoveHandler(SearchEvent, value); }
        }

        public event RoutedEventHandler SearchStop
        {
            add { AddHandler(SearchStopEvent, value); }
            remove { RemoveHandler(SearchStopEvent, value); }
        }

        static SearchBox()
        {
            var dependencyType = typeof(SearchBox);
            DefaultStyleKeyProperty.OverrideMetadata(dependencyType, new FrameworkPropertyMetadata(dependencyType));
            // Two-way by default, so a binding on Suchtext without a Mode writes edits back to its
            // source. The default is an empty string, not null.
            var metadata = new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged);
            SuchtextProperty = DependencyProperty.Register(nameof(Suchtext), typeof(string), dependencyType, metadata);

            TextChangedEvent = EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<string>), dependencyType);
            SearchEvent = EventManager.RegisterRoutedEvent("Search", RoutingStrategy.Bubble, typeof(RoutedEventHandler), dependencyType);
            SearchStopEvent = EventManager.RegisterRoutedEvent("SearchStop", RoutingStrategy.Bubble, typeof(RoutedEventHandler), dependencyType);
        }

        private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = (SearchBox)sender;
            var newValue = (string)e.NewValue;
            var oldValue = (string)e.OldValue;

            // The placeholder is updated before the event is raised, so TextChanged handlers
            // already see it in the state that matches the new text.
            SetTextblockVisibility(control);

            var args = new RoutedPropertyChangedEventArgs<string>(oldValue, newValue);
            args.RoutedEvent = TextChangedEvent;
            control.RaiseEvent(args);
        }

        private static void SetTextblockVisibility(SearchBox searchBox)
        {
            if (searchBox.TextBlock != null)
            {
                // Only null or empty text shows the placeholder. A single space counts as text and
                // hides it.
                if (string.IsNullOrEmpty(searchBox.Suchtext))
                {
                    searchBox.TextBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    searchBox.TextBlock.Visibility = Visibility.Hidden;
                }
            }
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The initial placeholder state is set here. It is updated again on every
            // Suchtext change.
            if (GetTemplateChild("PART_NoText") is TextBlock noTextBlock)
            {
                TextBlock = noTextBlock;
                SetTextblockVisibility(this);
            }

            if (GetTemplateChild("PART_SearchButton") is Button searchButton)
            {
                searchButton.Click += BtnSearch_Click;
            }

            if (GetTemplateChild("PART_ClearButton") is Button clearButton)
            {
                clearButton.Click += BtnClear_Click;
            }

            if (GetTemplateChild("PART_TextBox") is TextBox txtSuchtext)
            {
                txtSuchtext.KeyDown += TextBox_KeyDown;
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter with whitespace-only text is not marked handled and raises nothing. The search
            // button, by contrast, raises Search whatever the text.
            if (e.Key == Key.Return)
            {
                var textbox = sender as TextBox;
                if (textbox != null && !string.IsNullOrWhiteSpace(textbox.Text))
                {
                    // Keeps other KeyDown handlers along the route from acting on this Enter
                    // press.
                    e.Handled = true;

                    var newEventArgs = new RoutedEventArgs(SearchEvent);
                    RaiseEvent(newEventArgs);
                }
            }
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            // If the text was non-empty, this assignment fires OnTextChanged, so TextChanged
            // reaches listeners before SearchStop. If the text was already empty, no TextChanged
            // is raised.
            Suchtext = string.Empty;

            // Zugeschickt wird nichts, weil das ja über die gebundenen Properties passiert.
            var newEventArgs = new RoutedEventArgs(SearchStopEvent);
            RaiseEvent(newEventArgs);
        }

        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            var newEventArgs = new RoutedEventArgs(SearchEvent);
            RaiseEvent(newEventArgs);
        }
    }
}
