/*
 * Tenant row for summary reports that adds both advance payments, read from the model tenant, to
 * the bank-based base row. Nachzahlung is not computed here; callers must set it.
 */
#nullable enable
namespace Lib.Reports
{
    using System;
    using Lib.Annotations;
    using Model;

    [Serializable]
    public class MieterRepSum([NotNull] Model.Mieter mieter, string zahlungsart, Model.Bankkonto bankkonto) : MieterRepBank(mieter, zahlungsart, bankkonto)
    {
        [NotNull]
        private readonly Model.Mieter _mieter = mieter;

        public double? HkVorauszahlung => _mieter.HkVorauszahlung;

        public double? NkVorauszahlung => _mieter.NkVorauszahlung;

        public double Nachzahlung { get; set; }

        public override string ToString()
        {
            return _mieter.Bezeichnung;
        }
    }
}
