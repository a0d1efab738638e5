/*
 * Event data carrying a period, which handlers may also replace.
 */
using System;

namespace Lib.Events
{
    public class PeriodeEventArgs : EventArgs
    {
        public PeriodeEventArgs(Periode periode)
        {
            Periode = periode;
        }

        public Periode Periode { get; set; }
    }
}
