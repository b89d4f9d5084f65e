namespace BLCommon
{
    /// <summary>
    /// What the database keeps of a DICOM object besides its files.
    /// </summary>
    public class DCMInfo
    {
        public string sop_instance_uid { get; set; }
        public string sop_class_uid { get; set; }
        public string modality { get; set; }
        public string xml_data { get; set; }
    }
}
