/*
 * Holds one reserve line's actual and planned totals and shares with its owner, account ids and
 * booking target, plus a sign test, an emptiness test and an all-positive copy.
 */
using System;
using Lib.Model;

namespace Lib.Parameters
{
    public class RücklagenSummen
    {
        public RücklagenSummen()
        { }

        public RücklagenSummen(
          string bezeichnung,
          double gesamtIst,
          double anteilIst,
          double gesamtSoll,
          double anteilSoll)
        {
            Bezeichnung = bezeichnung;
            GesamtIst = gesamtIst;
            AnteilIst = anteilIst;
            GesamtSoll = gesamtSoll;
            AnteilSoll = anteilSoll;
        }

        public Eigentümer Eigentümer { get; set; }

        public int GebäudekontoId { get; set; }

        public int UmlagekontoId { get; set; }

        public string Bezeichnung { get; set; }

        public double AnteilIst { get; set; }

        public double AnteilSoll { get; set; }

        public double GesamtIst { get; set; }

        public double GesamtSoll { get; set; }

        /// <summary>
        /// A positive actual total counts as a contribution; zero or negative does not.
        /// </summary>
        public bool IstZuführung => GesamtIst > 0.0;

        public bool IstLeer
        {   
            get
            {
                // Totals within 0.00001 of zero count as zero; the share values are not looked at.
                if (Math.Abs(GesamtIst) < 0.00001)
                    return Math.Abs(GesamtSoll) < 0.00001;
                
                return false;
            }
        }

        public int BuchungszielId { get; set; }

        public RücklagenSummen GetKopiePositiv()
        {
            // Each amount becomes its absolute value, e.g. GesamtIst −250 becomes 250; Eigentümer
            // and both ids are copied, BuchungszielId is not and stays 0.
            return new RücklagenSummen(Bezeichnung, Math.Abs(GesamtIst), Math.Abs(AnteilIst), Math.Abs(GesamtSoll), Math.Abs(AnteilSoll))
            {
                Eigentümer = Eigentümer,
                GebäudekontoId = GebäudekontoId,
                UmlagekontoId = UmlagekontoId
            };
        }
    }
}
