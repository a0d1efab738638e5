// Stand-in for the grid library's field model (namespace Infragistics.Windows.DataPresenter):
// fields (columns) with their settings, widths and bindings, grouped into field layouts.
using System;
using Infragistics.DataPresenter;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Infragistics.Windows.Helpers;

namespace Infragistics.Windows.DataPresenter
{
    public enum BindingType
    {
        UseNameBinding,
        UseAlternateBinding,
        Unbound
    }

    public enum AutoFitMode
    {
        Default,
        Always,
        Never
    }

    [Flags]
    public enum FieldAutoSizeOptions
    {
        Label = 1,
        DataCells = 2,
        All = Label | DataCells
    }

    public enum FieldAutoSizeScope
    {
        ViewableRecords
    }

    /// <summary>Width of a field: a pixel value, Auto or star ("*", "2*"); default means the grid's default.</summary>
    [TypeConverter(typeof(FieldLengthConverter))]
    public struct FieldLength
    {
        internal readonly DataGridLength? Length;

        public FieldLength(double value)
        {
            Length = new DataGridLength(value);
        }

        internal FieldLength(DataGridLength length)
        {
            Length = length;
        }

        public static FieldLength Auto => new FieldLength(DataGridLength.Auto);

        public double Value => Length?.Value ?? 0;
    }

    public class FieldLengthConverter : TypeConverter
    {
        private static readonly DataGridLengthConverter Inner = new DataGridLengthConverter();

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return Inner.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return new FieldLength((DataGridLength)Inner.ConvertFrom(context, culture, value));
        }
    }

    /// <summary>Settings of one field or, set on the grid, of all fields.</summary>
    public class FieldSettings
    {
        public bool? AllowEdit { get; set; }
        public Style CellValuePresenterStyle { get; set; }
        public Type EditorType { get; set; }
        public Style EditorStyle { get; set; }
    }

    /// <summary>Settings of the grid's field layouts.</summary>
    public class FieldLayoutSettings
    {
        private AutoFitMode _autoFitMode;
        internal DataPresenterBase Owner;

        public bool AutoGenerateFields { get; set; } = true;
        public bool? AllowAddNew { get; set; }
        public bool? AllowDelete { get; set; }

        public AutoFitMode AutoFitMode
        {
            get => _autoFitMode;
            set
            {
                _autoFitMode = value;
                Owner?.UpdateColumnWidths();
            }
        }
    }

    /// <summary>One column of a field layout: shows the data item's property Name, or AlternateBinding.</summary>
    public class Field
    {
        private FieldLength _width;

        public string Name { get; set; }
        public object Label { get; set; }
        public FieldSettings Settings { get; set; }
        public virtual BindingType BindingType { get; set; } = BindingType.UseNameBinding;
        public BindingBase AlternateBinding { get; set; }
        public FieldLayout Owner { get; internal set; }

        /// <summary>Type of the property shown, once the layout has met its first data item.</summary>
        public Type DataType { get; internal set; }

        internal bool IsWritable;

        public FieldLength Width
        {
            get => _width;
            set
            {
                _width = value;
                Owner?.Owner?.UpdateColumnWidths();
            }
        }

        internal bool IsUnbound => BindingType == BindingType.Unbound;

        internal FieldSettings EffectiveSettings => Settings ?? Owner?.Owner?.FieldSettings;

        internal bool AllowEdit => !IsUnbound && IsWritable && (EffectiveSettings?.AllowEdit ?? Owner?.Owner?.FieldSettings?.AllowEdit ?? true);

        /// <summary>Path of the value below the data item, for sorting.</summary>
        internal string Path => IsUnbound ? null
            : BindingType == BindingType.UseAlternateBinding ? (AlternateBinding as Binding)?.Path?.Path : Name;

        internal object GetValue(DataRecord record)
        {
            if (record?.DataItem == null || IsUnbound) return null;
            return BindingType == BindingType.UseAlternateBinding
                ? ItemHelper.Evaluate(AlternateBinding, record.DataItem)
                : ItemHelper.GetValue(record.DataItem, Name);
        }

        internal Binding CreateBinding(DataRecord record, BindingMode mode)
        {
            if (record?.DataItem == null || IsUnbound) return null;
            if (BindingType == BindingType.UseAlternateBinding)
                return AlternateBinding is Binding b ? ItemHelper.Copy(b, record.DataItem, mode) : null;
            return new Binding(Name) { Source = record.DataItem, Mode = mode, ConverterCulture = CultureInfo.CurrentCulture };
        }

        /// <summary>Width that the label and the values of the viewable records need, in pixels.</summary>
        public double CalculateAutoSizeExtent(FieldAutoSizeOptions options, FieldAutoSizeScope scope)
        {
            var grid = Owner?.Owner;
            if (grid == null) return 0;
            var typeface = new Typeface(grid.FontFamily, grid.FontStyle, grid.FontWeight, grid.FontStretch);
            double Measure(object value)
            {
                var text = CellText.Format(value);
                return new FormattedText(text, CultureInfo.CurrentCulture, grid.FlowDirection, typeface, grid.FontSize, Brushes.Black).WidthIncludingTrailingWhitespace;
            }

            double width = 0;
            if ((options & FieldAutoSizeOptions.Label) != 0) width = Measure(Label ?? Name);
            if ((options & FieldAutoSizeOptions.DataCells) != 0)
            {
                foreach (var record in grid.Items.OfType<DataRecord>().Where(r => r.FieldLayout == Owner))
                    width = Math.Max(width, Measure(GetValue(record)));
            }
            // Platz für Zellränder und Innenabstand
            return width + 12;
        }
    }

    /// <summary>A field that shows no property of the data item; its cells are drawn by the cell style.</summary>
    public class UnboundField : Field
    {
        public UnboundField()
        {
            BindingType = BindingType.Unbound;
        }
    }

    /// <summary>A field whose cells show DisplayTemplate.</summary>
    public class TemplateField : Field
    {
        public DataTemplate DisplayTemplate { get; set; }
    }

    public class FieldCollection : ObservableCollection<Field>
    {
        private readonly FieldLayout _owner;

        internal FieldCollection(FieldLayout owner)
        {
            _owner = owner;
        }

        public Field this[string name] => this.FirstOrDefault(f => f.Name == name);

        protected override void InsertItem(int index, Field item)
        {
            item.Owner = _owner;
            base.InsertItem(index, item);
        }
    }

    /// <summary>The fields and summaries for the data items of one type.</summary>
    [ContentProperty("Fields")]
    public class FieldLayout
    {
        public FieldLayout()
        {
            Fields = new FieldCollection(this);
        }

        /// <summary>Type name or Type of the data items that this layout is for; null takes the first type met.</summary>
        public object Key { get; set; }
        public FieldCollection Fields { get; }
        public SummaryDefinitionCollection SummaryDefinitions { get; } = new SummaryDefinitionCollection();
        public DataPresenterBase DataPresenter => Owner;

        internal DataPresenterBase Owner;
        internal Type ItemType;

        internal bool Matches(Type type)
        {
            if (ItemType != null) return ItemType == type;
            return Key == null || Equals(Key, type) || Equals(Key, type.Name) || Equals(Key, type.FullName);
        }
    }

    public class FieldLayoutCollection : ObservableCollection<FieldLayout>
    {
    }
}
