/*
 * Carries a question, an optional header and an exclamation flag to a handler, which answers by
 * setting Result. IntResult exposes the same answer as an int by casting to and from
 * MessageboxResult.
 */
using System;
using Lib.Enums;

namespace Lib.Events;
public class FrageEventArgs : EventArgs
{
    public string Message { get; }
    public bool Ausrufezeichen { get; }
    public string Header { get; }
    public bool MitCancel { get; set; }
    /// <summary>
    /// True only when the handler set Result to Yes; every other answer gives false.
    /// </summary>
    public bool AntwortIstYes => Result == MessageboxResult.Yes;

    public MessageboxResult Result
    {
        get;
        set;
    }

    public int IntResult
    {
        get => (int)Result;
        // The cast has no range check, so an int outside the enum's defined values is stored as it
        // is.
        set => Result = (MessageboxResult) value;
    }

    public FrageEventArgs(string message, string? header = null,
        bool ausrufezeichen = false)
    {
        Message = message;
        Header = header;
        Ausrufezeichen = ausrufezeichen;
    }
}
