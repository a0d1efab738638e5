/*
 * Computes a signed total for a numeric grid summary. BeginCalculation resets the running sum in
 * `_summe`, Aggregate is called once per record, and EndCalculation returns the total. Values
 * whose row item is a BuchungView with `Original.IstForderung` set are subtracted instead of
 * added. For example, rows of 100 (IstForderung) and 30 sum to -70.
 */
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Lib.ViewModels.frmBooking;
using System;

namespace WpfControls.Converters
{
    public class BuchungenCalculator : SummaryCalculator
    {
        /// <summary>
        /// Holds the running sum for one calculation. It is valid only between BeginCalculation and
        /// EndCalculation.
        /// </summary>
        private double _summe;

        public override void Aggregate(object dataValue, SummaryResult summaryResult, Record record)
        {
            // Null values and records that are not DataRecords add nothing to the sum.
            if (dataValue != null)
            {
                if (record is DataRecord dr)
                {
                    var val = System.Convert.ToDouble(dataValue);
                    // Rows whose item is not a BuchungView are always added with their sign
                    // unchanged.
                    if (dr.DataItem is BuchungView bw)
                    {
                        if (bw.Original.IstForderung)
                            val = -val;
                    }
                    _summe += val;
                }
            }
        }

        public override void BeginCalculation(SummaryResult summaryResult)
        {
            _summe = 0;
        }

        public override bool CanProcessDataType(Type dataType)
        {
            return Utilities.IsNumericType(dataType);
        }

        public override object EndCalculation(SummaryResult summaryResult)
        {
            return _summe;
        }

        public override string Description
        {
            get { return "Summe Forderungen und Zahlungen"; }
        }

        public override string Name
        {
            get { return "Summe"; }
        }
    }
}
