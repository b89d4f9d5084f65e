/*
 * Maps DICOM modality strings to ObjectType and back, using fixed static sets of modalities per
 * object type, and converts tags to and from the "group,element" text used in XML attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pop
{
    /// <summary>
    /// Performs operations that are common to objects in both the FODicomObject and the XmlDicomObject
    /// classes
    /// </summary>
    public class XmlDicomCommon
    {
        /// <summary>
        /// Each modality string belongs to exactly one set, so the order of checks in GetObjectType
        /// does not change its result.
        /// </summary>
        private static readonly SortedSet<string> mImageTypes =
            new SortedSet<string> { "CT", "MR", "NM", "US", "PT", "OT", "CR" };

        private static readonly SortedSet<string> mDoseTypes = new SortedSet<string> { "RTDOSE" };

        private static readonly SortedSet<string> mStructTypes = new SortedSet<string> { "RTSTRUCT" };

        private static readonly SortedSet<string> mPlanTypes = new SortedSet<string> { "RTPLAN" };

        private static readonly SortedSet<string> mRTImageTypes =
            new SortedSet<string> { "RTIMAGE" };

        #region Static

        public static string TagToStr(TagType _tag)
        {
            return $"{_tag.Group},{_tag.Element}";
        }

        /// <summary>
        /// Returns null unless the text has exactly one comma; each part goes through
        /// Convert.ToUInt16, so "16,32" gives group 16, element 32, while non-numeric or
        /// out-of-range parts throw.
        /// </summary>
        public static TagType StringToTag(string _tag)
        {
            string[] parts = _tag.Split(',');
            if (parts.Count() != 2)
                return null;
            ushort group = Convert.ToUInt16(parts[0]);
            ushort element = Convert.ToUInt16(parts[1]);
            return new TagType(group, element);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, e.g. "MR" gives IMAGE but "mr" or "REG" gives
        /// UNDEFINED.
        /// </summary>
        public static ObjectType GetObjectType(string _modality)
        {
            ObjectType objectType = ObjectType.UNDEFINED;
            if (mImageTypes.Contains(_modality))
                objectType = ObjectType.IMAGE;
            else if (mDoseTypes.Contains(_modality))
                objectType = ObjectType.DOSE;
            else if (mStructTypes.Contains(_modality))
                objectType = ObjectType.STRUCT;
            else if (mPlanTypes.Contains(_modality))
                objectType = ObjectType.PLAN;
            else if (mRTImageTypes.Contains(_modality))
                objectType = ObjectType.RTIMAGE;

            return objectType;
        }

        /// <summary>
        /// Returns the shared static set itself for the five modality-backed types and a new empty
        /// list for every other type.
        /// </summary>
        public static IEnumerable<string> GetObjectTypeModalities(ObjectType _object_type)
        {
            switch (_object_type)
            {
                case ObjectType.IMAGE:
                    return mImageTypes;
                case ObjectType.DOSE:
                    return mDoseTypes;
                case ObjectType.STRUCT:
                    return mStructTypes;
                case ObjectType.PLAN:
                    return mPlanTypes;
                case ObjectType.RTIMAGE:
                    return mRTImageTypes;
                default:
                    return new List<string>();
            }
        }

        #endregion
    }
}
