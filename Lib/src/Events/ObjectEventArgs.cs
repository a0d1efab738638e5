/*
 * Hands an arbitrary object to event handlers, typed only as Object.
 */
using System;

namespace Lib.Events;
public class ObjectEventArgs : EventArgs
{
    public Object Object { get; private set; }
    public ObjectEventArgs(Object objekt)
    {
        Object = objekt;
    }
}
