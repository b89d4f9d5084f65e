/*
 * Generates DICOM UIDs tagged by object type. A shared generator produces a UID, and where that
 * UID contains the fixed root, a type code is inserted right after the root. Constructing an
 * instance also sets the global implementation class UID of fo-dicom to that root.
 */
using System;
using Dicom;

namespace Pop
{
    public class DicomPopulatorTools : IPopulatorTools
    {
        private DicomUIDGenerator mDicomUIDGenerator;
        private const string mRootUID = "1.3.6.1.4.1.20468.3.3.999";
        public DicomPopulatorTools()
        {
            DicomImplementation.ClassUID = new DicomUID(mRootUID, "Implementation Class UID", DicomUidType.Unknown, false);
        }
        /// <summary>
        /// Replace inserts the type code after the root: for IMAGE, the root text becomes root +
        /// ".5". When the generated UID does not contain the root text, it is returned unchanged.
        /// </summary>
        public string GenerateUID(ObjectType _object_type)
        {
            return DicomUIDGenerator.Generate().UID.Replace(mRootUID, mRootUID + "." + ObjectTypeToString(_object_type));
        }
        /// <summary>
        /// Built on first use and kept for the life of this instance.
        /// </summary>
        private DicomUIDGenerator DicomUIDGenerator
        {
            get
            {
                if (mDicomUIDGenerator == null)
                {
                    mDicomUIDGenerator = new DicomUIDGenerator();
                }
                return mDicomUIDGenerator;
            }
        }
        private string ObjectTypeToString(ObjectType _object_type)
        {
            switch (_object_type)
            {
                case ObjectType.IMAGE:
                    return "5";
                case ObjectType.PLAN:
                    return "4";
                case ObjectType.STRUCT:
                    return "3";
                case ObjectType.DOSE:
                    return "6";
                case ObjectType.UNDEFINED:
                    return "999";
                case ObjectType.UNINITIALIZED:
                    return "998";
                case ObjectType.SERIES:
                    return "1";
                // Any value not listed gets the same code as UNDEFINED.
                default:
                    return "999";
            }
        }
    }
}
