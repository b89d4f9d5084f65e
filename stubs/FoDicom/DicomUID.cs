// Stand-in for fo-dicom's DicomUID: a UID string; the name, type and retired flag that the
// constructor takes are not read by any caller and are not kept. Written for this project.
namespace Dicom
{
    public class DicomUID
    {
        public string UID { get; private set; }

        public DicomUID(string _uid, string _name, DicomUidType _type, bool _retired)
        {
            UID = _uid;
        }
    }
}
