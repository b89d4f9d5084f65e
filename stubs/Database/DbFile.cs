// Stand-in for a file row of the program's entity model: a file under a recorded folder.
using System;

namespace BLCommon
{
    public class DbFile
    {
        public DbFolder Folder { get; set; }
        public string Path { get; set; }
        public long? Size { get; set; }
        public string Checksum { get; set; }
        public DateTime? DateTime { get; set; }
    }
}
