/*
 * Fills the data model from database records, either all records grouped by object type or a given
 * set of record IDs. Each load brackets the work with LoadingStart and LoadingFinish, raises the
 * progress maximum by the number of records to come, and raises LoadingFinished at the end.
 * Records are read through a new reader data context, turned into one data source per file and
 * handed to a DicomPopulatorRoot, which populates them in parallel with the shared action and
 * cancellation token. Every load step yields a PopulatorError that is passed on to the loading
 * informations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Usuals.EventTools;
using DM;
using BLCommon;

namespace Pop
{
  public class DataBaseLoader
  {

    #region Constructors
    public DataBaseLoader(DM.IDataModel _data_model, IAction _action, IObjectMap _obj_map, IDatabaseBL _databaseBL, CancellationToken _cancellation_token, ILoadingInformations _loading_informations)
    {
      DataModel = _data_model;
      Action = _action;
      ObjectMap = _obj_map;
      DataBaseBL = _databaseBL;
      CancellationToken = _cancellation_token;
      LoadingInformations = _loading_informations;
    }
    #endregion
    #region Public Methods

    /// <summary>
    /// Plans are loaded first, then structures, doses and RT images, and last the records
    /// GetObjectsForOtherModalities returns for the combined modality list of those four types.
    /// Each step's error is reported on its own, so one failing type does not stop the next.
    /// Without a database the progress maximum grows by 0 and nothing is read, but LoadingStart,
    /// LoadingFinish and the event still run.
    /// </summary>
    public void Load()
    {
      DataModel.LoadingStart();
      int numberOfObjects = DataBaseBL != null ? (int)DataBaseBL.GetObjectCount() : 0;
      Action?.IncreaseMaxBy(numberOfObjects);
      if (DataBaseBL != null)
      {
        LoadingInformations.ProcessError(LoadObjects(ObjectType.PLAN));
        LoadingInformations.ProcessError(LoadObjects(ObjectType.STRUCT));
        LoadingInformations.ProcessError(LoadObjects(ObjectType.DOSE));
        LoadingInformations.ProcessError(LoadObjects(ObjectType.RTIMAGE));
        LoadingInformations.ProcessError(LoadOtherModalities());
      }
      DataModel.LoadingFinish();
      NotifyInitializationFinished();
    }

    /// <summary>
    /// _object_ids is enumerated here by Count for the progress maximum and is also passed on to
    /// the query.
    /// </summary>
    public void Load(IEnumerable<long> _object_ids)
    {
      DataModel.LoadingStart();
      Action?.IncreaseMaxBy(_object_ids.Count());
      LoadingInformations.ProcessError(LoadObjects(_object_ids));
      DataModel.LoadingFinish();
      NotifyInitializationFinished();
    }

    public event EventHandler<AddedEventArgs<DataBaseLoader>> LoadingFinished;

    #endregion

    #region External Events

    /// <summary>
    /// Raised after every load, even one that read nothing, with the loader itself as the added
    /// item.
    /// </summary>
    void NotifyInitializationFinished()
    {
      if (LoadingFinished != null)
      {
        LoadingFinished(this, new AddedEventArgs<DataBaseLoader>(this));
      }
    }
    #endregion

    #region Private Methods

    private PopulatorError LoadObjects(ObjectType _type)
    {
      using (DataBaseBL.GetNewReaderDataContext())
      {
        IEnumerable<DbObject> dataObjects = GetDbObjectsForObjectType(_type);
        // The records are read inside GetDbObjectsForObjectType, while its own context is open.
        return (dataObjects != null) ? ProcessDbObjects(dataObjects) : PopulatorError.NoData;
      }
    }

    private PopulatorError LoadObjects(IEnumerable<long> _object_ids)
    {
      if (DataBaseBL == null)
      {
        return PopulatorError.NoDatabase;
      }

      using (var dataContext = DataBaseBL.GetNewReaderDataContext())
      {
        IEnumerable<DbObject> data_objects = DataBaseBL.GetObjectsByObjectID(_object_ids, dataContext);
        return (data_objects != null) ? ProcessDbObjects(data_objects) : PopulatorError.NoData;
      }
    }

    private PopulatorError LoadOtherModalities()
    {
      if (DataBaseBL == null)
      {
        return PopulatorError.NoDatabase;
      }

      using (var dataContext = DataBaseBL.GetNewReaderDataContext())
      {
        IEnumerable<string> modalities = XmlDicomCommon.GetObjectTypeModalities(ObjectType.PLAN);
        modalities = modalities.Concat(XmlDicomCommon.GetObjectTypeModalities(ObjectType.DOSE));
        modalities = modalities.Concat(XmlDicomCommon.GetObjectTypeModalities(ObjectType.STRUCT));
        modalities = modalities.Concat(XmlDicomCommon.GetObjectTypeModalities(ObjectType.RTIMAGE));
        var data_objects = DataBaseBL.GetObjectsForOtherModalities(modalities.ToList(), dataContext);
        return ProcessDbObjects(data_objects);
      }
    }

    /// <summary>
    /// Concatenates the records of every modality mapped to the type. Starting from an empty list
    /// means a type with no modalities or no matches yields an empty list, and null is returned
    /// only when there is no database.
    /// </summary>
    private IEnumerable<DbObject> GetDbObjectsForObjectType(ObjectType _type)
    {
      if (DataBaseBL == null)
      {
        return null;
      }
      using (BLCommon.rtmedes_dbEntities dataContext = DataBaseBL.GetNewReaderDataContext())
      {
        var dataObjects = new List<DbObject>().AsEnumerable();
        foreach (var modality in XmlDicomCommon.GetObjectTypeModalities(_type))
        {
          dataObjects = dataObjects.Concat(DataBaseBL.GetObjectsByModality(modality, dataContext));
        }
        // The queries are deferred, so they are read here, before dataContext is disposed.
        return dataObjects.ToList();
      }
    }

    /// <summary>
    /// New factories and a new populator root are built for each batch. The records are copied to a
    /// list first, so DataBaseSourceList counts and walks a fixed set.
    /// </summary>
    private PopulatorError ProcessDbObjects(IEnumerable<DbObject> _data_objects)
    {
      IDataSourceList dataSourceList = new DataBaseSourceList(_data_objects.ToList());
      IObjectFactory objectFactory = new XmlDicomObjectFactory();
      IDicomPopulatorFactory populatorFactory = new DicomPopulatorFactory();
      DM.IDataFactory dataFactory = new DM.DataFactory();

      DicomPopulatorRoot populatorRoot = new DicomPopulatorRoot(DataModel, dataFactory , populatorFactory, ObjectMap,DataBaseBL, null);
      // At least two workers are used: one processor gives 2, eight processors give 8.
      int parallelism = Math.Max(Environment.ProcessorCount, 2);
      return populatorRoot.ProcessParallel(dataSourceList.DataSources(), null, objectFactory, parallelism, Action, CancellationToken);
    }
    #endregion

    #region Properties
    private DM.IDataModel DataModel { get; }
    private IObjectMap ObjectMap { get; }
    private CancellationToken CancellationToken { get; }
    private IAction Action { get; }
    private IDatabaseBL DataBaseBL { get; }
    private ILoadingInformations LoadingInformations { get; }
    #endregion
  }
}
