// Stand-in for a row of the program's entity model: one DICOM object, kept as the XML of the tags
// that were read from it, with the files it was read from.
using System.Collections.Generic;

namespace BLCommon
{
    public class DbObject
    {
        public long ID { get; set; }
        public string Data { get; set; }
        public string Modality { get; set; }
        public string SOPInstanceUID { get; set; }
        public string SOPClassUID { get; set; }
        public List<DbFile> Files { get; } = new List<DbFile>();
    }
}
