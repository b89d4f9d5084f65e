/*
 * Holds the values read for one image: its size, position and orientation, pixel spacing and
 * optional slice values, with links to its patient, series and frame of reference. Every property
 * is a plain get and set, so nothing checks that the values agree.
 */
using System;
using MathNet.Spatial.Euclidean;

namespace DM
{
    public class Image : DataCommon, IImage
    {
        public string Modality { get; set; }
        public int Colums { get; set; }
        public int Rows { get; set; }
        public DateTime? CreationDateTime { get; set; }
        public IPatient Patient { get; set; }
        public ISeries Series { get; set; }
        public IFrameOfReference FOR { get; set; }
        public Point3D Position { get; set; }
        public UnitVector3D OrientationRow { get; set; }
        public UnitVector3D OrientationColumn { get; set; }
        public double PixelSpacingRow { get; set; }
        public double PixelSpacingColumn { get; set; }
        public double? SliceLocation { get; set; }
        public double? SliceThickness { get; set; }
    }
}
