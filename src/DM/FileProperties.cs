using System;
using System.IO;

namespace DM
{
    /// <summary>
    /// A file with the size, modification time and checksum by which a load tells whether it
    /// changed since it was recorded.
    /// </summary>
    public struct FileProperties
    {
        /// <summary>
        /// Reads the file's size and modification time from disk; a missing file has neither.
        /// </summary>
        public FileProperties(string _root, string _relative)
        {
            Path = new FilePath(_root, _relative);
            var info = new FileInfo(Path.FullPath());
            Size = info.Exists ? info.Length : 0;
            ModifiedAt = info.Exists ? info.LastWriteTimeUtc : default(DateTime);
            CheckSum = null;
        }

        public FilePath Path { get; set; }
        public long Size { get; set; }
        public DateTime ModifiedAt { get; set; }
        public string CheckSum { get; set; }
    }
}
