// Stand-in for fo-dicom's DicomTag: a (group, element) pair compared by value, written for this
// project because no package registry here serves fo-dicom.
using System;

namespace Dicom
{
    public class DicomTag
    {
        public ushort Group { get; private set; }
        public ushort Element { get; private set; }

        public DicomTag(ushort _group, ushort _element)
        {
            Group = _group;
            Element = _element;
        }

        public override bool Equals(object _other)
        {
            DicomTag lOther = _other as DicomTag;
            return lOther != null && lOther.Group == Group && lOther.Element == Element;
        }

        public override int GetHashCode()
        {
            return (Group << 16) | Element;
        }
    }
}
