/*
 * Wraps one Buchungsregel for event handlers. It is set once in the constructor and is read-only
 * outside this class.
 */
using System;
using Lib.Model;

namespace Lib.Events;
public class BuchungsregelEventArgs : EventArgs
{
    public Buchungsregel Buchungsregel { get; private set; }
    public BuchungsregelEventArgs(Buchungsregel buchungsregel)
    {
        Buchungsregel = buchungsregel;
    }
}
