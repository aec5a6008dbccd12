/*
 * Generic event argument that carries one payload, fixed when constructed.
 */
using System;

namespace Dalnorex.Utility
{
    public class EventArgs<T> : EventArgs
    {
        public T Item { get; private set; }

        public EventArgs(T item)
        {
            Item = item;
        }
    }
}
