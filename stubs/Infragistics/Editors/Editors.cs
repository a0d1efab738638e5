// Stand-in for the grid library's value editors (namespace Infragistics.Windows.Editors), each on
// the nearest WPF control: the masked and numeric editors on TextBox (Value parsed from the text in
// the current culture, within ValueConstraint), the date editor on DatePicker, the combo editor on
// ComboBox.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.Editors
{
    /// <summary>Bounds that a value must keep to; null means no bound.</summary>
    public class ValueConstraint
    {
        public object MinInclusive { get; set; }
        public object MaxInclusive { get; set; }

        internal bool Allows(object value)
        {
            if (!(value is IComparable comparable)) return true;
            return (MinInclusive == null || comparable.CompareTo(Convert.ChangeType(MinInclusive, value.GetType(), CultureInfo.InvariantCulture)) >= 0)
                && (MaxInclusive == null || comparable.CompareTo(Convert.ChangeType(MaxInclusive, value.GetType(), CultureInfo.InvariantCulture)) <= 0);
        }
    }

    /// <summary>
    /// This stub applies no input mask: it parses the whole text with the type converter of
    /// ValueType. The grid library's masked editor restricts typing to the pattern in its Mask
    /// property.
    /// </summary>
    public class XamMaskedEditor : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(XamMaskedEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((XamMaskedEditor)d).OnValueChanged()));

        public static readonly DependencyProperty ValueTypeProperty = DependencyProperty.Register(
            "ValueType", typeof(Type), typeof(XamMaskedEditor), new PropertyMetadata(typeof(string)));

        private bool _fromText;
        private bool _fromValue;

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public Type ValueType
        {
            get => (Type)GetValue(ValueTypeProperty);
            set => SetValue(ValueTypeProperty, value);
        }

        public ValueConstraint ValueConstraint { get; set; }

        private void OnValueChanged()
        {
            if (_fromText) return;
            _fromValue = true;
            try
            {
                Text = Convert.ToString(Value, CultureInfo.CurrentCulture);
            }
            finally
            {
                _fromValue = false;
            }
        }

        /// <summary>Text that reads as a ValueType value within the constraint becomes Value; empty text gives null.</summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_fromValue) return;
            object value = null;
            if (!string.IsNullOrWhiteSpace(Text))
            {
                var type = Nullable.GetUnderlyingType(ValueType) ?? ValueType ?? typeof(string);
                try
                {
                    value = TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.CurrentCulture, Text.Trim());
                }
                catch (Exception)
                {
                    // kein gültiger Wert: Value bleibt
                    return;
                }
                if (ValueConstraint != null && !ValueConstraint.Allows(value)) return;
            }
            _fromText = true;
            try
            {
                SetCurrentValue(ValueProperty, value);
            }
            finally
            {
                _fromText = false;
            }
        }
    }

    public class XamNumericEditor : XamMaskedEditor
    {
        static XamNumericEditor()
        {
            ValueTypeProperty.OverrideMetadata(typeof(XamNumericEditor), new PropertyMetadata(typeof(double)));
        }
    }

    public class XamDateTimeEditor : DatePicker
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(XamDateTimeEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((XamDateTimeEditor)d).SetCurrentValue(SelectedDateProperty, e.NewValue as DateTime?)));

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            if (!Equals(Value as DateTime?, SelectedDate)) SetCurrentValue(ValueProperty, SelectedDate);
        }
    }

    /// <summary>ComboBox whose Value is the selected item's ValuePath property.</summary>
    public class XamComboEditor : ComboBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(XamComboEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((XamComboEditor)d).SetCurrentValue(SelectedValueProperty, e.NewValue)));

        public static readonly DependencyProperty ValuePathProperty = DependencyProperty.Register(
            "ValuePath", typeof(string), typeof(XamComboEditor),
            new PropertyMetadata(null, (d, e) => ((XamComboEditor)d).SelectedValuePath = (string)e.NewValue));

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public string ValuePath
        {
            get => (string)GetValue(ValuePathProperty);
            set => SetValue(ValuePathProperty, value);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem != null && !Equals(Value, SelectedValue)) SetCurrentValue(ValueProperty, SelectedValue);
        }
    }
}
