// Stand-in for the program's entity model context of its SQL Server database (no such server runs
// here). The in-memory database hands one out as a reader context; it holds nothing itself.
using System;

namespace BLCommon
{
    public class rtmedes_dbEntities : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
