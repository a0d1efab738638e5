/*
 * Cancelable event data for asking about billing information. The question type is fixed at
 * creation, while the handler can set the building id, date, billing period and the
 * print-without-period flag.
 */
using System;
using System.ComponentModel;
using Lib.Enums;
using Lib.Model;

namespace Lib.Events
{
    public class AbrechnungsinfoEventArgs : CancelEventArgs
    {
        public AbrechnungsinfoEventArgs(FrageTyp frageTyp)
        {
            FrageTyp = frageTyp;
        }

        public FrageTyp FrageTyp { get; }

        public int GebäudeId { get; set; }

        public DateTime Datum { get; set; }

        public Abrechnungsperiode Abrechnungsperiode { get; set; }

        public bool DruckenOhnePeriode { get; set; }
    }
}
