// Stand-in for fo-dicom's DicomImplementation: holds the root UID that DicomUIDGenerator builds
// on, written for this project.
namespace Dicom
{
    public static class DicomImplementation
    {
        public static DicomUID ClassUID { get; set; } = new DicomUID("2.25", "Implementation Class UID", DicomUidType.Unknown, false);
    }
}
