/*
 * Builds one mail-merge row for an owner. The base class holds the address, and the manager,
 * building, flat, costs, bank account and contract are attached as nested objects that WordHelper
 * flattens into prefixed columns such as Vertrag_Nummer. The Browsable(false) helper properties
 * stay out of the CSV, because WordHelper skips any property that carries BrowsableAttribute.
 */
#region Using

using System;
using System.ComponentModel;
using Lib.Annotations;
using Lib.Manager;
using Lib.Model;
using Eigentümer = Lib.Reports.Serienbriefe.Eigentümers.Eigentümer;

#endregion

namespace Lib.Reports.Serienbriefe.Eigentümers
{
    using Adresse = Lib.Model.Adresse;

    public class Slave : AdresseBase, IVertrag
    {
        public Slave(
                [NotNull] Adresse adresse,
                [CanBeNull] Model.Bankkonto bankkonto,
                [NotNull] Verwalter verwalter,
                [NotNull] Gebäude gebäude,
                [NotNull] Wohnung wohnung,
                [NotNull] AlleKosten kosten,
                [NotNull] Model.Eigentümer eigentümer,
                [NotNull] string zahlungsart
            )
            : base(adresse)
        {
            // The model account may be null, but it is always wrapped, so Bankkonto itself is
            // never null.
            Bankkonto = new Bankkonto(bankkonto);
            Verwalter = verwalter;
            Kosten = kosten;
            Gebäude = gebäude;
            Wohnung = wohnung;
            Vertrag = new Eigentümer(eigentümer, zahlungsart);
        }
        [NotNull]
        public Verwalter Verwalter { get; }
        [NotNull]
        public Bankkonto Bankkonto { get; }
        [NotNull]
        public AlleKosten Kosten { get; }

        /// <summary>
        /// Through the using alias, this type is the report wrapper and not Lib.Model.Eigentümer.
        /// </summary>
        [NotNull]
        public Eigentümer Vertrag { get; }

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

        /// <summary>
        /// For example, Nummer "12" and Bezeichnung "Haus A" give "12 - Haus A"; the flat text
        /// below puts Bezeichnung first.
        /// </summary>
        [Browsable(false)]
        public string GebäudeBezeichnung => Gebäude.Nummer+" - "+Gebäude.Bezeichnung;

        [Browsable(false)]
        public string WohnungBezeichnung => Wohnung.Bezeichnung+" - "+Wohnung.Nummer;
    }
}
