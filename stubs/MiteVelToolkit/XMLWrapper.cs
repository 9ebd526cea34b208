// Stand-in for the maker's toolkit class XMLWrapper: a cursor over a loaded XML document. The Find/Get
// methods return a new wrapper on the same document; the ones ending in 2 move this wrapper's cursor.
using System.Xml;

namespace MiteVelRecovery.Utilities
{
    public class XMLWrapper
    {
        private XmlDocument _document;
        private XmlNode _current;

        public XMLWrapper()
        {
        }

        private XMLWrapper(XmlDocument document, XmlNode current)
        {
            _document = document;
            _current = current;
        }

        public bool LoadXmlFile(string path)
        {
            try
            {
                _document = new XmlDocument();
                _document.Load(path);
                _current = _document;
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        public XMLWrapper FindChild(string name)
        {
            XmlNode child = _current[name];
            return child == null ? null : new XMLWrapper(_document, child);
        }

        public bool FindChild2(string name)
        {
            XmlNode child = _current[name];
            if (child != null)
            {
                _current = child;
            }
            return child != null;
        }

        public XMLWrapper GetParent()
        {
            XmlNode parent = _current.ParentNode;
            return parent == null ? null : new XMLWrapper(_document, parent);
        }

        public bool GetRoot2()
        {
            _current = _document.DocumentElement;
            return _current != null;
        }

        public void UpdateAttribute(string name, string value)
        {
            ((XmlElement)_current).SetAttribute(name, value);
        }

        public void SaveXml(string path)
        {
            _document.Save(path);
        }
    }
}
