/*
 * One journal row: a payment booking with its apartment and bank account, all fixed at
 * construction, plus the account kind and display name that the task sets afterwards.
 */
using System;
using Lib.Annotations;
using Lib.Model;
namespace Lib.Reports.Einnahmenjournal
{
    [Serializable]
    public class Slave
    {
        public Slave([NotNull] Buchung buchung, [NotNull] Wohnung wohnung, [NotNull] Bankkonto bankkonto)
        {
            Buchung = buchung;
            Wohnung = wohnung;
            Bankkonto = bankkonto;
        }

        public string KontenStatus { get; set; }
        public string Name { get; set; }
        
        [NotNull]
        public Buchung Buchung { get; }

        [NotNull]
        public Bankkonto Bankkonto { get; }

        [NotNull]
        public Wohnung Wohnung { get; }
    }
}
