/*
 * Passes a replaceable string to handlers, who may also set Cancel.
 */
using System.ComponentModel;

namespace Lib.Events;
public class StringEventArgs : CancelEventArgs
{
    public string? String { get; set; }

    public StringEventArgs(string str)
    {
        String = str;
    }
}
