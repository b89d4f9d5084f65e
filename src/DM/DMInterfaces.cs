/*
 * Declares the contracts of the data model. These are the shared objects that carry IDataCommon,
 * the plain parts hung under them, the factory that makes them and the model that collects them.
 * Objects link to each other through properties such as patient, series, frame of reference and
 * plan. They also take Apply methods, which accept a whole sequence, and Add methods, which accept
 * one item. The enums close the file, and each enum's default value is its first member.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using MathNet.Spatial.Euclidean;

namespace DM
{
    public interface IApplicationSetup : IDataCommon
    {
        int ApplicationSetupNumber { get; set; }
        string ApplicationSetupName { get; set; }
        string ApplicationSetupType { get; set; }
    }

    public interface IApprovalModule
    {
        ApprovalStatus ApprovalStatus { get; set; }
        DateTime? ReviewDateTime { get; set; }
        string ReviewerName { get; set; }
    }

    public interface IBeam : IDataCommon
    {
        int BeamNumber { get; set; }
        string BeamName { get; set; }
        string BeamDescription { get; set; }
        RadiationType RadiationType { get; set; }
        DicomBeamType BeamType { get; set; }
        BeamTechniqueType BeamTechnique { get; set; }
        /// <summary>
        /// The devices keyed by their type, as the control point populator resolves positions.
        /// </summary>
        IReadOnlyDictionary<RTBeamLimitingDeviceType, IBeamLimitingDevice> BeamLimitingDevices { get; }
        /// <summary>
        /// The control points keyed by their place in the sequence, 0 to Count-1.
        /// </summary>
        IReadOnlyDictionary<int, IControlPoint> ControlPoints { get; }
        /// <summary>
        /// Beam returns a copy taken under a lock, so the list does not change while the caller
        /// walks it.
        /// </summary>
        IReadOnlyList<IDose> Doses { get; }
        IReadOnlyList<IRTImage> RTImages { get; }
        void ApplyBeamLimitingDevices(IEnumerable<IBeamLimitingDevice> _devices);
        void ApplyControlPoints(IEnumerable<IControlPoint> _control_points);
        /// <summary>
        /// Beam ignores a null dose and one it already holds.
        /// </summary>
        void AddDose(IDose _dose);
        void AddRTImage(IRTImage _rt_image);
    }

    /// <summary>
    /// Beam keeps these in a dictionary keyed by Type, so a beam has at most one device of each
    /// type.
    /// </summary>
    public interface IBeamLimitingDevice
    {
        RTBeamLimitingDeviceType Type { get; set; }
        /// <summary>
        /// BeamLimitingDevice starts this at 1.
        /// </summary>
        int NumberOfLeafJawPairs { get; set; }
        IReadOnlyList<double> LeafPositionBoundaries { get; }
        /// <summary>
        /// BeamLimitingDevice copies the boundaries into a new array that replaces the old list.
        /// </summary>
        void ApplyLeafPositionBoundaries(IEnumerable<double> _boundaries);
    }

    /// <summary>
    /// ControlPoint keys these by Type, the same key type as Beam's device dictionary.
    /// </summary>
    public interface IBeamLimitingDevicePosition
    {
        RTBeamLimitingDeviceType Type { get; set; }
        IReadOnlyList<double> LeafJawPositions { get; }
        void SetLeafJawPositions(IEnumerable<double> _positions);
    }

    /// <summary>
    /// DataCommon implements this itself, so setting the state through CompletenessStateInterface
    /// changes the object.
    /// </summary>
    public interface ICompletenessState
    {
        CompletenessStateType CompletenessState { get; set; }
    }

    public interface IContour
    {
        ContourGeometricType GeometricType { get; set; }
        IReadOnlyList<Point3D> Points { get; }
        IReadOnlyList<Point3D> PlanePoints { get; }
        void ApplyPoints(IEnumerable<Point3D> _points);
        void SetPlanePoints(IEnumerable<Point3D> _points);
    }

    public interface IControlPoint : IDataCommon
    {
        /// <summary>
        /// A value carried by the point, separate from the key Beam gives the point in its
        /// ControlPoints dictionary.
        /// </summary>
        int ControlPointIndex { get; set; }
        GantryRotationDirection ControlPointGantryRotationDirection { get; set; }
        double? GantryAngle { get; set; }
        double? CumulativeMetersetWeight { get; set; }
        IReadOnlyDictionary<RTBeamLimitingDeviceType, IBeamLimitingDevicePosition> BeamLimitingDevicePositions { get; }
        void AddBeamLimitingDevicePosition(IBeamLimitingDevicePosition _position);
    }

    /// <summary>
    /// What every shared object of the model has: its database ID, its completeness and, once a
    /// populator has started on it, the list of its sources.
    /// </summary>
    public interface IDataCommon
    {
        /// <summary>
        /// Null on a new DataCommon object until something sets it.
        /// </summary>
        long? ObjectID { get; set; }
        /// <summary>
        /// DataCommon returns the object itself here.
        /// </summary>
        ICompletenessState CompletenessStateInterface { get; }
        /// <summary>
        /// Null until RegisterSourceNotification has been called.
        /// </summary>
        IDataSourceInfoList DataSourceInfoInterface { get; }
        /// <summary>
        /// DataCommon stores the key in its Key property and does nothing else with it.
        /// </summary>
        void SetKey(object _key);
        /// <summary>
        /// In DataCommon a repeated call keeps the existing list and its sources.
        /// </summary>
        void RegisterSourceNotification();
    }

    /// <summary>
    /// Each method returns the interface type, so callers do not depend on the concrete DM classes.
    /// </summary>
    public interface IDataFactory
    {
        IApplicationSetup CreateApplicationSetup();
        IApprovalModule CreateApprovalModule();
        IBeam CreateBeam();
        IBeamLimitingDevice CreateBeamLimitingDevice();
        IBeamLimitingDevicePosition CreateBeamLimitingDevicePosition();
        IContour CreateContour();
        IControlPoint CreateControlPoint();
        IDose CreateDose();
        IFrameOfReference CreateFOR();
        IImage CreateImage();
        IPlan CreatePlan();
        IROI CreateROI();
        IROIObservation CreateROIObservation();
        IRTImage CreateRTImage();
        ISeries CreateSeries();
        IStructureSet CreateStructureSet();
    }

    /// <summary>
    /// Program fills one instance from a folder and another from the database, then reads only the
    /// lists declared here.
    /// </summary>
    public interface IDataModel
    {
        event EventHandler LoadingStarted;
        event EventHandler LoadingFinished;
        IReadOnlyList<IPatient> Patients { get; }
        IReadOnlyList<ISeries> Series { get; }
        IReadOnlyList<IImage> Images { get; }
        IReadOnlyList<IPlan> Plans { get; }
        IReadOnlyList<IStructureSet> StructureSets { get; }
        IReadOnlyList<IDose> Doses { get; }
        IReadOnlyList<IRTImage> RTImages { get; }
        void LoadingStart();
        void LoadingFinish();
        /// <summary>
        /// The only member that takes a patient's ID and name, neither of which IPatient can change
        /// afterwards.
        /// </summary>
        IPatient GetOrCreatePatient(string _id, string _name, out bool _created);
        void AddSeries(ISeries _series);
        void AddImage(IImage _image);
        void AddPlan(IPlan _plan);
        void AddStructureSet(IStructureSet _structure_set);
        void AddDose(IDose _dose);
        void AddRTImage(IRTImage _rt_image);
        void AddSourceObject(string _source, IDataCommon _object);
        IReadOnlyList<IDataCommon> GetSourceObjects(string _source);
    }

    public interface IDataSourceInfo
    {
        string SourceType { get; }
        string RootSource { get; }
        string RelativeSource { get; }
        bool SourceAvailable { get; }
    }

    /// <summary>
    /// DataCommon serves as this list only after RegisterSourceNotification; it then adds each
    /// source once and ignores null.
    /// </summary>
    public interface IDataSourceInfoList
    {
        IReadOnlyList<IDataSourceInfo> Sources { get; }
        void AddSource(IDataSourceInfo _source);
    }

    /// <summary>
    /// Like IImage it carries grid geometry (position, row and column orientation, size and
    /// spacing), and it links to plans both as objects and as UIDs.
    /// </summary>
    public interface IDose : IDataCommon
    {
        string Modality { get; set; }
        string DoseType { get; set; }
        string DoseComment { get; set; }
        SummationType DoseSummationType { get; set; }
        DateTime? CreationDateTime { get; set; }
        IFrameOfReference FOR { get; set; }
        Point3D Position { get; set; }
        UnitVector3D OrientationRow { get; set; }
        UnitVector3D OrientationColumn { get; set; }
        /// <summary>
        /// Colums is the property's name as spelled; IImage uses the same name.
        /// </summary>
        int Colums { get; set; }
        int Rows { get; set; }
        double PixelSpacingRow { get; set; }
        double PixelSpacingColumn { get; set; }
        double? DoseGridScaling { get; set; }
        DoseUnits Units { get; set; }
        int? FractionGroupNumber { get; set; }
        IPatient Patient { get; set; }
        ISeries Series { get; set; }
        IReadOnlyList<double> GridFrameOffsetVector { get; }
        IReadOnlyList<IPlan> Plans { get; }
        IReadOnlyList<string> ReferencedPlanUIDs { get; }
        IReadOnlyList<int> BeamNumbers { get; }
        /// <summary>
        /// The first of the linked plans, or null.
        /// </summary>
        IPlan GetPlan();
        void ApplyGridFrameOffsetVector(IEnumerable<double> _offsets);
        /// <summary>
        /// Plans as objects and plan UIDs are set by separate calls, so one can be filled without
        /// the other.
        /// </summary>
        void ApplyPlans(IEnumerable<IPlan> _plans);
        void ApplyReferencedPlanUIDsVector(IEnumerable<string> _uids);
        void ApplyBeamNumbers(IEnumerable<int> _beam_numbers);
    }

    /// <summary>
    /// The files under one root folder, each with its size and modification time.
    /// </summary>
    public interface IFiles
    {
        string RootDirectory { get; }
        long Count { get; }
        IEnumerable<FileProperties> FilesProperties { get; }
    }

    public interface IFrameOfReference : IDataCommon
    {
        string FrameOfReferenceUID { get; set; }
    }

    public interface IImage : IDataCommon
    {
        string Modality { get; set; }
        int Colums { get; set; }
        int Rows { get; set; }
        DateTime? CreationDateTime { get; set; }
        IPatient Patient { get; set; }
        ISeries Series { get; set; }
        IFrameOfReference FOR { get; set; }
        Point3D Position { get; set; }
        UnitVector3D OrientationRow { get; set; }
        UnitVector3D OrientationColumn { get; set; }
        double PixelSpacingRow { get; set; }
        double PixelSpacingColumn { get; set; }
        double? SliceLocation { get; set; }
        double? SliceThickness { get; set; }
    }

    /// <summary>
    /// ID and Name have no setters, so they are fixed by whatever creates the patient, such as
    /// GetOrCreatePatient, which takes both.
    /// </summary>
    public interface IPatient
    {
        string ID { get; }
        string Name { get; }
        DateTime? BirthDateTime { get; set; }
        IReadOnlyList<IDataCommon> Objects { get; }
        void AddObject(IDataCommon _object);
    }

    public interface IPlan : IDataCommon
    {
        string Modality { get; set; }
        string Name { get; set; }
        string Label { get; set; }
        string Description { get; set; }
        string PlanIntent { get; set; }
        BrachyTreatmentType BrachyTreatmentType { get; set; }
        PlanType PlanType { get; set; }
        ExternalSubtype ExternalSubtype { get; set; }
        IPatient Patient { get; set; }
        ISeries Series { get; set; }
        IFrameOfReference FOR { get; set; }
        /// <summary>
        /// A settable flag apart from NumberOfBeams, which has no setter; the interface does not
        /// tie the two together.
        /// </summary>
        bool HasBeams { get; set; }
        int NumberOfBeams { get; }
        IReadOnlyList<IApplicationSetup> ApplicationSetups { get; }
        IStructureSet StructureSet { get; set; }
        /// <summary>
        /// The structure set can be linked as an object or named by this UID; Program prints the
        /// UID.
        /// </summary>
        string StructureSetUID { get; set; }
        /// <summary>
        /// Program reads this through ?., so a null module prints as empty.
        /// </summary>
        IApprovalModule ApprovalModule { get; set; }
        DateTime? PlanDateTime { get; set; }
        DateTime? CreationDateTime { get; set; }
        IReadOnlyList<IDose> Doses { get; }
        IReadOnlyList<IRTImage> RTImages { get; }
        IBeam GetBeam(int _index);
        void ApplyBeams(IEnumerable<IBeam> _beams);
        void ApplyApplicationSetups(IEnumerable<IApplicationSetup> _application_setups);
        void AddDose(IDose _dose);
        void AddRTImage(IRTImage _rt_image);
    }

    /// <summary>
    /// Not an IDataCommon: an ROI has no ObjectID or source list of its own and is reached through
    /// its structure set's ROIs.
    /// </summary>
    public interface IROI
    {
        string Name { get; set; }
        int Number { get; set; }
        IFrameOfReference ReferencedFrameOfReference { get; set; }
        /// <summary>
        /// Nullable, so a structure with no colour is distinguishable from black.
        /// </summary>
        Color? DisplayColor { get; set; }
        bool ContoursInitialized { get; set; }
        IReadOnlyList<IROIObservation> ROIObservations { get; }
        IReadOnlyList<IContour> Contours { get; }
        void ApplyROIObservations(IEnumerable<IROIObservation> _observations);
        void ApplyContours(IEnumerable<IContour> _contours);
    }

    public interface IROIObservation
    {
        string RTROIInterpretedType { get; set; }
        int ReferencedROINumber { get; set; }
        string ROIObservationLabel { get; set; }
    }

    public interface IRTImage : IDataCommon
    {
        string Modality { get; set; }
        string RTImageDescription { get; set; }
        string RTImageLabel { get; set; }
        string RTImageName { get; set; }
        string RTImageType { get; set; }
        DateTime? CreationDateTime { get; set; }
        /// <summary>
        /// Nullable, unlike the isocenter coordinates, which are plain doubles beside the
        /// HasIsocenter flag.
        /// </summary>
        int? BeamNumber { get; set; }
        bool HasIsocenter { get; set; }
        double IsocenterPositionX { get; set; }
        double IsocenterPositionY { get; set; }
        double IsocenterPositionZ { get; set; }
        IPatient Patient { get; set; }
        ISeries Series { get; set; }
        /// <summary>
        /// The plan can be linked as an object or referenced by ReferencedPlanUID; Program prints
        /// the linked plan's name, which is empty when it is null.
        /// </summary>
        IPlan Plan { get; set; }
        string ReferencedPlanUID { get; set; }
    }

    public interface ISeries : IDataCommon
    {
        string Name { get; set; }
        string Modality { get; set; }
        string Description { get; set; }
        int? SeriesNumber { get; set; }
        DateTime? SeriesDateTime { get; set; }
        IPatient Patient { get; set; }
        IFrameOfReference FOR { get; set; }
        /// <summary>
        /// A general list of any IDataCommon kind held by the series; Program prints its count.
        /// </summary>
        IReadOnlyList<IDataCommon> Objects { get; }
        void AddObject(IDataCommon _object);
    }

    public interface IStructureSet : IDataCommon
    {
        string Modality { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        DateTime? StructureSetDateTime { get; set; }
        DateTime? CreationDateTime { get; set; }
        IPatient Patient { get; set; }
        ISeries Series { get; set; }
        /// <summary>
        /// Program calls the loader's LoadAdditionalData for a structure set before reading its
        /// ROIs' Contours.
        /// </summary>
        bool ContoursInitialized { get; set; }
        IReadOnlyList<IROI> ROIs { get; }
        IReadOnlyList<ISeries> ReferencedSeries { get; }
        /// <summary>
        /// Each entry pairs a string with an image; Program prints only the count of entries.
        /// </summary>
        IReadOnlyList<Tuple<string, IImage>> ReferencedContourImages { get; }
        void ApplyROIs(IEnumerable<IROI> _rois);
        void ApplyReferencedSeries(IEnumerable<ISeries> _series);
        void ApplyReferencedContourImages(IEnumerable<Tuple<string, IImage>> _images);
    }

    public enum ApprovalStatus
    {
        /// <summary>
        /// ApprovalModule sets no initial value, so a new module reads Invalid.
        /// </summary>
        Invalid, Approved, Rejected, UnApproved, Unknown
    }

    public enum BeamTechniqueType
    {
        Unknown, Static, IMS, VMATConstantDoseRate, DynamicWithGantryMovementWithinMU
    }

    public enum BrachyTreatmentType
    {
        /// <summary>
        /// Unspecified (0) is the default; Unknown is a distinct, last value.
        /// </summary>
        Unspecified, Manual, HighDoseBrachy, MediumDoseBrachy, LowDoseBrachy, PulsedBrachy, Unknown
    }

    /// <summary>
    /// Two states under several names: a new object is not yet populated (Undefined, NoData), and
    /// a filled one is populated (defined, FULL, Complete, CompleteObject, COMPLETESTATE_POPULATED).
    /// </summary>
    public enum CompletenessStateType
    {
        /// <summary>
        /// Being 0, Undefined is also what a state reads when never set; DataCommon starts each
        /// object here explicitly.
        /// </summary>
        Undefined = 0,
        NoData = Undefined,
        defined = 1,
        FULL = defined,
        Complete = defined,
        CompleteObject = defined,
        COMPLETESTATE_POPULATED = defined
    }

    public enum ContourGeometricType
    {
        /// <summary>
        /// Undefined and Unspecified are distinct values, 0 and 5.
        /// </summary>
        Undefined, Point, OpenPlanar, OpenNonPlanar, ClosedPlanar, Unspecified
    }

    public enum DicomBeamType
    {
        Undefined, Static, Dynamic, Unknown
    }

    public enum DoseUnits
    {
        /// <summary>
        /// Unknown is value 0, the enum's default.
        /// </summary>
        Unknown, Gy, Relative
    }

    public enum ExternalSubtype
    {
        /// <summary>
        /// null_type, at 0, is the default; Undefined is a separate value, 1.
        /// </summary>
        null_type, Undefined, Electron, Proton, Photon, Ion, PhotonElectron
    }

    public enum GantryRotationDirection
    {
        /// <summary>
        /// Undefined (0) and None (1) are separate values; Undefined is the default.
        /// </summary>
        Undefined, None, Clockwise, CounterClockwise, Unknown
    }

    public enum PlanType
    {
        /// <summary>
        /// As with ExternalSubtype, the default is null_type, not Undefined.
        /// </summary>
        null_type, Undefined, Brachy, External
    }

    /// <summary>
    /// null_type is a beam whose radiation type was never set.
    /// </summary>
    public enum RadiationType
    {
        null_type, Undefined, Photon, Electron, Neutron, Proton, Ion, Unknown
    }

    public enum RTBeamLimitingDeviceType
    {
        /// <summary>
        /// Used as the key of Beam's device dictionary and ControlPoint's position dictionary, so
        /// each value has at most one entry per beam or control point.
        /// </summary>
        Undefined, X, Y, AsymX, AsymY, MultiLeafCollimatorX, MultiLeafCollimatorY, Other
    }

    public enum SummationType
    {
        /// <summary>
        /// Undefined (0) is the default; Unknown is the last value, 11.
        /// </summary>
        Undefined, Plan, MultiPlan, Fraction, Beam, Brachy, FractionSession, BeamSession, BrachySession,
        ControlPoint, Record, Unknown
    }
}
