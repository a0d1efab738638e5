/*
 * Adds a bank account to the owner report entry. A null account is replaced by a new empty model
 * account, so Bankkonto is never null.
 */
using Lib.Annotations;
using Lib.Model;
using System;
using Lib.Extensions;

namespace Lib.Reports {
    [Serializable]
    public class EigentümerRepBank : EigentümerRep {
        public EigentümerRepBank([NotNull] Eigentümer eigentümer, Lib.Model.Bankkonto bankkonto, string zahlungsart) : base(eigentümer, zahlungsart) {
            Bankkonto = new Bankkonto(bankkonto ?? new Lib.Model.Bankkonto());
        }

        [NotNull]
        public Bankkonto Bankkonto { get; }
    }
}
