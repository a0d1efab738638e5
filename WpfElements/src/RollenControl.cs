/*
 * Defines a button that stands for one role entry. It shows Bezeichnung as its content and carries
 * a type, ids and an optional close button taken from its template. Each instance gets a running
 * ControlId in its constructor. That id travels in the bubbling CloseClicked event when the close
 * button is clicked. CompareTo orders controls by type value, then by label.
 */
using System.Windows;
using System.Windows.Controls;
using WpfElements.Enums;

namespace WpfElements
{
    public class RollenControl : Button, System.IComparable<RollenControl>
    {
        static RollenControl()
        {
            // Makes WPF look up the default style keyed by this type, so the control can have its
            // own template with PART_CloseButton instead of using Button's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RollenControl),
                new FrameworkPropertyMetadata(typeof(RollenControl)));
        }

        public static DependencyProperty ControlTypeProperty = DependencyProperty.Register("ControlType", typeof(RollenType), typeof(RollenControl), new PropertyMetadata(RollenType.Sonstige));
        /// <summary>
        /// Visibility is pushed into the template's PART_CloseButton. That part exists only after
        /// the template is applied, so the current value is also pushed when the template is
        /// applied.
        /// </summary>
        public static DependencyProperty CloseVisibilityProperty = DependencyProperty.Register("CloseVisibility", typeof(bool), typeof(RollenControl), new PropertyMetadata(false, PropertyChangedCallback));

        /// <summary>
        /// Does nothing while the template is not applied, because GetTemplateChild then finds no
        /// part. Hidden, not Collapsed, keeps the close button's layout space reserved.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is RollenControl control)
            {
                if (control.GetTemplateChild("PART_CloseButton") is Button closeButton)
                {
                    if (e.NewValue is bool closeVisibility)
                    {
                        closeButton.Visibility = closeVisibility ? Visibility.Visible : Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// Static and shared by every instance. Both constructors pass through the parameterless
        /// one, so the first control gets ControlId 1, the next gets 2, and so on.
        /// </summary>
        private static int _idCounter;

        public RollenControl()
        {
            ControlId = ++_idCounter;
        }

        public RollenControl(RollenType type, string bezeichnung) : this()
        {
            ControlType = type;
            Bezeichnung = bezeichnung;
        }

        public RollenType ControlType
        {
            get => (RollenType) GetValue(ControlTypeProperty);
            set => SetValue(ControlTypeProperty,value);
        }

        public bool CloseVisibility
        {
            get => (bool) GetValue(CloseVisibilityProperty);
            set => SetValue(CloseVisibilityProperty,value);
        }
        public int ControlId { get; }
        public int Id { get; set; }
        public int RolleId { get; set; }
        public string Bezeichnung
        {
            get => Content.ToString();
            set => Content = value;
        }

        public int ControlTypeInt => (int)ControlType;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (GetTemplateChild("PART_CloseButton") is Button closeButton)
            {
                closeButton.Click += CloseButton_Click;
                closeButton.Visibility = CloseVisibility ? Visibility.Visible : Visibility.Hidden;
            }
        }
        public static readonly RoutedEvent CloseClickedEvent = EventManager.RegisterRoutedEvent("CloseClicked", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<int>), typeof(RollenControl));

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Old and new value both carry ControlId, so a handler higher up the tree can tell
            // which control's close button was clicked.
            RoutedPropertyChangedEventArgs<int> args = new RoutedPropertyChangedEventArgs<int>(ControlId, ControlId);
            args.RoutedEvent = CloseClickedEvent;
            RaiseEvent(args);
        }

        public int CompareTo(RollenControl other)
        {
            // Equal types give 0 here, so labels decide and "Anna" sorts before "Bernd" under the
            // current culture. Unequal types decide the order alone.
            var result = ControlTypeInt.CompareTo(other.ControlTypeInt);
            if (result == 0)
            {
                result = string.Compare(Bezeichnung, other.Bezeichnung, System.StringComparison.CurrentCulture);
            }
            return result;
        }
    }
}
