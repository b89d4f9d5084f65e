// Stand-in for the program's entity model context of its SQL Server database (no such server runs
// here). The in-memory database hands one out as a reader context; like an entity context, a
// query made on it can be read only until it is disposed.
using System;

namespace BLCommon
{
    public class rtmedes_dbEntities : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
