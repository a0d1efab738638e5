// Stand-in for the grid library's presenters (namespace Infragistics.Windows.DataPresenter): the
// row that shows a record and the cell that shows, or edits, one field's value.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Infragistics.DataPresenter;

namespace Infragistics.Windows.DataPresenter
{
    /// <summary>The row of one record.</summary>
    public class RecordPresenter : DataGridRow
    {
        public Record Record => Item as Record;

        public static RecordPresenter FromRecord(Record record)
        {
            return record?.DataPresenter.ItemContainerGenerator.ContainerFromItem(record) as RecordPresenter;
        }
    }

    public class DataRecordPresenter : RecordPresenter
    {
        public IEnumerable<CellValuePresenter> GetChildCellValuePresenters()
        {
            var found = new List<CellValuePresenter>();
            Collect(this, found);
            return found;
        }

        private static void Collect(DependencyObject parent, List<CellValuePresenter> found)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is CellValuePresenter cell) found.Add(cell);
                else Collect(child, found);
            }
        }
    }

    /// <summary>
    /// The cell of one field in one record. Its DataContext is the record; Value follows the data
    /// item's property. A cell in edit mode writes Value back when the grid commits the edit.
    /// </summary>
    public class CellValuePresenter : ContentControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(CellValuePresenter));

        private readonly FrameworkElement _editor;

        public CellValuePresenter()
        {
        }

        internal CellValuePresenter(DataRecord record, Field field, bool editing)
        {
            Record = record;
            Field = field;
            IsInEditMode = editing;
            VerticalContentAlignment = VerticalAlignment.Center;
            if (field == null) return;

            var binding = field.CreateBinding(record, editing ? BindingMode.TwoWay : BindingMode.OneWay);
            if (binding != null)
            {
                if (editing) binding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
                SetBinding(ValueProperty, binding);
            }

            var settings = field.EffectiveSettings;
            if (settings?.CellValuePresenterStyle != null) Style = settings.CellValuePresenterStyle;

            if (field is TemplateField templateField)
            {
                ContentTemplate = templateField.DisplayTemplate;
                Content = record;
                return;
            }
            if (field.IsUnbound) return;

            _editor = CreateEditor(field, settings, editing);
            Content = _editor;
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public DataRecord Record { get; }
        public Field Field { get; }
        public bool IsInEditMode { get; }

        private FrameworkElement CreateEditor(Field field, FieldSettings settings, bool editing)
        {
            var mode = editing ? BindingMode.TwoWay : BindingMode.OneWay;
            Binding ToValue() => new Binding("Value") { Source = this, Mode = mode, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, ConverterCulture = CultureInfo.CurrentCulture };

            var type = Nullable.GetUnderlyingType(field.DataType ?? typeof(object)) ?? field.DataType;
            FrameworkElement editor;
            DependencyProperty valueProperty;
            if (settings?.EditorType != null)
            {
                editor = (FrameworkElement)Activator.CreateInstance(settings.EditorType);
                if (settings.EditorStyle != null) editor.Style = settings.EditorStyle;
                valueProperty = DependencyPropertyDescriptor.FromName("Value", settings.EditorType, settings.EditorType)?.DependencyProperty;
            }
            else if (type == typeof(bool))
            {
                editor = new CheckBox { HorizontalAlignment = HorizontalAlignment.Center };
                valueProperty = ToggleButton.IsCheckedProperty;
            }
            else if (!editing)
            {
                editor = new TextBlock { Margin = new Thickness(2, 0, 2, 0) };
                BindingOperations.SetBinding(editor, TextBlock.TextProperty, new Binding("Value") { Source = this, Converter = CellText.Converter });
                return editor;
            }
            else if (type == typeof(DateTime))
            {
                editor = new DatePicker();
                valueProperty = DatePicker.SelectedDateProperty;
            }
            else
            {
                editor = new TextBox();
                valueProperty = TextBox.TextProperty;
            }

            if (valueProperty != null) BindingOperations.SetBinding(editor, valueProperty, ToValue());
            if (!editing)
            {
                editor.IsHitTestVisible = false;
                editor.Focusable = false;
            }
            return editor;
        }

        internal void FocusEditor()
        {
            _editor?.Focus();
            if (_editor is TextBox textBox) textBox.SelectAll();
        }

        internal void CommitValue()
        {
            BindingOperations.GetBindingExpression(this, ValueProperty)?.UpdateSource();
        }

    }
}
