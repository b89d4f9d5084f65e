/*
 * Holds one region of interest: its name, number, frame of reference and optional display colour,
 * with its observations and contours. Both lists start empty, and each Apply method replaces one
 * with an array copied from the given sequence. Only callers set ContoursInitialized.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace DM
{
    public class ROI : IROI
    {
        public string Name { get; set; }
        public int Number { get; set; }
        public IFrameOfReference ReferencedFrameOfReference { get; set; }
        public Color? DisplayColor { get; set; }
        public bool ContoursInitialized { get; set; }
        public IReadOnlyList<IROIObservation> ROIObservations { get; private set; } = new IROIObservation[0];
        public IReadOnlyList<IContour> Contours { get; private set; } = new IContour[0];

        public void ApplyROIObservations(IEnumerable<IROIObservation> _observations)
        {
            ROIObservations = _observations.ToArray();
        }

        public void ApplyContours(IEnumerable<IContour> _contours)
        {
            Contours = _contours.ToArray();
        }
    }
}
