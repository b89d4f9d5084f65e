// Stand-in for fo-dicom's DicomUidType: the kind of a DicomUID, written for this project.
namespace Dicom
{
    public enum DicomUidType
    {
        SOPInstance,
        Unknown
    }
}
