// Stand-in for fo-dicom's DicomUID: a UID string with a name, a type and a retired flag,
// written for this project.
namespace Dicom
{
    public class DicomUID
    {
        public string UID { get; private set; }
        public string Name { get; private set; }
        public DicomUidType Type { get; private set; }
        public bool IsRetired { get; private set; }

        public DicomUID(string _uid, string _name, DicomUidType _type, bool _retired)
        {
            UID = _uid;
            Name = _name;
            Type = _type;
            IsRetired = _retired;
        }
    }
}
