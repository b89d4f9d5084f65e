/*
 * Loads DICOM data into a data model, either from a folder, from single files, or to fill in one
 * existing object. The folder and file loads each build a fresh object factory, data factory,
 * populator factory and DicomPopulatorRoot. They then run the parallel population between the
 * model's LoadingStart and LoadingFinish calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DM;
using BLCommon;

namespace Pop
{
  /// <summary>
  /// Loads DICOM data into a data model.
  /// </summary>
  public class Loader : ILoader
  {
    public void LoadDICOMFromFolder(IFiles _files, IDataModel _data_model, IAction _action, IObjectMap _obj_map,
      CancellationToken _cancellation_token, IDatabaseBL _databaseBL, IGeneratorID _generator_id,
      IFilePathCollector _file_collector, ILoadingInformations _loading_informations, int _file_paralel_divider)
    {
      _data_model.LoadingStart();

      // Database file records for the folder let unchanged files be skipped; with no database the
      // list is empty and every file is parsed.
      List<FileProperties> db_file_properties = new List<FileProperties>();
      if (_databaseBL != null)
        db_file_properties = _databaseBL.GetFiles(_files.RootDirectory).ToList();

      if (_action != null)
        _action.IncreaseMaxBy((int)_files.Count);

      FODicomObjectFactory object_factory = new FODicomObjectFactory(true);
      IDataFactory data_factory = new DataFactory();
      IDicomPopulatorFactory populator_factory = new DicomPopulatorFactory();
      DicomPopulatorRoot populator_root = new DicomPopulatorRoot(_data_model, data_factory, populator_factory, _obj_map, _databaseBL, _generator_id);

      // The divider is in tenths. The thread count is the processor count divided by divider / 10,
      // rounded to nearest, with a minimum of one. For example, 8 processors and a divider of 20
      // give 8 / 2 = 4, plus 0.5, truncated to 4 threads.
      int threads = Math.Max((int)(0.5 + Environment.ProcessorCount / (_file_paralel_divider / 10d)), 1);
      PopulatorError error_code = populator_root.ProcessParallel(FileList.DataSources(_files, _file_collector), db_file_properties,
        object_factory, threads, _action, _cancellation_token);
      // The error code of the parallel run is handed to the loading informations as an import
      // error.
      _loading_informations.ProcessError(error_code, ErrorSource.Import);

      _data_model.LoadingFinish();
    }

    public void LoadAdditionalData(IDataCommon _object, IDataModel _data_model, IAction _action, IObjectMap _object_map,
      CancellationToken _cancellation_token)
    {
      IDataFactory data_factory = new DataFactory();
      IPopulator populator = GetSpecificPopulator(_object, _data_model, _object_map, data_factory);
      FODicomObjectFactory object_factory = new FODicomObjectFactory(false);

      // Only the first available source of the object is re-read.
      IDataSourceInfo source_info = (_object?.DataSourceInfoInterface?.Sources)
        .Where(source => source != null && source.SourceAvailable)
        .FirstOrDefault();
      if (source_info == null)
        return;

      IDataSourceList file_list = new FileList(new string[] { source_info.RelativeSource }, source_info.RootSource);
      IDataSource data_source = file_list.DataSources().FirstOrDefault();
      if (data_source == null)
        return;

      IObject dicom_object = object_factory.CreateObject(data_source);
      _data_model.LoadingStart();
      // Only structure sets have a specific populator; for other objects the file is still parsed,
      // but nothing is populated.
      if (populator != null)
        populator.Process(dicom_object, _object);
      _data_model.LoadingFinish();
    }

    private IPopulator GetSpecificPopulator(IDataCommon _object, IDataModel _data_model, IObjectMap _object_map, IDataFactory _data_factory)
    {
      IPopulator populator = null;
      if (_object is IStructureSet)
      {
        // The standard factory builds the structure set populator itself, while the extended
        // factory is passed in for the children that populator creates.
        IDicomPopulatorFactory populator_factory = new DicomPopulatorFactory();
        IDicomPopulatorFactory extended_populator_factory = new DicomExtendedPopulatorFactory();
        populator = populator_factory.CreateDicomStructureSetPopulator(_data_model, _data_factory, _object_map, extended_populator_factory);
      }
      return populator;
    }

    public void LoadDICOMFromIndividualFiles(IEnumerable<FilePath> _file_paths, IDataModel _data_model, IAction _action, IObjectMap _obj_map,
      CancellationToken _cancellation_token, IDatabaseBL _databaseBL, IGeneratorID _generator_id)
    {
      if (_action != null)
        _action.IncreaseMaxBy(_file_paths.Count());

      // An empty list returns before LoadingStart, after the action's maximum was raised by zero.
      if (!_file_paths.Any())
        return;

      _data_model.LoadingStart();

      FODicomObjectFactory object_factory = new FODicomObjectFactory(true);
      IDataFactory data_factory = new DataFactory();
      IDicomPopulatorFactory populator_factory = new DicomPopulatorFactory();
      DicomPopulatorRoot populator_root = new DicomPopulatorRoot(_data_model, data_factory, populator_factory, _obj_map, _databaseBL, _generator_id);

      FileList file_list = new FileList(_file_paths);
      // One thread per processor with a minimum of two; the error code of this run is not used.
      int threads = Math.Max(Environment.ProcessorCount, 2);
      populator_root.ProcessParallel(file_list.DataSources(), null, object_factory, threads, _action, _cancellation_token);

      _data_model.LoadingFinish();
    }
  }
}
