/*
 * Declares the contracts for turning DICOM input into data model objects. An IDataSource supplies
 * a stream, file properties or an XML string, an IObjectFactory turns it into an IObject, and
 * IDicomObject adds tag, indexed-value and sequence lookups on it. Populators built by
 * IDicomPopulatorFactory each process an IObject and expose a data factory, data model and object
 * map, and most creation methods also receive the factory itself. IObjectMap resolves references
 * between populated objects by UID or by owner and number, and ILoader is the entry point for
 * whole folders, chosen files, or extra data for an existing object.
 */
using BLCommon;
using DM;
using System;
using System.Collections.Generic;

namespace Pop
{
    public interface IApplicationSetupPopulator : IPopulator
    {
        IPlan Plan { get; }
    }
    public interface IBeamLimitingDevicePopulator : IPopulator
    {
    }

    public interface IBeamLimitingDevicePositionPopulator : IPopulator
    {
    }

    public interface IBeamPopulator : IPopulator
    {
        IPlan Plan { get; }
    }

    public interface IContourPopulator : IPopulator
    {
    }

    /// <summary>
    /// Declared without public, so this interface, IObjectFactory, IPopulatorRoot,
    /// IROIObservationPopulator and IRTImagePopulator are visible only inside this assembly, unlike
    /// the public populator interfaces.
    /// </summary>
    interface IControlPointPopulator : IPopulator
    {
        IBeam Beam { get; }
    }

    /// <summary>
    /// Describes one input record before it is parsed; XmlDicomObject's first constructor reads
    /// FileProperties.Path and SourceType from it.
    /// </summary>
    public interface IDataSource
    {
        /// <summary>
        /// ObjectID of the record, if it is not initialized, it can contain null
        /// </summary>
        long? ObjectID { get; }
        /// <summary>
        /// Encapsulated source of the input
        /// </summary>
        System.IO.Stream Stream { get; }

        string SourceType { get; set; }

        FileProperties FileProperties { get; }
        /// <summary>
        /// XmlString and SourceType are the only members here with setters.
        /// </summary>
        string XmlString { get; set; }
    }

    public interface IDataSourceList
    {
        IEnumerable<IDataSource> DataSources();

        long Count { get; }
    }

    public interface IDicomObject : IObject
    {
        /// <summary>
        /// In XmlDicomObject this is derived from the Modality tag on first access.
        /// </summary>
        ObjectType Type { get; }
        string UID { get; set; }
        /// <summary>
        /// May be null; XmlDicomObject returns null here.
        /// </summary>
        IDicomTagRecorder TagRecorder { get; }

        /// <summary>
        /// In XmlDicomObject, true when the tag is present as a plain element or as a sequence, at
        /// any value index.
        /// </summary>
        bool Contains(TagType _tag);


        /// <summary>
        /// _n picks one value of a multi-valued tag; XmlDicomObject matches it against the
        /// element's index attribute, so a tag stored only at index 0 read with _n = 1 gives
        /// default(T).
        /// </summary>
        T Get<T>(TagType _tag, int _n = 0);
        /// <summary>
        /// Unlike the indexed overloads, XmlDicomObject ignores the value index here and converts
        /// the first element with this tag, or returns _defaultValue if there is none.
        /// </summary>
        T Get<T>(TagType _tag, T _defaultValue);

        T Get<T>(TagType _tag, int _n, T _defaultValue);

        /// <summary>
        /// Returns all the data element items within a DICOM sequence.  Items within the
        /// sequence should be accessed via the [] operator.  Note that sequences are 
        /// noteably present in at least the RT Plan (300A paylod) and the structure set (reference)
        /// </summary>
        List<IDicomObject> GetSequence(TagType _tag);

        /// <summary>
        /// XmlDicomObject sets both out values to null and returns true only when the sequence
        /// holds exactly one item; zero or several items give false.
        /// </summary>
        bool GetDicomReferencedSOP_UID(TagType _tag, out string _instanceUID, out string _classUID);
    }


    /// <summary>
    /// Each method builds the populator for one kind of DICOM object; most receive an
    /// IDicomPopulatorFactory as well, while the contour, approval, ROI observation and beam
    /// limiting device methods take no factory.
    /// </summary>
    public interface IDicomPopulatorFactory : IPopulatorFactory
    {
        IPopulator CreateDicomPlanPopulator(IDataModel _data_model, IDataFactory _data_factory,
            IObjectMap _object_map, IDicomPopulatorFactory _populator_factory);
        /// <summary>
        /// Beam, control point and application setup populators are created for a given plan or
        /// beam instead of the data model.
        /// </summary>
        IPopulator CreateDicomBeamPopulator(IPlan _plan, IDataFactory _data_factory,
            IObjectMap _object_map, IDicomPopulatorFactory _populator_factory);
        /// <summary>
        /// The structure set and image methods return their specific populator interfaces; all
        /// others return plain IPopulator.
        /// </summary>
        IStructureSetPopulator CreateDicomStructureSetPopulator(IDataModel _data_model,
            IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory);
        IPopulator CreateDicomPatientPopulator(IDataModel _data_model, IDataFactory _data_factory);
        IImagePopulator CreateDicomImagePopulator(IDataModel _data_model, IDataFactory _data_factory, IObjectMap _object_map,
            IDicomPopulatorFactory _populator_factory);
        IPopulator CreateDicomSeriesPopulator(IDataModel _data_model, IDataFactory _data_factory, IObjectMap _object_map,
            IDicomPopulatorFactory _populator_factory);
        IPopulator CreateDicomDosePopulator(IDataModel _data_model, IDataFactory _data_factory,
            IObjectMap _object_map, IDicomPopulatorFactory _populator_factory);
        IPopulator CreateDicomControlPointPopulator(IBeam _beam, IDataFactory _data_factory,
            IDicomPopulatorFactory _populator_factory);
        IPopulator CreateDicomBeamLimitingDevicePopulator(IDataFactory _data_factory);
        /// <summary>
        /// Receives a read-only dictionary of beam limiting devices keyed by
        /// RTBeamLimitingDeviceType.
        /// </summary>
        IPopulator CreateDicomBeamLimitingDevicePositionPopulator(IReadOnlyDictionary<RTBeamLimitingDeviceType, IBeamLimitingDevice> _beam_limiting_devices,
             IDataFactory _data_factory);
        IPopulator CreateDicomApplicationSetupPopulator(IPlan _plan, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory);
        IPopulator CreateDicomROIPopulator(IDataFactory _data_factory, IObjectMap _object_map);
        IPopulator CreateDicomContourPopulator(IDataFactory _data_factory);
        IPopulator CreateDicomRTImagePopulator(IDataModel _data_model, IDataFactory _data_factory, IObjectMap _object_map,
            IDicomPopulatorFactory _populator_factory);
        IPopulator CreateDicomApprovalModulePopulator(IDataFactory _data_factory);
        IPopulator CreateDicomROIObservationPopulator(IDataFactory _data_factory);
    }

    public interface IDicomTagRecorder
    {
        /// <summary>
        /// _n is nullable, so an element can be recorded without a value index.
        /// </summary>
        void RecordElement<T>(TagType _tag, T _val, int? _n);
        /// <summary>
        /// A sequence gets its own nested recorder, and the record is read back as a string or a
        /// stream.
        /// </summary>
        IDicomTagRecorder GetSequenceTagRecorder(TagType _tag);
        string GetRecordString();
        System.IO.Stream GetRecordStream();
    }

    /// <summary>
    /// Queues file system changes and exposes a wait handle beside the queue.
    /// </summary>
    public interface IFileSystemChanges
    {
        ICollection<FileSystemChange> GetQueuedFileSystemChanges();
        void AddFileSystemChange(FileSystemChange _fschange);
        System.Threading.EventWaitHandle ChangeSignal { get; }
    }

    public interface IImagePopulator : IPopulator
    {
    }

    /// <summary>
    /// Common interface for knowledge-based loading of DICOM datasets into 
    /// data model objects.
    /// </summary>
    public interface ILoader
    {
        /// <summary>
        /// Loads all patient/study/series related DICOM information from a directory tree.
        /// This includes image, plans, doses and structures.
        /// </summary>
        void LoadDICOMFromFolder(IFiles _files,
                                 IDataModel _data_model,
                                 IAction _loading_action,
                                 IObjectMap _obj_map,
                                 System.Threading.CancellationToken _cancellation_token,
                                 IDatabaseBL _databaseBL,
                                 IGeneratorID _generator_id,
                                 IFilePathCollector _file_collector,
                                 ILoadingInformations _loading_informations,
                                 int _file_paralel_divider);
        /// <summary>
        /// Load DICOM from files specified as FilePath, no other files will be loaded
        /// </summary>
        void LoadDICOMFromIndividualFiles(IEnumerable<FilePath> _file_paths,
                                          IDataModel _data_model,
                                          IAction _action,
                                          IObjectMap _obj_map,
                                          System.Threading.CancellationToken _cancellation_token,
                                          IDatabaseBL _databaseBL,
                                          IGeneratorID _generator_id);

        /// <summary>
        /// Unlike the two other loaders, this takes an existing data object and no database, ID
        /// generator or file collector.
        /// </summary>
        void LoadAdditionalData(IDataCommon _object,
                                IDataModel _data_model,
                                IAction _action,
                                IObjectMap _object_map,
                                System.Threading.CancellationToken _cancellation_token);
    }

    public interface IObject
    {
        /// <summary>
        /// Settable here, while IDataSource exposes ObjectID read-only.
        /// </summary>
        long? ObjectID { get; set; }
        string SourceType { get; }
        string Source { get; }
        FilePath FilePath { get; }
        bool IsSame(IObject _obj);
    }

    interface IObjectFactory
    {
        IObject CreateObject(IDataSource _source);
    }

    /// <summary>
    /// During object population, a map is kept that relates data objects
    /// back to the original DICOM dataset.  This is primarily done to facilitate inter-object
    /// relationships, i.e. between a beam and an image set, a plan and a couch structure, a dose
    /// and a plan, etc.
    /// This object relies on the response of each population class to store the dictionary
    /// information correctly.
    /// </summary>
    public interface IObjectMap
    {
        /// <summary>
        /// Lookups are keyed by UID string, except series (patient plus UID), beams (plan plus beam
        /// number) and application setups (plan plus setup number); each also receives the data
        /// factory.
        /// </summary>
        IImage GetImageReference(string _uid, IDataFactory _classFactory);
        IPlan GetPlanReference(string _uid, IDataFactory _classFactory);
        IStructureSet GetStructuresetReference(string _uid, IDataFactory _classFactory);
        IDose GetDoseReference(string _uid, IDataFactory _classFactory);
        ISeries GetSeriesReference(IPatient _patient, string _uid, IDataFactory _classFactory);
        IFrameOfReference GetFORReference(string _uid, IDataFactory _classFactory);
        IBeam GetBeamReference(IPlan _plan, int _beamNumber, IDataFactory _classFactory);
        IApplicationSetup GetApplicationSetupReference(IPlan _plan, int _application_setup_number, IDataFactory _classFactory);
        IRTImage GetRTImageReference(string _uid, IDataFactory _classFactory);
        void ReleaseEmptyReferences();
    }

    public interface IPopulator
    {
        IDataFactory DataFactory { get; }
        IDataModel DataModel { get; }
        IObjectMap ObjectMap { get; }
        /// <summary>
        /// Returns object, so callers cast the result; the second argument defaults to null.
        /// </summary>
        object Process(IObject _object, object _object_to_populate = null);
    }

    public interface IPopulatorFactory
    {
        IPopulatorTools CreatePopulatorTools();
    }

    /// <summary>
    /// Drives population over many data sources: sequentially from an IDataSourceList, or in
    /// parallel over a data source sequence together with file properties and a thread count, the
    /// parallel form returning a PopulatorError.
    /// </summary>
    interface IPopulatorRoot
    {
        IDataFactory DataFactory { get; }
        IDataModel DataModel { get; }
        IPopulatorFactory PopulatorFactory { get; }
        void ProcessSequential(IDataSourceList _data_source_list, IObjectFactory _object_factory,
                               System.Threading.CancellationToken _cancellation_token);
        PopulatorError ProcessParallel(IEnumerable<IDataSource> _data_source_list, IEnumerable<FileProperties> _file_properties, 
                                       IObjectFactory _object_factory, int _threads,
                                       IAction _action, System.Threading.CancellationToken _cancellation_token);
    }

    public interface IPopulatorTools
    {
        string GenerateUID(ObjectType _object_type);
    }

    interface IROIObservationPopulator : IPopulator
    {
    }

    public interface IROIPopulator : IPopulator
    {
    }

    interface IRTImagePopulator : IPopulator
    {
    }

    public interface IStructureSetPopulator : IPopulator
    {
    }

    /// <summary>
    /// UNINITIALIZED differs from UNDEFINED: XmlDicomObject uses it to mark a type not yet
    /// computed, while XmlDicomCommon.GetObjectType returns UNDEFINED for an unrecognised modality.
    /// </summary>
    public enum ObjectType
    {
        IMAGE, PLAN, STRUCT, DOSE, SERIES, FOR, BEAM, APPLICATION_SETUP, RTIMAGE, UNDEFINED, UNINITIALIZED
    }
}
