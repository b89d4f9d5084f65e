// Stand-in for fo-dicom's DicomSequence: the items of an SQ element, written for this project.
using System.Collections;
using System.Collections.Generic;

namespace Dicom
{
    public class DicomSequence : IEnumerable<DicomDataset>
    {
        public IList<DicomDataset> Items { get; private set; }

        internal DicomSequence()
        {
            Items = new List<DicomDataset>();
        }

        public IEnumerator<DicomDataset> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
