/*
 * Holds the values read for one structure set, with its ROIs, the series it refers to and its
 * referenced contour images. The three lists start as empty arrays. Each Apply method replaces one
 * of them with an array copied from the given sequence, so a caller keeps no handle on the stored
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DM
{
    public class StructureSet : DataCommon, IStructureSet
    {
        public string Modality { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime? StructureSetDateTime { get; set; }
        public DateTime? CreationDateTime { get; set; }
        public IPatient Patient { get; set; }
        public ISeries Series { get; set; }
        public bool ContoursInitialized { get; set; }
        public IReadOnlyList<IROI> ROIs { get; private set; } = new IROI[0];
        public IReadOnlyList<ISeries> ReferencedSeries { get; private set; } = new ISeries[0];
        /// <summary>
        /// Item2 may be any IImage the caller passes; nothing here checks that it belongs to one of
        /// ReferencedSeries.
        /// </summary>
        public IReadOnlyList<Tuple<string, IImage>> ReferencedContourImages { get; private set; } = new Tuple<string, IImage>[0];

        public void ApplyROIs(IEnumerable<IROI> _rois)
        {
            ROIs = _rois.ToArray();
        }

        public void ApplyReferencedSeries(IEnumerable<ISeries> _series)
        {
            ReferencedSeries = _series.ToArray();
        }

        public void ApplyReferencedContourImages(IEnumerable<Tuple<string, IImage>> _images)
        {
            ReferencedContourImages = _images.ToArray();
        }
    }
}
