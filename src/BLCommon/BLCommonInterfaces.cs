using System.Collections.Generic;
using DM;

namespace BLCommon
{
    /// <summary>
    /// A progress counter: the loaders raise its maximum by the number of sources and step it once
    /// a source.
    /// </summary>
    public interface IAction
    {
        void IncreaseMaxBy(int _count);
        void Step();
    }

    /// <summary>
    /// The database of loaded files and of the objects read from them, each object kept as the XML
    /// of the tags that were read.
    /// </summary>
    public interface IDatabaseBL
    {
        /// <summary>
        /// The files recorded under a root folder.
        /// </summary>
        IEnumerable<FileProperties> GetFiles(string _root);
        /// <summary>
        /// Records a file and, when it held a DICOM object, the object under its ID. A null object
        /// and null info record a file that is not a loadable DICOM object.
        /// </summary>
        void AddRecord(IDataCommon _data_object, FileProperties _file_properties, DCMInfo _dcm_info);
        long GetObjectCount();
        rtmedes_dbEntities GetNewReaderDataContext();
        IEnumerable<DbObject> GetObjectsByModality(string _modality, rtmedes_dbEntities _context);
        IEnumerable<DbObject> GetObjectsForOtherModalities(List<string> _modalities, rtmedes_dbEntities _context);
        IEnumerable<DbObject> GetObjectsByObjectID(IEnumerable<long> _object_ids, rtmedes_dbEntities _context);
    }

    public interface IFilePathCollector
    {
        void AddPath(string _root, string _path);
    }

    public interface IGeneratorID
    {
        long Generate();
    }

    public interface ILoadingInformations
    {
        /// <summary>
        /// Turns a loader's error into warnings; errors given without a source come from the
        /// database.
        /// </summary>
        void ProcessError(object _error, ErrorSource _source = ErrorSource.Database);
    }

    public enum ErorrWarning
    {
        NoIdentification, BadDatabaseFormat, BadFileFormat, FailedFileAccess, UnknowDICOM, UnknownError
    }

    public enum ErrorSource
    {
        Database, Import
    }

    /// <summary>
    /// no_error and None are the one value that means success.
    /// </summary>
    public enum PopulatorError
    {
        None = 0,
        no_error = None,
        file_error,
        unknown_error,
        timeout_error,
        database_error,
        NoData,
        NoDatabase,
        NoIdentification,
        BadFileFormat,
        FailedFileAccess,
        UnknownDICOM
    }
}
