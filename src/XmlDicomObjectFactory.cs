/*
 * Creates XmlDicomObject instances from data sources of type "xml stream" by parsing their XML
 * string. Other sources, and text that does not parse, give null.
 */
using Log;
using System.Xml;

namespace Pop
{
    public class XmlDicomObjectFactory : IObjectFactory
    {
        public XmlDicomObjectFactory()
        {
        }
        public IObject CreateObject(IDataSource _source)
        {
            // Only sources typed "xml stream" are handled; null or other types give null.
            if(_source == null || _source.SourceType != "xml stream")
            {
                return null;
            }
            var doc = CreateDocument(_source.XmlString);
            return CreateXmlDicomObject(doc, _source, _source.ObjectID);
        }
        private XmlDocument CreateDocument(string _xml_string)
        {
            if(_xml_string == null)
            {
                return null;
            }
            var doc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced in the text are not fetched.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(_xml_string);
            }
            catch(XmlException e)
            {
                LogManager.GetLogger().Error(e);
                return null;
            }
            return doc;
        }
        private IObject CreateXmlDicomObject(XmlDocument _document, IDataSource _source, long? _object_id)
        {
            if(_document == null)
            {
                return null;
            }
            return new XmlDicomObject(_document, _source, _object_id);
        }
    }
}
