/*
 * Holds a list of file paths and turns each into a "file stream" data source with its root and
 * relative path. A static variant does the same for an IFiles set while reporting each path to an
 * optional collector.
 */
using DM;
using BLCommon;
using System.Collections.Generic;
using System.Linq;

namespace Pop
{
    public class FileList : IDataSourceList
    {
        /// <summary>
        /// Starts as a List so the path-and-root constructor can add to it; the other constructor
        /// replaces it with the given sequence as is.
        /// </summary>
        private IEnumerable<FilePath> mFiles = new List<FilePath>();
        public FileList(IEnumerable<string> _files, string _root_folder)
        {
            foreach (string file in _files)
            {
                (mFiles as List<FilePath>)?.Add(new FilePath(_root_folder, file));
            }
        }
        /// <summary>
        /// The sequence reference is stored, so later changes to it show up in Count and
        /// DataSources.
        /// </summary>
        public FileList(IEnumerable<FilePath> _files)
        {
            Files = _files;
        }
        /// <summary>
        /// Counts by enumerating the files; a null list gives 0.
        /// </summary>
        public long Count
        {
            get
            {
                if (Files == null)
                {
                    return 0;
                }
                return Files.LongCount();
            }
        }
        private IEnumerable<FilePath> Files
        {
            get
            {
                return mFiles;
            }
            set
            {
                if (value != mFiles)
                {
                    mFiles = value;
                }
            }
        }
        public IEnumerable<IDataSource> DataSources()
        {
            if(Files == null)
            {
                yield break;
            }
            foreach(FilePath file_path in Files)
            {
                string dir = file_path.Root;
                // The root gets a trailing separator before being paired with the relative path.
                dir = BLCommon.FileCommon.EndPathBySeparator(dir);
                string rel_path = file_path.Relative;
                FileProperties prop = new FileProperties(dir, rel_path);
                yield return new DataSource("file stream", prop);
            }
        }
        /// <summary>
        /// Each source is yielded as it is reached, and its path is handed to the collector at that
        /// moment, so paths are collected only as far as the caller enumerates.
        /// </summary>
        public static IEnumerable<IDataSource> DataSources(IFiles _files, IFilePathCollector _file_collector = null)
        {
            if(_files == null)
            {
                yield break;
            }
            foreach (FileProperties prop in _files.FilesProperties)
            {
                IDataSource src = new DataSource("file stream", prop);
                _file_collector?.AddPath(prop.Path.Root, prop.Path.Relative);
                yield return src;
            }
        }
    }
}
