using System;

namespace Usuals.EventTools
{
    /// <summary>
    /// Carries the object that was added or finished.
    /// </summary>
    public class AddedEventArgs<T> : EventArgs
    {
        public AddedEventArgs(T _added)
        {
            Added = _added;
        }

        public T Added { get; }
    }
}
