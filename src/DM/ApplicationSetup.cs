/*
 * Plain fields of one application setup; its ID, completeness and sources come from DataCommon.
 */
namespace DM
{
    public class ApplicationSetup : DataCommon, IApplicationSetup
    {
        public int ApplicationSetupNumber { get; set; }
        public string ApplicationSetupName { get; set; }
        public string ApplicationSetupType { get; set; }
    }
}
