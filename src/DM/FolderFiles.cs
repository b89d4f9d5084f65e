using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DM
{
    /// <summary>
    /// Every file under a root folder and its subfolders, with paths relative to the root.
    /// </summary>
    public class FolderFiles : IFiles
    {
        private List<string> mRelativePaths;

        public FolderFiles(string _root)
        {
            RootDirectory = BLCommon.FileCommon.EndPathBySeparator(_root);
            mRelativePaths = Directory.EnumerateFiles(RootDirectory, "*", SearchOption.AllDirectories)
                .Select(file => Path.GetRelativePath(RootDirectory, file))
                .OrderBy(file => file)
                .ToList();
        }

        public string RootDirectory { get; }

        public long Count => mRelativePaths.Count;

        public IEnumerable<FileProperties> FilesProperties => mRelativePaths.Select(file => new FileProperties(RootDirectory, file));
    }
}
