/*
 * Extends MieterRep with a bank account wrapper that is never null, because a null account model
 * is replaced by an empty one.
 */
using System;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Reports
{
    /// <summary>
    /// Die Daten des Mieters mit allen Bankdaten
    /// </summary>
    [Serializable]
    public class MieterRepBank : MieterRep
    {
        public MieterRepBank([NotNull] Mieter mieter, string? zahlungsart, Model.Bankkonto? bankkonto)
            : base(mieter, zahlungsart)
        {
            Bankkonto = new Bankkonto(bankkonto ?? new Model.Bankkonto());
        }

        [NotNull]
        public Bankkonto Bankkonto { get; }

        /// <summary>
        /// Falls back to BezeichnungFürBank when the account names no holder.
        /// </summary>
        public string? Kontoinhaber => !string.IsNullOrEmpty(Bankkonto.Kontoinhaber)
                ? Bankkonto.Kontoinhaber
                : BezeichnungFürBank;
    }
}
