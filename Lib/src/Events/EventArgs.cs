/*
 * Groups small event-argument classes that use primary constructors to capture one or a few values
 * as get-only properties. IntCancelEventArgs and KontoauszugEventArgs derive from CancelEventArgs,
 * so a handler can set Cancel to tell the raiser to stop. IntCancelEventArgs also lets the caller
 * preset Cancel through its optional parameter, which defaults to false.
 */
using System;
using System.Collections.Generic;
using Lib.Annotations;
using Lib.Enums;
using Lib.Model;

namespace Lib.Events;

public class HilfeIdEventArgs(HilfeId hilfeId):EventArgs
{
    public HilfeId HilfeId { get; } = hilfeId;
}

public class IdEventArgs(int id) : EventArgs
{
    public int Id { get; } = id;
}

public class IntCancelEventArgs(int zahl, string text, bool cancel = false)
    : System.ComponentModel.CancelEventArgs(cancel)
{
    public int Zahl { get; } = zahl;
    public string Text { get; } = text;
}

public class KontoauszugEventArgs([NotNull] List<Buchung> buchungen)
    : System.ComponentModel.CancelEventArgs
{
    [NotNull]
    public List<Buchung> Buchungen { get; } = buchungen;
}

public class ListStringEventArgs(List<string> list) : EventArgs
{
    public List<string> Liste { get; } = list;
}

public class StringsEventArgs(string[] args) : EventArgs
{
    public string[] Args { get; } = args;
}
