/*
 * Wraps an fo-dicom dataset as an IDicomObject whose typed Get reads swallow failures and pass
 * each value read to an optional tag recorder. The SOP instance UID is read on construction and
 * serves as identity. The object type is derived lazily from Modality. Sequences are exposed as
 * child objects that share the source and get nested recorders, so reads from items land in the
 * matching part of the record.
 */
using Dicom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pop
{
    class FODicomObject : IDicomObject
    {
        public long? ObjectID { get; set; }
        public string UID { get; set; }
        public IDicomTagRecorder TagRecorder { get; private set; }
        private DicomDataset mDicomDataset;
        public DicomDataset DicomDataset
        {
            get
            {
                return mDicomDataset;
            }
            private set
            {
                mDicomDataset = value;
            }
        }
        /// <summary>
        /// UNINITIALIZED marks the type as not yet derived; the first read of Type maps Modality
        /// through XmlDicomCommon and stores the result.
        /// </summary>
        private ObjectType mObjectType;
        public ObjectType Type
        {
            get
            {
                if(mObjectType != ObjectType.UNINITIALIZED)
                {
                    return mObjectType;
                }
                string modality = Get<string>(TagType.Modality, 0);
                mObjectType = XmlDicomCommon.GetObjectType(modality);
                return mObjectType;
            }
            private set
            {
                mObjectType = value;
            }
        }
        public string SourceType { get; set; }
        public string Source
        {
            get
            {
                return FilePath.FullPath();
            }
        }
        public DM.FilePath FilePath { get; set; }
        private FODicomObject()
        {
            mObjectType = ObjectType.UNINITIALIZED;
        }
        /// <summary>
        /// The SOP Instance UID is read here, so it is also the first tag recorded when a recorder
        /// is given.
        /// </summary>
        public FODicomObject(DicomDataset _dataset, string _source_type, string _relative_source, string _root_source, IDicomTagRecorder _tag_recorder = null)
        {
            TagRecorder = _tag_recorder;
            mObjectType = ObjectType.UNINITIALIZED;
            DicomDataset = _dataset;
            SourceType = _source_type;
            FilePath = new DM.FilePath(_root_source, _relative_source);
            UID = Get<string>(TagType.SOPInstanceUID, 0);
        }
        /// <summary>
        /// Identity is the SOP Instance UID, compared only against another FODicomObject; two
        /// objects with null UIDs also count as the same.
        /// </summary>
        public bool IsSame(IObject _obj)
        {
            var dc = _obj as FODicomObject;
            return dc != null && UID == dc.UID;
        }
        /// <summary>
        /// Reads value _n of a tag. Any exception, such as a missing tag or a failed conversion,
        /// yields default(T), and nothing is recorded.
        /// </summary>
        public T Get<T>(TagType _tag, int _n = 0)
        {
            var lTag = new DicomTag(_tag.Group, _tag.Element);
            try
            {
                // A tag whose value is itself a tag is read as DicomTag and turned into a TagType
                // with the same group and element.
                if(typeof(T) == typeof(TagType))
                {
                    var val = DicomDataset.Get<DicomTag>(lTag, _n);
                    val = TrimLastNull<DicomTag>(val);
                    if(val == null)
                    {
                        return (T)(object)null;
                    }
                    var res = new TagType(val.Group, val.Element);
                    TagRecorder?.RecordElement(_tag, res, _n);
                    return (T)(object)res;
                }
                T val2 = DicomDataset.Get<T>(lTag, _n);
                val2 = TrimLastNull(val2);
                TagRecorder?.RecordElement(_tag, val2, _n);
                return val2;
            }
            catch
            {
                return default(T);
            }
        }
        /// <summary>
        /// Reads with a fallback value; the read is recorded without an index, so it matches any
        /// recorded index of that tag.
        /// </summary>
        public T Get<T>(TagType _tag, T _defaultValue)
        {
            var lTag = new DicomTag(_tag.Group, _tag.Element);
            try
            {
                T val = DicomDataset.Get<T>(lTag, _defaultValue);
                val = TrimLastNull<T>(val);
                TagRecorder?.RecordElement(_tag, val, null);
                return val;
            }
            catch
            {
                return default(T);
            }
        }
        /// <summary>
        /// Like the indexed read, but a missing value gives _defaultValue from fo-dicom, while an
        /// exception still gives default(T).
        /// </summary>
        public T Get<T>(TagType _tag, int _n, T _defaultValue)
        {
            var lTag = new DicomTag(_tag.Group, _tag.Element);
            try
            {
                T val = DicomDataset.Get<T>(lTag, _n, _defaultValue);
                val = TrimLastNull<T>(val);
                TagRecorder?.RecordElement(_tag, val, _n);
                return val;
            }
            catch
            {
                return default(T);
            }
        }
        /// <summary>
        /// Wraps each sequence item as its own FODicomObject that shares this object's source type
        /// and root path, with a nested recorder per item. A missing or unreadable sequence gives
        /// an empty list.
        /// </summary>
        public List<IDicomObject> GetSequence(TagType _tag)
        {
            var lTag = new DicomTag(_tag.Group, _tag.Element);
            DicomSequence lSequence;
            try
            {
                lSequence = DicomDataset.Get<DicomSequence>(lTag, 0);
            }
            catch
            {
                return new List<IDicomObject>(0);
            }
            List<IDicomObject> lSeq;
            if (lSequence != null)
            {
                lSeq = new List<IDicomObject>(lSequence.Items.Count);
                foreach (DicomDataset item in lSequence)
                {
                    IDicomTagRecorder lNewRecorder = TagRecorder?.GetSequenceTagRecorder(_tag);
                    IDicomObject lSeqObj = new FODicomObject(item, SourceType, Source, FilePath.Root, lNewRecorder);
                    lSeq.Add(lSeqObj);
                }
            }
            else
            {
                lSeq = new List<IDicomObject>(0);
            }
            return lSeq;
        }
        /// <summary>
        /// Succeeds only when the sequence has exactly one item, returning its referenced class and
        /// instance UIDs. Zero items or several items give false, with both outputs null.
        /// </summary>
        public bool GetDicomReferencedSOP_UID(TagType _tag, out string _instanceUID, out string _classUID)
        {
            _instanceUID = null;
            _classUID = null;
            List<IDicomObject> seqUID = GetSequence(_tag);
            // Reading every item also records its referenced UIDs when a recorder is set.
            foreach (var it in seqUID)
            {
                string classUID = it.Get<string>(TagType.ReferencedSOPClassUID, 0);
                string instanceUID = it.Get<string>(TagType.ReferencedSOPInstanceUID, 0);
            }
            if (seqUID.Count == 1)
            {
                _classUID = seqUID[0].Get<string>(TagType.ReferencedSOPClassUID, 0);
                _instanceUID = seqUID[0].Get<string>(TagType.ReferencedSOPInstanceUID, 0);
                return true;
            }
            return false;
        }
        public bool Contains(TagType _tag)
        {
            var lTag = new DicomTag(_tag.Group, _tag.Element);
            return DicomDataset.Contains(lTag);
        }
        /// <summary>
        /// Removes one trailing NUL from a string value, as DICOM pads odd-length UID values with
        /// NUL; "CT\0" becomes "CT". Values that are not strings pass through unchanged.
        /// </summary>
        private T TrimLastNull<T>(T _val)
        {
            string str = _val as string;
            if (str?.EndsWith('\0') == true)
            {
                _val = (T)(object)str.Remove(str.Length - 1);
            }
            return _val;
        }
    }
}
