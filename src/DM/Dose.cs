/*
 * Holds the values read for one dose object, with settable links to its patient, series and frame
 * of reference. Its four list properties start as empty arrays and change only through the Apply
 * methods. Each Apply copies the given sequence into a new array, so later changes to that
 * sequence do not show, and each call replaces the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Spatial.Euclidean;

namespace DM
{
    public class Dose : DataCommon, IDose
    {
        public string Modality { get; set; }
        public string DoseType { get; set; }
        public string DoseComment { get; set; }
        public SummationType DoseSummationType { get; set; }
        public DateTime? CreationDateTime { get; set; }
        public IFrameOfReference FOR { get; set; }
        public Point3D Position { get; set; }
        public UnitVector3D OrientationRow { get; set; }
        public UnitVector3D OrientationColumn { get; set; }
        public int Colums { get; set; }
        public int Rows { get; set; }
        public double PixelSpacingRow { get; set; }
        public double PixelSpacingColumn { get; set; }
        public double? DoseGridScaling { get; set; }
        public DoseUnits Units { get; set; }
        public int? FractionGroupNumber { get; set; }
        public IPatient Patient { get; set; }
        public ISeries Series { get; set; }
        public IReadOnlyList<double> GridFrameOffsetVector { get; private set; } = new double[0];
        public IReadOnlyList<IPlan> Plans { get; private set; } = new IPlan[0];
        public IReadOnlyList<string> ReferencedPlanUIDs { get; private set; } = new string[0];
        public IReadOnlyList<int> BeamNumbers { get; private set; } = new int[0];

        public IPlan GetPlan()
        {
            // Returns the first of Plans, or null when ApplyPlans has not been called or was given
            // an empty sequence.
            return Plans.FirstOrDefault();
        }

        public void ApplyGridFrameOffsetVector(IEnumerable<double> _offsets)
        {
            // Enumerates _offsets once, at this call; a null argument makes ToArray throw
            // ArgumentNullException.
            GridFrameOffsetVector = _offsets.ToArray();
        }

        public void ApplyPlans(IEnumerable<IPlan> _plans)
        {
            Plans = _plans.ToArray();
        }

        public void ApplyReferencedPlanUIDsVector(IEnumerable<string> _uids)
        {
            ReferencedPlanUIDs = _uids.ToArray();
        }

        public void ApplyBeamNumbers(IEnumerable<int> _beam_numbers)
        {
            BeamNumbers = _beam_numbers.ToArray();
        }
    }
}
