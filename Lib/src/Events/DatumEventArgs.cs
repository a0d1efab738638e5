/*
 * Cancelable event data carrying one date, fixed when the arguments are created.
 */
using System;
using System.ComponentModel;

namespace Lib.Events
{
    public class DatumEventArgs : CancelEventArgs
    {
        public DatumEventArgs(DateTime value)
        {
            Datum = value;
        }

        public DateTime Datum { get; }
    }
}
