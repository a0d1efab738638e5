/*
 * Request for a date: the heating-period flag is fixed, and a handler fills in the nullable Datum.
 */
using System;

namespace Lib.Events
{
    public class GetDatumEventArgs : EventArgs
    {
        public GetDatumEventArgs(bool istHeizperiode)
        {
            IstHeizperiode = istHeizperiode;
        }

        public bool IstHeizperiode { get; }

        public DateTime? Datum { get; set; }
    }
}
