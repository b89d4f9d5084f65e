/*
 * Carries one value of any type with an event, fixed at construction.
 */
using System;

namespace Usuals.EventTools
{
    public class ValueEventArgs<T> : EventArgs
    {
        public ValueEventArgs(T _value)
        {
            Value = _value;
        }

        public T Value { get; }
    }
}
