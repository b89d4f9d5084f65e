/*
 * Records as XML each DICOM value read through a tag reader, building E elements for plain values
 * and S elements for sequences under a base node. A top-level recorder owns a fresh document.
 * Sequence recorders share that document and write under an item node, so a whole nested read ends
 * up in one document. GetRecordStream and GetRecordString serialise that document once reading is
 * done.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Pop
{
    public class DicomTagToXmlRecorder : IDicomTagRecorder
    {
        /// <summary>
        /// Standalone recorder: a new document with a Root element as its base node.
        /// </summary>
        public DicomTagToXmlRecorder()
        {
            XmlDocument = new XmlDocument();
            BaseNode = XmlDocument.CreateElement("Root");
            XmlDocument.AppendChild(BaseNode);
        }
        /// <summary>
        /// Nested recorder sharing the parent's document; its records go under the given node, as
        /// built by GetSequenceTagRecorder.
        /// </summary>
        public DicomTagToXmlRecorder(XmlDocument _document, XmlNode _base_node)
        {
            XmlDocument = _document;
            BaseNode = _base_node;
        }
        /// <summary>
        /// Records one read value as an E element with attribute t for the tag, i for the index
        /// when one is given, and v for the value, which is omitted for null. Does nothing without
        /// a document or base node.
        /// </summary>
        public void RecordElement<T>(TagType _tag, T _val, int? _n)
        {
            if (XmlDocument == null || BaseNode == null)
            {
                return;
            }
            string tag = XmlDicomCommon.TagToStr(_tag);
            string query;
            // With an index, a match needs both tag and index; without one, any element with the
            // tag counts, whatever its index.
            if (_n != null)
            {
                query = string.Format("E[@t='{0}' and @i='{1}']", tag, _n.Value);
            }
            else
            {
                query = string.Format("E[@t='{0}']", tag);
            }
            // The first recording wins: a later read of the same tag and index is ignored, so
            // reading index 0 twice adds one element.
            if (BaseNode.SelectNodes(query).Count > 0)
            {
                return;
            }
            XmlElement element = XmlDocument.CreateElement("E");
            if (_val != null)
            {
                element.SetAttribute("v", ValueToStr(_val));
            }
            if (_n != null)
            {
                element.SetAttribute("i", _n.Value.ToString());
            }
            element.SetAttribute("t", tag);
            BaseNode.AppendChild(element);
        }
        /// <summary>
        /// Each call appends a new E item under the single S node for the tag and returns a
        /// recorder for that item. Calling it once per sequence item therefore keeps the items in
        /// order.
        /// </summary>
        public IDicomTagRecorder GetSequenceTagRecorder(TagType _tag)
        {
            XmlNode lSeqNode = GetSequenceNode(_tag);
            XmlNode lNode = XmlDocument.CreateElement("E");
            lSeqNode.AppendChild(lNode);
            return new DicomTagToXmlRecorder(XmlDocument, lNode);
        }
        public string GetRecordString()
        {
            // Saving leaves the stream at its end, so it is rewound before reading.
            Stream lStream = GetRecordStream();
            lStream.Position = 0;
            var lReader = new StreamReader(lStream);
            return lReader.ReadToEnd();
        }
        /// <summary>
        /// Serialises the whole document, unindented, as UTF-16 into a new MemoryStream. The caller
        /// owns the stream, which is positioned after the written data.
        /// </summary>
        public Stream GetRecordStream()
        {
            var ret_value = new MemoryStream();
            XmlDocument.PreserveWhitespace = false;
            var writer = new XmlTextWriter(ret_value, Encoding.Unicode);
            writer.Formatting = System.Xml.Formatting.None;
            XmlDocument.Save(writer);
            writer.Flush();
            return ret_value;
        }
        private XmlDocument XmlDocument { get; set; }
        private XmlNode BaseNode { get; set; }
        private XmlNode CreateSequenceNode(XmlNode parent_node, TagType _tag)
        {
            string lTagStr = XmlDicomCommon.TagToStr(_tag);
            XmlElement lNode = XmlDocument.CreateElement("S");
            lNode.SetAttribute("t", lTagStr);
            parent_node.AppendChild(lNode);
            return lNode;
        }
        /// <summary>
        /// There is one S node per tag under this base node: it is found by XPath or created on
        /// first use.
        /// </summary>
        private XmlNode GetSequenceNode(TagType _tag)
        {
            string lTagStr = XmlDicomCommon.TagToStr(_tag);
            string lRequest = string.Format("S[@t='{0}']", lTagStr);
            XmlNode lSeqNode = BaseNode.SelectSingleNode(lRequest);
            if(lSeqNode == null)
            {
                lSeqNode = CreateSequenceNode(BaseNode, _tag);
            }
            return lSeqNode;
        }
        /// <summary>
        /// Numbers and dates use the invariant culture so the text does not depend on the machine
        /// locale; strings lose characters that XML does not allow.
        /// </summary>
        private string ValueToStr<T>(T _val)
        {
            if (_val == null)
            {
                return "";
            }
            if(typeof(T) == typeof(string))
            {
                string str = (string)(object)_val;
                return CleanInvalidXmlChars(str);
            }
            if (typeof(T) == typeof(double))
            {
                return Convert.ToString(_val, CultureInfo.InvariantCulture);
            }
            if (typeof(T) == typeof(int))
            {
                return Convert.ToString(_val, CultureInfo.InvariantCulture);
            }
            if (typeof(T) == typeof(DateTime))
            {
                return Convert.ToString(_val, CultureInfo.InvariantCulture);
            }
            if(typeof(T) == typeof(TagType))
            {
                return XmlDicomCommon.TagToStr(_val as TagType);
            }
            // Any other value is written as invariant text, the values of an array joined by a
            // backslash as in DICOM, so Get<T> still returns what it read.
            if (_val is System.Collections.IEnumerable values)
            {
                return string.Join("\\", values.Cast<object>().Select(value => Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
            return Convert.ToString(_val, CultureInfo.InvariantCulture);
        }
        private string CleanInvalidXmlChars(string text)
        {
            // Strips characters that are not allowed in XML 1.0, so a string read from a file
            // cannot make the record invalid.
            // Characters above U+FFFF are kept as whole surrogate pairs; a lone surrogate is stripped.
            string re = @"[^\x09\x0A\x0D\x20-\uD7FF\uE000-\uFFFD\uD800-\uDFFF]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]";
            return Regex.Replace(text, re, "");
        }
    }
}
