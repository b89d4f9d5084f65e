/*
 * Returns a new concrete DM object for each Create call, one method per model kind, with no
 * caching, so two calls never give the same instance. Classes such as ApplicationSetup, Beam and
 * ControlPoint derive from DataCommon. They therefore start with a null ObjectID, an Undefined
 * completeness state and no source list.
 */
namespace DM
{
    /// <summary>
    /// Makes a new, empty model object of each kind that the object map and the populators ask for.
    /// </summary>
    public class DataFactory : IDataFactory
    {
        public IApplicationSetup CreateApplicationSetup() => new ApplicationSetup();
        public IApprovalModule CreateApprovalModule() => new ApprovalModule();
        public IBeam CreateBeam() => new Beam();
        public IBeamLimitingDevice CreateBeamLimitingDevice() => new BeamLimitingDevice();
        public IBeamLimitingDevicePosition CreateBeamLimitingDevicePosition() => new BeamLimitingDevicePosition();
        public IContour CreateContour() => new Contour();
        public IControlPoint CreateControlPoint() => new ControlPoint();
        public IDose CreateDose() => new Dose();
        public IFrameOfReference CreateFOR() => new FrameOfReference();
        public IImage CreateImage() => new Image();
        public IPlan CreatePlan() => new Plan();
        public IROI CreateROI() => new ROI();
        public IROIObservation CreateROIObservation() => new ROIObservation();
        public IRTImage CreateRTImage() => new RTImage();
        public ISeries CreateSeries() => new Series();
        public IStructureSet CreateStructureSet() => new StructureSet();
    }
}
