/*
 * Immutable options for a print run: a period, whether to select by booking date, an optional
 * building, the allocation accounts to include and whether to hide reversals.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Parameters
{
    public class DruckAusgabenParameter
    {
        public DruckAusgabenParameter(
          DateTime von,
          DateTime bis,
          bool nachBuchungsdatum,
          int? gebäudeId,
          List<Umlagekonto> umlagekonten,
           bool stornosAusblenden)
        {
            // The two dates are only kept inside this Periode, so callers read the range through
            // it.
            Periode = new Periode(von, bis);
            NachBuchungsdatum = nachBuchungsdatum;
            GebäudeId = gebäudeId;
            Umlagekonten = umlagekonten;
            StornosAusblenden = stornosAusblenden;
        }

        [NotNull]
        public Periode Periode { get; }

        public bool NachBuchungsdatum { get; }

        public int? GebäudeId { get; }

        public List<Umlagekonto> Umlagekonten { get; }

        public bool StornosAusblenden { get; }
    }
}
