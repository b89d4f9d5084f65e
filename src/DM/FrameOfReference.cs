/*
 * Adds one frame of reference UID to what DataCommon gives.
 */
namespace DM
{
    public class FrameOfReference : DataCommon, IFrameOfReference
    {
        public string FrameOfReferenceUID { get; set; }
    }
}
