using System.IO;

namespace BLCommon
{
    public static class FileCommon
    {
        /// <summary>
        /// The path with one directory separator at its end.
        /// </summary>
        public static string EndPathBySeparator(string _path)
        {
            if (string.IsNullOrEmpty(_path) || Path.EndsInDirectorySeparator(_path))
                return _path;
            return _path + Path.DirectorySeparatorChar;
        }
    }
}
