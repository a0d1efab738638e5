/*
 * Fixes a period's maximum VAT set and allocation percentage at construction as read-only values,
 * while the balances and quantity stay settable for later filling.
 */
using System;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Parameters
{
    [Serializable]
    public class MwstPeriode
    {
        private readonly double _mwstProzentUmlage;
        private readonly Mwst _mwstMax;

        public MwstPeriode([NotNull] Mwst mwstMax, double umlageProzent)
        {
            _mwstMax = mwstMax;
            _mwstProzentUmlage = umlageProzent;
        }

        public double MwstProzentUmlage => _mwstProzentUmlage;

        [NotNull]
        public Mwst MwstMax => _mwstMax;

        public double SaldoGesamt { get; set; }

        public double Saldo { get; set; }

        public double Menge { get; set; }
    }
}
