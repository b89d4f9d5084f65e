// Stand-in for fo-dicom's IImageManager: an empty marker interface, written for this project
// (nothing renders images here).
namespace Dicom.Imaging
{
    public interface IImageManager
    {
    }
}
