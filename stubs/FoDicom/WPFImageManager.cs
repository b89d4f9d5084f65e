// Stand-in for fo-dicom's WPFImageManager: a singleton marker that renders nothing, written for
// this project.
namespace Dicom.Imaging
{
    public class WPFImageManager : IImageManager
    {
        public static WPFImageManager Instance { get; } = new WPFImageManager();

        private WPFImageManager()
        {
        }
    }
}
