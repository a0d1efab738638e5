/*
 * Passes a list of Buchung objects to event handlers. The property holds the same list reference
 * that the constructor received.
 */
using System;
using System.Collections.Generic;
using Lib.Model;

namespace Lib.Events;
public class BuchungenEventArgs : EventArgs
{
    public List<Buchung> Buchungen { get; }
    public BuchungenEventArgs(List<Buchung> buchungen)
    {
        Buchungen = buchungen;
    }
}
