// Stand-in for fo-dicom's ImageManager: only remembers the implementation it is given, written
// for this project (nothing renders images here).
namespace Dicom.Imaging
{
    public static class ImageManager
    {
        private static IImageManager mImplementation;

        public static void SetImplementation(IImageManager _implementation)
        {
            mImplementation = _implementation;
        }
    }
}
