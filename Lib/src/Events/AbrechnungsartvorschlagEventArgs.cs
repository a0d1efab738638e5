/*
 * Carries a message and an Abrechnungsart value to event handlers. The settable Result lets a
 * handler write an answer back for the code that raised the event.
 */
using System;
using Lib.Enums;

namespace Lib.Events;
public class AbrechnungsartvorschlagEventArgs : EventArgs
{
    public string Message { get; private set; }
    /// <summary>
    /// Not set by the constructor, so it keeps the int default of 0 until a handler assigns it.
    /// </summary>
    public int Result { get; set; }
    public Abrechnungsart Abrechnungsart { get; private set; }
    public AbrechnungsartvorschlagEventArgs(string message, Abrechnungsart abrechnungsart)
    {
        Message = message;
        Abrechnungsart = abrechnungsart;
    }
}
