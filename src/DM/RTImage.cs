/*
 * Holds the values read for one RT image, with links to its patient, series and plan and the UID
 * of the referenced plan. HasIsocenter is a separate flag that callers set; this class does not
 * tie it to the three isocenter coordinates.
 */
using System;

namespace DM
{
    public class RTImage : DataCommon, IRTImage
    {
        public string Modality { get; set; }
        public string RTImageDescription { get; set; }
        public string RTImageLabel { get; set; }
        public string RTImageName { get; set; }
        public string RTImageType { get; set; }
        public DateTime? CreationDateTime { get; set; }
        public int? BeamNumber { get; set; }
        public bool HasIsocenter { get; set; }
        public double IsocenterPositionX { get; set; }
        public double IsocenterPositionY { get; set; }
        public double IsocenterPositionZ { get; set; }
        public IPatient Patient { get; set; }
        public ISeries Series { get; set; }
        public IPlan Plan { get; set; }
        public string ReferencedPlanUID { get; set; }
    }
}
