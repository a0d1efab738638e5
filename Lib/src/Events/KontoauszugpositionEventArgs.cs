/*
 * Wraps one KontoauszugPosition for event handlers. It is set in the constructor, and both the
 * parameter and the property are annotated as not null.
 */
using System;
using Lib.Annotations;
using Lib.Model;

namespace Lib.Events;
public class KontoauszugpositionEventArgs : EventArgs
{
    [NotNull]
    public KontoauszugPosition KontoauszugPosition { get; private set; }
    public KontoauszugpositionEventArgs([NotNull] Model.KontoauszugPosition kontoauszugPosition)
    {
        KontoauszugPosition = kontoauszugPosition;
    }
}
