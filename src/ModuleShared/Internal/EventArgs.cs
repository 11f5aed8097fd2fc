/*
 * Generic event arguments carrying one settable payload of any type.
 */
using System;

namespace ModuleShared
{
    public class EventArgs<T> : EventArgs
    {
        public T Data { get; set; }
        public EventArgs(T data)
        {
            Data = data;
        }
    }
}
