/*
 * Describes one file-system event: its kind, the affected path and, for renames, the previous
 * path.
 */
using DM;

namespace Pop
{
    public class FileSystemChange
    {
        /// <summary>
        /// Kind of file-system event; a rename also carries the previous path.
        /// </summary>
        public enum ChangeType
        {
            FileChanged,
            FileCreated,
            FileDeleted,
            FileRenamed
        }
        private ChangeType mChange;
        private FilePath mPath;
        private FilePath mPreviousPath;
        public FileSystemChange()
        {

        }
        /// <summary>
        /// Builds a change through the property setters.
        /// </summary>
        public static FileSystemChange CreateFileSystemChange(ChangeType _type, FilePath _path, FilePath _previousPath)
        {
            return new FileSystemChange { Change = _type, Path = _path, PreviousPath = _previousPath };
        }
        /// <summary>
        /// A new value is stored only when its root or relative part differs from the current path.
        /// </summary>
        public FilePath Path
        {
            get
            {
                return mPath;
            }
            set
            {
                if (value.Relative != mPath.Relative || value.Root != mPath.Root)
                {
                    mPath = value;
                }
            }
        }
        public FilePath PreviousPath
        {
            get
            {
                return mPreviousPath;
            }
            set
            {
                if (value.Relative != mPreviousPath.Relative || value.Root != mPreviousPath.Root)
                {
                    mPreviousPath = value;
                }
            }
        }
        public ChangeType Change
        {
            get
            {
                return mChange;
            }
            set
            {
                if (value != mChange)
                {
                    mChange = value;
                }
            }
        }
    }
}
