/*
 * Drives population of the data model from DICOM data sources, either in parallel with error codes
 * or one by one. For each source, ProcessDataSource skips a file whose path, size and modification
 * time match its database record. Otherwise it parses the stream, resolves the target model object
 * from the object map by type and SOP instance UID, and, under a lock on that object, populates it
 * through the matching populator from the injected factory. It then records the object and file in
 * the database, or only the file when no model object was resolved. Population also sets object
 * IDs, adds the object to the data model and registers where it was loaded from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dicom.Imaging;
using Log;
using DM;
using System.Threading.Tasks;
using System.Threading;
using System.Data.SqlClient;

namespace Pop
{
  internal class DicomPopulatorRoot : IPopulatorRoot
  {
    private IObjectMap mObjectMap;

    /// <summary>
    /// Initializes a new instance of the <see cref="DicomPopulatorRoot"/> class.
    /// </summary>
    /// <param name="_data_model">The _data_model.</param>
    /// <param name="_data_factory">The _data_factory.</param>
    public DicomPopulatorRoot(IDataModel _data_model, IDataFactory _data_factory, IDicomPopulatorFactory _populator_factory,
      IObjectMap _obj_map, BLCommon.IDatabaseBL _databaseBL, BLCommon.IGeneratorID _generator_id)
    {
      mObjectMap = _obj_map;
      GeneratorID = _generator_id;
      DataFactory = _data_factory;
      DataModel = _data_model;
      DicomPopulatorFactory = _populator_factory;
      DatabaseBL = _databaseBL;

      // Each construction sets fo-dicom's static image manager to the WPF implementation for the
      // whole process.
      ImageManager.SetImplementation(WPFImageManager.Instance);
    }

    /// <summary>
    /// Processes the data sources in parallel.
    /// </summary>
    /// <param name="_data_sources">The _files.</param>
    public BLCommon.PopulatorError ProcessParallel(IEnumerable<IDataSource> _data_sources, IEnumerable<FileProperties> _file_properties,
      IObjectFactory _object_factory, int _threads, BLCommon.IAction _action, CancellationToken _cancellation_token)
    {
      BLCommon.PopulatorError error_code = BLCommon.PopulatorError.no_error;
      try
      {
        // Errors inside one file are caught in the body, logged and turned into file_error, so the
        // loop goes on with the other files. The outer catch sees only failures outside that body,
        // such as those thrown while enumerating the sources.
        Parallel.ForEach(_data_sources, new ParallelOptions() { MaxDegreeOfParallelism = _threads }, (data_source, loop_state) =>
                 {
                   // On cancellation the loop stops starting new files, and the method returns
                   // normally with the error code gathered so far, unlike ProcessSequential, which
                   // throws.
                   if (_cancellation_token.IsCancellationRequested)
                   {
                     loop_state.Stop();
                     return;
                   }

                   FileProperties? db_file_properties = null;
                   // Only file streams are matched against database records. The match uses the
                   // relative path alone, ignoring case, and takes the first record when several
                   // share it; ProcessDataSource then also compares the root.
                   if (data_source.SourceType == "file stream" && _file_properties != null)
                   {
                     var file_properties_same_path_only = _file_properties.Where(fp => string.Equals(fp.Path.Relative, data_source.FileProperties.Path.Relative, StringComparison.OrdinalIgnoreCase));
                     if (file_properties_same_path_only.Any())
                       db_file_properties = file_properties_same_path_only.FirstOrDefault();
                   }

                   // The progress action advances before each file, whether that file succeeds or
                   // fails.
                   _action?.Step();
                   try
                   {
                     ProcessDataSource(data_source, db_file_properties, _object_factory);
                   }
                   catch (Exception exception)
                   {
                     if (db_file_properties != null)
                       Logger?.Warn($"An exception thrown on {db_file_properties?.Path.FullPath()}");
                     else
                       Logger?.Warn($"An exception thrown on {data_source.FileProperties.Path.FullPath()}");
                     Logger?.Info(exception);
                     error_code = BLCommon.PopulatorError.file_error;
                   }
                 });
      }
      catch (Exception expc)
      {
        LogManager.GetLogger()?.Error(expc);
        error_code = BLCommon.PopulatorError.unknown_error;
        // For an AggregateException every SQL inner exception is checked, and the last one decides
        // the code; otherwise only the direct inner exception is examined. Without a SQL cause the
        // result stays unknown_error.
        if (expc is AggregateException)
        {
          foreach (var inner_exception in (expc as AggregateException).InnerExceptions)
          {
            if (inner_exception is SqlException)
            {
              error_code = ProcessSqlException(inner_exception as SqlException);
            }
          }
        }
        else
        {
          if (expc.InnerException is SqlException)
          {
            error_code = ProcessSqlException(expc.InnerException as SqlException);
          }
        }
      }

      return error_code;
    }

    private BLCommon.PopulatorError ProcessSqlException(SqlException _sql_exception)
    {
      BLCommon.PopulatorError error_code = BLCommon.PopulatorError.no_error;
      // SQL error number -2 is reported as timeout_error; any other number, or a null exception,
      // is reported as database_error.
      if (_sql_exception?.Number == -2)
      {
        error_code = BLCommon.PopulatorError.timeout_error;
      }
      else
      {
        error_code = BLCommon.PopulatorError.database_error;
      }
      return error_code;
    }

    public void ProcessSequential(IDataSourceList _data_source_list, IObjectFactory _object_factory, CancellationToken _cancellation_token)
    {
      // A failing source is logged and skipped; only cancellation ends the loop early, by throwing
      // OperationCanceledException.
      foreach (var data_source in _data_source_list.DataSources())
      {
        if (_cancellation_token.IsCancellationRequested)
        {
          _cancellation_token.ThrowIfCancellationRequested();
        }

        try
        {
          // No database file properties are passed, so every source is parsed.
          ProcessDataSource(data_source, null, _object_factory);
        }
        catch (Exception exception)
        {
          Logger?.Info($"An exception thrown on {data_source.FileProperties.Path}");
          Logger?.Warn(exception);
          continue;
        }
      }
    }

    private ILogger Logger
    {
      get
      {
        return LogManager.GetLogger();
      }
    }

    private void ProcessDataSource(IDataSource data_source, FileProperties? _file_properties, IObjectFactory _object_factory)
    {
      // No match in db file_properties or no file_properties to match.
      var new_file_properties = data_source.FileProperties;
      // The file is processed unless a database record exists with the same root and relative path
      // (ignoring case), the same size and the same modification time. For example, a record whose
      // size differs by one byte makes the file load again.
      if (_file_properties == null ||
        !string.Equals(new_file_properties.Path.Root, _file_properties.Value.Path.Root, StringComparison.OrdinalIgnoreCase)
        || !string.Equals(new_file_properties.Path.Relative, _file_properties.Value.Path.Relative, StringComparison.OrdinalIgnoreCase)
        || new_file_properties.Size != _file_properties.Value.Size
        || new_file_properties.ModifiedAt.CompareTo(_file_properties.Value.ModifiedAt) != 0)
      {
        IObject iobject;
        // The stream is disposed straight after parsing, before population, even when parsing
        // throws.
        using (data_source.Stream)
        {
          iobject = _object_factory.CreateObject(data_source);
        }

        IDataCommon data_object = null;
        IDicomObject dicom_object = iobject as IDicomObject;
        // Non-DICOM objects, objects missing either SOP UID tag, and unsupported types all leave
        // data_object null.
        if (dicom_object != null)
        {
          data_object = PreprocessDicomObject(dicom_object);
        }

        if (data_object != null)
        {
          // Locking on the resolved object keeps threads that receive the same instance from
          // populating it at the same time, and the lock also covers the database record.
          lock (data_object)
          {
            ProcessDicomObject(dicom_object, data_object);

            if (data_source.SourceType == "file stream" && DatabaseBL != null)
            {
              RecordNewObject(data_object, dicom_object, new_file_properties);
            }
          }
        }
        else
        {
          // With nothing to populate, the file is still recorded without an object, so its
          // properties reach the database too.
          if (data_source.SourceType == "file stream" && DatabaseBL != null)
            RecordNewSource(new_file_properties);
        }

      }
    }

    public IDataFactory DataFactory
    {
      get;
      private set;
    }

    public IDataModel DataModel
    {
      get;
      private set;
    }

    public IDicomPopulatorFactory DicomPopulatorFactory
    {
      get;
      private set;
    }

    public IPopulatorFactory PopulatorFactory
    {
      get
      {
        return DicomPopulatorFactory;
      }
    }

    public IObjectMap ObjectMap
    {
      get
      {
        return mObjectMap;
      }
    }

    private IPopulatorTools mPopulatorTools;
    /// <summary>
    /// Created from the factory on first use and reused afterwards.
    /// </summary>
    private IPopulatorTools PopulatorTools
    {
      get
      {
        if (mPopulatorTools == null)
          mPopulatorTools = DicomPopulatorFactory.CreatePopulatorTools();
        return mPopulatorTools;
      }
    }

    private BLCommon.IDatabaseBL DatabaseBL
    {
      get;
      set;
    }

    private BLCommon.IGeneratorID GeneratorID
    {
      get;
      set;
    }

    private IDataCommon PreprocessDicomObject(IDicomObject _dicom_object)
    {
      IDataCommon data_object = null;
      // Both the SOP class UID and SOP instance UID tags must be present; the object map is then
      // asked for the reference of the object's type under its UID.
      if (_dicom_object.Contains(TagType.SOPClassUID) && _dicom_object.Contains(TagType.SOPInstanceUID))
      {
        switch (_dicom_object.Type)
        {
          case ObjectType.IMAGE:
            data_object = ObjectMap.GetImageReference(_dicom_object.UID, DataFactory);
            break;
          case ObjectType.DOSE:
            data_object = ObjectMap.GetDoseReference(_dicom_object.UID, DataFactory);
            break;
          case ObjectType.STRUCT:
            data_object = ObjectMap.GetStructuresetReference(_dicom_object.UID, DataFactory);
            break;
          case ObjectType.PLAN:
            data_object = ObjectMap.GetPlanReference(_dicom_object.UID, DataFactory);
            break;
          case ObjectType.RTIMAGE:
            data_object = ObjectMap.GetRTImageReference(_dicom_object.UID, DataFactory);
            break;
        }
      }

      return data_object;
    }

    private void ProcessDicomObject(IDicomObject _dicom_object, IDataCommon _object_to_populate)
    {
      // An existing ObjectID is kept. Otherwise the DICOM object's ID is used, and failing that a
      // new one is generated, which stays null when no generator was given.
      long? object_id = _object_to_populate.ObjectID;
      if (object_id == null)
      {
        object_id = _dicom_object.ObjectID;
        if (object_id == null)
        {
          _object_to_populate.ObjectID = GeneratorID?.Generate();
        }
        else
        {
          _object_to_populate.ObjectID = _dicom_object.ObjectID;
        }
      }

      if (_object_to_populate != null)
      {
        // An object without a completeness interface keeps no state, so it is populated each time.
        if (_object_to_populate.CompletenessStateInterface?.CompletenessState != CompletenessStateType.defined)
        {
          // Each type uses a fresh populator from the factory, and the result is added to the data
          // model.
          switch (_dicom_object.Type)
          {
            case ObjectType.IMAGE:
              IImage image = DicomPopulatorFactory.CreateDicomImagePopulator(DataModel, DataFactory, ObjectMap, DicomPopulatorFactory).Process(_dicom_object, _object_to_populate) as IImage;
              // A failed image population returns before the source is registered, so the image
              // gets no source info.
              if (image == null) // Image population failed
                return;
              DataModel.AddImage(image);
              break;
            case ObjectType.DOSE:
              IDose dose = DicomPopulatorFactory.CreateDicomDosePopulator(DataModel, DataFactory, ObjectMap, DicomPopulatorFactory).Process(_dicom_object, _object_to_populate) as IDose;
              DataModel.AddDose(dose);
              break;
            case ObjectType.STRUCT:
              IStructureSet structure_set = DicomPopulatorFactory.CreateDicomStructureSetPopulator(DataModel, DataFactory, ObjectMap, DicomPopulatorFactory).Process(_dicom_object, _object_to_populate) as IStructureSet;
              DataModel.AddStructureSet(structure_set);
              break;
            case ObjectType.PLAN:
              IPlan plan = DicomPopulatorFactory.CreateDicomPlanPopulator(DataModel, DataFactory, ObjectMap, DicomPopulatorFactory).Process(_dicom_object, _object_to_populate) as IPlan;
              DataModel.AddPlan(plan);
              break;
            case ObjectType.RTIMAGE:
              IRTImage rt_image = DicomPopulatorFactory.CreateDicomRTImagePopulator(DataModel, DataFactory, ObjectMap, DicomPopulatorFactory).Process(_dicom_object, _object_to_populate) as IRTImage;
              DataModel.AddRTImage(rt_image);
              break;
          }
        }
      }

      // An object that tracks sources gets this file added as one available source, with its type,
      // root and relative path, and the data model maps the source to the object.
      if (_object_to_populate?.DataSourceInfoInterface != null)
      {
        DataModel.AddSourceObject(_dicom_object.Source, _object_to_populate);

        DataSourceInfo info = new DataSourceInfo();
        info.SourceType = _dicom_object.SourceType;
        info.RootSource = _dicom_object.FilePath.Root;
        info.RelativeSource = _dicom_object.FilePath.Relative;
        info.SourceAvailable = true;

        _object_to_populate.DataSourceInfoInterface.AddSource(info);
      }
    }

    /// <summary>
    /// Records a populated object and its file in the database.
    /// </summary>
    /// <param name="_data_object">The populated object.</param>
    /// <param name="_dicom_object">The _dicom_object.</param>
    /// <param name="_fileInfo">The file properties of the source.</param>
    private void RecordNewObject(IDataCommon _data_object, IDicomObject _dicom_object, FileProperties _fileInfo)
    {
      // Nothing is recorded when the DICOM object has no tag recorder, so such a file does not
      // reach the database.
      if (_dicom_object?.TagRecorder == null || _data_object == null)
        return;

      // The stored info holds the SOP instance and class UIDs, the modality, and the tag
      // recorder's record string as the XML data.
      var dcmInfo = new BLCommon.DCMInfo
      {
        /// <summary>
        /// SOP Instance UID
        /// </summary>
        sop_instance_uid = _dicom_object.UID,

        modality = _dicom_object.Get<string>(TagType.Modality, 0),

        sop_class_uid = _dicom_object.Get<string>(TagType.SOPClassUID, 0),

        xml_data = _dicom_object.TagRecorder.GetRecordString()
      };

      DatabaseBL.AddRecord(_data_object, _fileInfo, dcmInfo);
    }

    private void RecordNewSource(FileProperties _fileInfo)
    {
      // A null object and null info record the file on its own.
      DatabaseBL.AddRecord(null, _fileInfo, null);
    }


  }
}
