/*
 * Holds one observation of an ROI, tied to it by ReferencedROINumber.
 */
namespace DM
{
    public class ROIObservation : IROIObservation
    {
        public string RTROIInterpretedType { get; set; }
        public int ReferencedROINumber { get; set; }
        public string ROIObservationLabel { get; set; }
    }
}
