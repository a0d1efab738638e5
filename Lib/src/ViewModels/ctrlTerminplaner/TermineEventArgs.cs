/*
 * Event data that hands a list of calendar entries to event handlers.
 */
using System;
using System.Collections.Generic;
using Lib.Model;

namespace Lib.ViewModels.ctrlTerminplaner
{
    public class TermineEventArgs : EventArgs
    {
        public List<Termin> Termine { get; set; }
    }

}
