// Stand-in for fo-dicom's DicomUIDGenerator: makes new UIDs below DicomImplementation.ClassUID
// from the UTC ticks and a process-wide counter, written for this project.
using System;
using System.Globalization;
using System.Threading;

namespace Dicom
{
    public class DicomUIDGenerator
    {
        private static long mCounter;

        public DicomUIDGenerator()
        {
        }

        public DicomUID Generate()
        {
            // Ticks and counter are both positive, so neither component has a leading zero; the
            // counter keeps UIDs made in the same tick apart, from any thread.
            long lCount = Interlocked.Increment(ref mCounter);
            string lUid = DicomImplementation.ClassUID.UID + "."
                + DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture) + "."
                + lCount.ToString(CultureInfo.InvariantCulture);
            if (lUid.Length > 64)
            {
                throw new InvalidOperationException("The root UID is too long to build a UID of at most 64 characters: " + lUid);
            }
            return new DicomUID(lUid, "Generated UID", DicomUidType.SOPInstance, false);
        }
    }
}
