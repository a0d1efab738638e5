/*
 * Builds one mail-merge row for a tenant, parallel to the owner row. The base class holds the
 * address, and the manager, bank account, costs, building, flat and an already built Mieter
 * contract are exposed as nested objects that WordHelper expands into prefixed columns. The
 * Browsable(false) helpers give flat access to key fields while staying out of the CSV, because
 * WordHelper skips properties that carry BrowsableAttribute.
 */
#region Using

using System;
using System.ComponentModel;
using Lib.Annotations;
using Lib.Manager;
using Lib.Model;

#endregion

namespace Lib.Reports.Serienbriefe.Mieters
{
    using Adresse = Lib.Model.Adresse;

    public class Slave : AdresseBase, IVertrag
    {
        public Slave(
            Adresse adresse,
            Model.Bankkonto bankkonto,
            Verwalter verwalter,
            Gebäude gebäude,
            Wohnung wohnung,
            AlleKosten kosten,
            Mieter mieter
        )
            : base(adresse)
        {
            // Unlike the owner row, this row receives its contract ready made from the caller,
            // including the person count.
            Bankkonto = new Bankkonto(bankkonto);
            Verwalter = verwalter;
            Kosten = kosten;
            Gebäude = gebäude;
            Wohnung = wohnung;
            Vertrag = mieter;
        }

        public Verwalter Verwalter { get; }
        public Bankkonto Bankkonto { get; }

        public AlleKosten Kosten { get; }

        [NotNull]
        public Mieter Vertrag { get; }

        [NotNull]
        public Gebäude Gebäude { get; }

        [NotNull]
        public Wohnung Wohnung { get; }


        [Browsable(false)]
        public int GebäudeId => Gebäude.Id;

        [Browsable(false)]
        public string Straße => Strasse1;

        [Browsable(false)]
        public string Plz => Plz1;

        [Browsable(false)]
        public string Ort => Ort1;

        [Browsable(false)]
        public DateTime Von => Vertrag.Von;

        [Browsable(false)]
        public DateTime? Bis => Vertrag.Bis;

        [Browsable(false)]
        public string GebäudeBezeichnung => Gebäude.Nummer+" - "+Gebäude.Bezeichnung;

        [Browsable(false)]
        public string WohnungBezeichnung => Wohnung.Bezeichnung+" - "+Wohnung.Nummer;
    }
}
