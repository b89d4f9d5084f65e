/*
 * Collects the relative paths seen under each root folder, across threads, in a concurrent
 * dictionary of bags exposed through a read-only view.
 */
using BLCommon;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Pop
{
    public class FilePathCollector : IFilePathCollector
    {
        private ConcurrentDictionary<string, ConcurrentBag<string>> mParsedFiles = new ConcurrentDictionary<string, ConcurrentBag<string>>();
        /// <summary>
        /// A read-only view over the live dictionary: callers see roots and paths added later but
        /// cannot add roots themselves, though the bags inside can still change.
        /// </summary>
        private IReadOnlyDictionary<string, ConcurrentBag<string>> mReadOnlyParsedFiles;
        /// <summary>
        /// Pre-registers each root with an empty bag; a repeated root is kept once.
        /// </summary>
        public FilePathCollector(IEnumerable<string> _root_paths)
        {
            mReadOnlyParsedFiles = new ReadOnlyDictionary<string, ConcurrentBag<string>>(mParsedFiles);
            if (_root_paths != null)
            {
                foreach (string root in _root_paths)
                {
                    if (!mParsedFiles.ContainsKey(root))
                    {
                        mParsedFiles[root] = new ConcurrentBag<string>();
                    }
                }
            }
        }
        public IReadOnlyDictionary<string, ConcurrentBag<string>> ParsedFiles
        {
            get
            {
                return mReadOnlyParsedFiles;
            }
        }
        /// <summary>
        /// Paths are not deduplicated: adding the same path twice stores it twice.
        /// </summary>
        public void AddPath(string _root, string _path)
        {
            ConcurrentBag<string> lBag = null;
            // GetOrAdd keeps the bag of whichever thread adds a new root first, so no path is lost.
            if(!mParsedFiles.TryGetValue(_root, out lBag))
            {
                lBag = mParsedFiles.GetOrAdd(_root, new ConcurrentBag<string>());
            }
            lBag.Add(_path);
        }
    }
}
