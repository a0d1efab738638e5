/*
 * Mail-merge record for one address: the base class takes the address, while the manager with its
 * bank account and the address's own bank account are wrapped in their own types; Original exposes
 * the model but is hidden from property browsers.
 */
using System.ComponentModel;
using Lib.Helpers;
using Lib.Model;

namespace Lib.Reports.Serienbriefe.Adressen
{
    using Adresse = Lib.Model.Adresse;

    public class Slave : AdresseBase
    {
        private readonly Adresse _adresse;

        public Slave(Adresse adresse, Lib.Model.Bankkonto bankkonto, Lib.Model.Verwalter verwalter, Lib.Model.Bankkonto bkVerwalter)
            : base(adresse)
        {
            _adresse = adresse;
            Verwalter = new Verwalter(verwalter, bkVerwalter);
            Bankkonto = new Bankkonto(bankkonto);
        }

        [Browsable(false)]
        public Adresse Original => _adresse;
        public Verwalter Verwalter { get; }
        public Bankkonto Bankkonto { get; }
    }
}
