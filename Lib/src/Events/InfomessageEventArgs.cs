/*
 * Carries a message and whether it is a warning. Header is not set by the constructor and stays
 * null until it is assigned.
 */
using System;

namespace Lib.Events;
public class InfomessageEventArgs : EventArgs
{
    public string Message { get; private set; }
    public bool IstWarnung { get; private set; }
    public string Header { get; set; }
    public InfomessageEventArgs(string message, bool istWarnung)
    {
        Message = message;
        IstWarnung = istWarnung;
    }
}
