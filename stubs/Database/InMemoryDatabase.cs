// Stand-in for the program's SQL Server database (no such server runs here): keeps the recorded
// files and objects in memory for as long as the instance lives, and hands out the object IDs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DM;

namespace BLCommon
{
    public class InMemoryDatabase : IDatabaseBL, IGeneratorID
    {
        private readonly object mLock = new object();
        private long mLastID;
        private Dictionary<long, DbObject> mObjects = new Dictionary<long, DbObject>();
        private List<DbFile> mFiles = new List<DbFile>();
        private Dictionary<string, DbFolder> mFolders = new Dictionary<string, DbFolder>(StringComparer.OrdinalIgnoreCase);

        public long Generate()
        {
            return Interlocked.Increment(ref mLastID);
        }

        public IEnumerable<FileProperties> GetFiles(string _root)
        {
            lock (mLock)
            {
                return mFiles.Where(file => string.Equals(file.Folder.Path, _root, StringComparison.OrdinalIgnoreCase))
                    .Select(file => new FileProperties
                    {
                        Path = new FilePath(file.Folder.Path, file.Path),
                        Size = file.Size.Value,
                        ModifiedAt = file.DateTime.Value,
                        CheckSum = file.Checksum
                    }).ToList();
            }
        }

        /// <summary>
        /// A file recorded again replaces its earlier record, and an object left with no file goes
        /// with it. The first XML kept for an object stays, as a later file of the same object reads
        /// no more than its UIDs.
        /// </summary>
        public void AddRecord(IDataCommon _data_object, FileProperties _file_properties, DCMInfo _dcm_info)
        {
            lock (mLock)
            {
                RemoveFile(_file_properties.Path);
                if (!mFolders.TryGetValue(_file_properties.Path.Root, out DbFolder folder))
                {
                    folder = new DbFolder { Path = _file_properties.Path.Root };
                    mFolders.Add(folder.Path, folder);
                }
                var file = new DbFile
                {
                    Folder = folder,
                    Path = _file_properties.Path.Relative,
                    Size = _file_properties.Size,
                    Checksum = _file_properties.CheckSum,
                    DateTime = _file_properties.ModifiedAt
                };
                mFiles.Add(file);
                if (_data_object == null || _dcm_info == null)
                    return;

                if (_data_object.ObjectID == null)
                    _data_object.ObjectID = Generate();
                if (!mObjects.TryGetValue(_data_object.ObjectID.Value, out DbObject row))
                {
                    row = new DbObject
                    {
                        ID = _data_object.ObjectID.Value,
                        Data = _dcm_info.xml_data,
                        Modality = _dcm_info.modality,
                        SOPInstanceUID = _dcm_info.sop_instance_uid,
                        SOPClassUID = _dcm_info.sop_class_uid
                    };
                    mObjects.Add(row.ID, row);
                }
                row.Files.Add(file);
            }
        }

        public long GetObjectCount()
        {
            lock (mLock)
            {
                return mObjects.Count;
            }
        }

        public rtmedes_dbEntities GetNewReaderDataContext()
        {
            return new rtmedes_dbEntities();
        }

        public IEnumerable<DbObject> GetObjectsByModality(string _modality, rtmedes_dbEntities _context)
        {
            return Select(_context, row => row.Modality == _modality);
        }

        public IEnumerable<DbObject> GetObjectsForOtherModalities(List<string> _modalities, rtmedes_dbEntities _context)
        {
            return Select(_context, row => !_modalities.Contains(row.Modality));
        }

        public IEnumerable<DbObject> GetObjectsByObjectID(IEnumerable<long> _object_ids, rtmedes_dbEntities _context)
        {
            return Select(_context, row => _object_ids.Contains(row.ID));
        }

        /// <summary>
        /// As an entity query does, the rows are read when the result is enumerated, and only while
        /// its context is open.
        /// </summary>
        private IEnumerable<DbObject> Select(rtmedes_dbEntities _context, Func<DbObject, bool> _condition)
        {
            if (_context != null && _context.IsDisposed)
                throw new ObjectDisposedException(nameof(rtmedes_dbEntities));
            List<DbObject> rows;
            lock (mLock)
            {
                rows = mObjects.Values.Where(_condition).ToList();
            }
            foreach (var row in rows)
                yield return row;
        }

        private void RemoveFile(FilePath _path)
        {
            var old = mFiles.FirstOrDefault(file => string.Equals(file.Folder.Path, _path.Root, StringComparison.OrdinalIgnoreCase)
                && string.Equals(file.Path, _path.Relative, StringComparison.OrdinalIgnoreCase));
            if (old == null)
                return;
            mFiles.Remove(old);
            foreach (var row in mObjects.Values.Where(row => row.Files.Remove(old)).ToList())
            {
                if (row.Files.Count == 0)
                    mObjects.Remove(row.ID);
            }
        }
    }
}
