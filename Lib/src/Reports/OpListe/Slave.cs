/*
 * Report row that wraps one open item and exposes its amount, due date, reminder level, month and
 * position text read-only. It also has flat and person labels, which OpListeTask sets while
 * building rows.
 */
using System;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Reports.OpListe
{
    public class Slave
    {
        /// <summary>
        /// The source of all read-only properties; it is fixed by the constructor.
        /// </summary>
        [NotNull] private readonly OffenePosten _offenePosten;

        public Slave([NotNull] OffenePosten offenePosten)
        {
            _offenePosten = offenePosten;
        }

        public double Betrag
        {
            get { return _offenePosten.Betrag; }
        }

        public DateTime FälligAm
        {
            get { return _offenePosten.FälligAm; }
        }

        public int Mahnstufe
        {
            get { return _offenePosten.Mahnstufe; }
        }

        public string Monat
        {
            get { return _offenePosten.Monat; }
        }

        public string? Wohnungsbezeichnung { get; set; }

        public string? Personbezeichnung { get; set; }

        /// <summary>
        /// Computed anew on every read from the open item's income type.
        /// </summary>
        public string Position
        {
            get { return _offenePosten.EinnahmeartString(); }
        }
    }
}
