using DM;
using System.Collections.Generic;
using BLCommon;
using System.Threading;

namespace Pop
{
  /// <summary>
  /// Contract for loading DICOM files into a data model. Every method brackets its population work
  /// with LoadingStart and LoadingFinish on the data model, except LoadDICOMFromIndividualFiles on
  /// an empty list, which returns first.
  /// </summary>
  public interface ILoader
  {
    /// <summary>
    /// Loads the DICOM files of a folder into the data model.
    /// </summary>
    /// <param name="_files">The _files.</param>
    /// <param name="_data_model">The _data_model.</param>
    /// <param name="_action">The _action.</param>
    void LoadDICOMFromFolder(IFiles _files, IDataModel _data_model, IAction _action, IObjectMap _obj_map,
      CancellationToken _cancellation_token, IDatabaseBL _databaseBL, IGeneratorID _generator_id,
      IFilePathCollector _file_collector, ILoadingInformations _loading_informations, int _file_paralel_divider);

    /// <summary>
    /// Re-reads the first available source file of an object. Only structure sets get a populator,
    /// so for any other object the call does nothing.
    /// </summary>
    void LoadAdditionalData(IDataCommon _object, IDataModel _data_model, IAction _action, IObjectMap _object_map,
      CancellationToken _cancellation_token);

    /// <summary>
    /// Loads an explicit list of files, without skipping files already recorded in the database.
    /// </summary>
    void LoadDICOMFromIndividualFiles(IEnumerable<FilePath> _file_paths, IDataModel _data_model, IAction _action, IObjectMap _obj_map,
      CancellationToken _cancellation_token, IDatabaseBL _databaseBL, IGeneratorID _generator_id);
  }
}
