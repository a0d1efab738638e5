/*
 * Owner row for summary reports. It keeps the model owner as Original and reads the address id,
 * total expenses and house-fee payments live from it. AdresseId is null when the owner has no
 * address.
 */
#nullable enable
namespace Lib.Reports
{
    using System;
    using System.ComponentModel;
    using Lib.Annotations;
    using Model;

    [Serializable]
    public class EigentümerRepSum : EigentümerRep
    {
        public EigentümerRepSum(Model.Eigentümer eigentümer, string zahlungsart) : base(eigentümer, zahlungsart)
        {
            Original = eigentümer;
        }

        [Browsable(false)]
        [NotNull]
        public Model.Eigentümer Original { get; }

        public int? AdresseId => Original.Adresse?.Id;

        public double GesamtAusgaben => Original.GesamtAusgaben;

        public double Hausgeldzahlungen => Original.Hausgeldzahlungen;
    }
}
