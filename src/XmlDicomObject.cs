/*
 * Answers IDicomObject queries by XPath over an XML DICOM layout: E elements carry a tag attribute
 * t, an index i and a value v, and S elements hold sequence items as child nodes. Lookups search
 * only the direct children of BaseNode, so each sequence item is wrapped in a new XmlDicomObject
 * rooted at that item and sharing the same document. Every typed read goes through ConvertNode,
 * which parses the v attribute.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using DM;

namespace Pop
{
    /// <summary>
    /// IDicomObject implementation that reads DICOM information from an XML source. 
    /// </summary>
    class XmlDicomObject : IDicomObject
    {
        /// <summary>
        /// UNINITIALIZED marks that Type has not yet been read from the Modality tag.
        /// </summary>
        private ObjectType mObjectType = ObjectType.UNINITIALIZED;

        /// <summary>
        /// Top-level object rooted at the document element, with path, source type and ID taken
        /// from the data source; UID is read only after BaseNode is set, since Get depends on it.
        /// </summary>
        public XmlDicomObject(XmlDocument _xml_document, IDataSource _data_source, long? _object_id)
        {
            FilePath = _data_source.FileProperties.Path;
            SourceType = _data_source.SourceType;
            XmlDocument = _xml_document;
            BaseNode = XmlDocument.DocumentElement;
            UID = Get<string>(TagType.SOPInstanceUID);
            ObjectID = _object_id;
        }

        /// <summary>
        /// Sequence-item object: FilePath, SourceType and ObjectID are not set.
        /// </summary>
        public XmlDicomObject(XmlDocument _xml_document, XmlNode _base_node)
        {
            XmlDocument = _xml_document;
            BaseNode = _base_node;
            UID = Get<string>(TagType.SOPInstanceUID);
        }

        #region Properties

        public long? ObjectID { get; set; }

        public string Source => FilePath.FullPath();

        public FilePath FilePath { get; }
        public string SourceType { get; }

        public IDicomTagRecorder TagRecorder => null;

        public ObjectType Type
        {
            get
            {
                // The modality lookup runs once; its result, even UNDEFINED, is cached and
                // returned on later calls.
                if (mObjectType != ObjectType.UNINITIALIZED) return mObjectType;
                string modality = Get<string>(TagType.Modality);
                mObjectType = XmlDicomCommon.GetObjectType(modality);
                return mObjectType;
            }
            private set { mObjectType = value; }
        }


        public string UID { get; set; }

        private XmlDocument XmlDocument { get; }

        private XmlNode BaseNode { get; }

        #endregion


        public bool Contains(TagType _tag)
        {
            // Ignores the value index, so any E or S child with this tag counts.
            string xpath = $"E[@t='{XmlDicomCommon.TagToStr(_tag)}']";
            if (BaseNode.SelectNodes(xpath)?.Count > 0)
                return true;
            xpath = $"S[@t='{XmlDicomCommon.TagToStr(_tag)}']";
            return BaseNode.SelectNodes(xpath)?.Count > 0;
        }

        public T Get<T>(TagType _tag, T _defaultValue)
        {
            string xPath = $"E[@t='{XmlDicomCommon.TagToStr(_tag)}']";
            var node = BaseNode?.SelectSingleNode(xPath);
            return ConvertNode<T>(node, _defaultValue);
        }

        public T Get<T>(TagType _tag, int _n = 0)
        {
            return Get<T>(_tag, _n, default(T));
        }

        public T Get<T>(TagType _tag, int _n, T _defaultValue)
        {
            // The index is formatted into the XPath, so _n = 2 matches only an element with i='2'.
            string xPath = $"E[@t='{XmlDicomCommon.TagToStr(_tag)}' and @i='{_n}']";
            var node = BaseNode?.SelectSingleNode(xPath);
            return ConvertNode<T>(node, _defaultValue);
        }


        public bool GetDicomReferencedSOP_UID(TagType _tag, out string _instanceUID, out string _classUID)
        {
            _instanceUID = null;
            _classUID = null;

            var referenceList = GetSequence(_tag);
            // A null or empty sequence, or more than one reference, leaves both out values null
            // and returns false.
            if (referenceList?.Count == 1)
            {
                _classUID = referenceList[0].Get<string>(TagType.ReferencedSOPClassUID);
                _instanceUID = referenceList[0].Get<string>(TagType.ReferencedSOPInstanceUID);
                return true;
            }
            return false;
        }

        public List<IDicomObject> GetSequence(TagType _tag)
        {
            List<IDicomObject> seq = new List<IDicomObject>();

            string xPath = $"S[@t='{XmlDicomCommon.TagToStr(_tag)}']";

            var sequenceNode = BaseNode?.SelectSingleNode(xPath);
            // An absent sequence gives an empty list, but a present sequence with no items gives
            // null.
            if (sequenceNode == null)
                return seq;

            if (!sequenceNode.HasChildNodes)
                return null;

            for (int i = 0; i < sequenceNode.ChildNodes.Count; i++)
            {
                seq.Add(new XmlDicomObject(XmlDocument, sequenceNode.ChildNodes[i]));
            }

            return seq;
        }

        public bool IsSame(IObject _obj)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Given a XML node pointer, checks all of the attributes and converts to the
        /// type if valid.
        /// </summary>
        private T ConvertNode<T>(XmlNode _node, T _defaultValue)
        {
            if (_node == null)
                return _defaultValue;
            // A missing v attribute leaves value null; the string branch returns it as is.
            string value = _node.Attributes["v"]?.Value;

            if (typeof(T) == typeof(string))
            {
                return (T)(object)value;
            }

            if (typeof(T) == typeof(double))
            {
                double val = 0;
                // Parses with invariant culture and any number style, e.g. "3.5" gives 3.5; text
                // that fails to parse, including a missing value, throws.
                if (double.TryParse(value, NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out val))
                    return (T)(object)val;
                else
                    throw new Exception($"Unable to parse the value {value} to double");
            }

            if (typeof(T) == typeof(Int32))
            {
                // Convert.ToInt32 throws on text such as "3.5" and returns 0 for a null value.
                return (T)(object)Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }

            if (typeof(T) == typeof(DateTime))
            {
                // A null value becomes DateTime.MinValue, which equals default(DateTime), the
                // value PopUsuals treats as a missing date or time.
                return (T)(object)Convert.ToDateTime(value, CultureInfo.InvariantCulture);
            }

            if (typeof(T) == typeof(TagType))
            {
                return (T)(object)XmlDicomCommon.StringToTag(value);
            }

            // Types other than string, double, int, DateTime and TagType throw here.
            throw new Exception(
                $"Unable to get a value type of {typeof(T)} from DICOM item of type {value.GetType()}");
        }
    }
}
