// Stand-in for the grid library's summaries (namespace Infragistics.Windows.DataPresenter): a
// calculator runs over the values of one field in all records of a layout.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;

namespace Infragistics.Windows.DataPresenter
{
    public class SummaryDefinition
    {
        public string Key { get; set; }
        public string SourceFieldName { get; set; }
        public SummaryCalculator Calculator { get; set; }
    }

    public class SummaryDefinitionCollection : ObservableCollection<SummaryDefinition>
    {
    }

    public class SummaryResult
    {
        internal SummaryResult(SummaryDefinition definition)
        {
            SummaryDefinition = definition;
        }

        public SummaryDefinition SummaryDefinition { get; }
        public object Value { get; internal set; }
    }

    /// <summary>Base of all calculators; XAML names a registered one by its Name ("Sum").</summary>
    [TypeConverter(typeof(SummaryCalculatorConverter))]
    public abstract class SummaryCalculator
    {
        private static readonly Dictionary<string, SummaryCalculator> Registered = new Dictionary<string, SummaryCalculator>();

        /// <summary>
        /// This stub defines and registers only Sum. The grid library's base class also offers
        /// Average, Count, Maximum and Minimum calculators.
        /// </summary>
        public static SummaryCalculator Sum { get; } = new SumSummaryCalculator();

        static SummaryCalculator()
        {
            Register(Sum);
        }

        public static void Register(SummaryCalculator calculator)
        {
            Registered[calculator.Name] = calculator;
        }

        internal static SummaryCalculator Get(string name)
        {
            return Registered.TryGetValue(name, out var calculator)
                ? calculator
                : throw new ArgumentException("Unbekannter Summenrechner: " + name);
        }

        public abstract void BeginCalculation(SummaryResult summaryResult);
        public abstract void Aggregate(object dataValue, SummaryResult summaryResult, Record record);
        public abstract object EndCalculation(SummaryResult summaryResult);
        public abstract bool CanProcessDataType(Type dataType);
        public abstract string Name { get; }
        public abstract string Description { get; }
    }

    public class SumSummaryCalculator : SummaryCalculator
    {
        private decimal _sum;

        public override void BeginCalculation(SummaryResult summaryResult) => _sum = 0;

        public override void Aggregate(object dataValue, SummaryResult summaryResult, Record record)
        {
            if (dataValue is IConvertible value) _sum += value.ToDecimal(CultureInfo.CurrentCulture);
        }

        public override object EndCalculation(SummaryResult summaryResult) => _sum;
        public override bool CanProcessDataType(Type dataType) => Utilities.IsNumericType(dataType);
        public override string Name => "Sum";
        public override string Description => "Summe";
    }

    public class SummaryCalculatorConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return SummaryCalculator.Get((string)value);
        }
    }
}
