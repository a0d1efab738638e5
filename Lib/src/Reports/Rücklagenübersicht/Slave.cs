/*
 * Serializable detail row that exposes one RücklageReport entry's amount, period, group, label and
 * type by forwarding each property to the wrapped entry.
 */
using System;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Reports.Rücklagenübersicht
{
    [Serializable]
    public class Slave
    {
        [NotNull] private readonly RücklageReport _rücklage;

        public Slave([NotNull] RücklageReport ruecklageReport)
        {
            _rücklage = ruecklageReport;
        }

        public double Betrag => _rücklage.Betrag;
        public DateTime Bis => _rücklage.Bis;
        public DateTime Von => _rücklage.Von;
        public string Gruppe => _rücklage.Gruppe;
        public string Bezeichnung => _rücklage.Bezeichnung;
        public int Typ => _rücklage.Typ;
    }
}
