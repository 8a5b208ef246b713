// Stand-in for Interop.MSXML2, the interop assembly of MSXML 6, a Windows COM server that can't be
// had here. It holds only the members XMLTransformer calls and does their work on System.Xml.
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace MSXML2
{
    public interface IXMLDOMParseError
    {
        int errorCode { get; }
        string reason { get; }
    }

    public interface IXMLDOMNodeList
    {
        int length { get; }
        IXMLDOMNode nextNode();
    }

    public interface IXMLDOMNode
    {
        IXMLDOMNodeList selectNodes(string queryString);
        string transformNode(IXMLDOMNode stylesheet);
    }

    public interface DOMDocument60 : IXMLDOMNode
    {
        bool async { get; set; }
        IXMLDOMParseError parseError { get; }
        bool load(object xmlSource);
        IXMLDOMNodeList getElementsByTagName(string tagName);
    }

    public class XMLDOMNode : IXMLDOMNode
    {
        internal XmlNode node;

        internal XMLDOMNode(XmlNode node)
        {
            this.node = node;
        }

        public IXMLDOMNodeList selectNodes(string queryString)
        {
            return new XMLDOMNodeList(node.SelectNodes(queryString));
        }

        public string transformNode(IXMLDOMNode stylesheet)
        {
            XslCompiledTransform xslt = new XslCompiledTransform();
            xslt.Load(((XMLDOMNode)stylesheet).node);
            using (MemoryStream ms = new MemoryStream())
            {
                xslt.Transform(node, null, ms);
                ms.Position = 0;
                using (StreamReader reader = new StreamReader(ms))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }

    public class XMLDOMNodeList : IXMLDOMNodeList
    {
        private XmlNodeList list;
        private int next;

        internal XMLDOMNodeList(XmlNodeList list)
        {
            this.list = list;
        }

        public int length
        {
            get { return list.Count; }
        }

        public IXMLDOMNode nextNode()
        {
            return next < list.Count ? new XMLDOMNode(list[next++]) : null;
        }
    }

    public class XMLDOMParseError : IXMLDOMParseError
    {
        public int errorCode { get; internal set; }
        public string reason { get; internal set; }
    }

    public class DOMDocument60Class : XMLDOMNode, DOMDocument60
    {
        private XMLDOMParseError error = new XMLDOMParseError();

        public DOMDocument60Class() : base(new XmlDocument())
        {
        }

        /// <summary>
        /// The value is stored but ignored: load here always reads synchronously, while MSXML with
        /// async set to true returns before the document is loaded.
        /// </summary>
        public bool async { get; set; }

        public IXMLDOMParseError parseError
        {
            get { return error; }
        }

        /// <summary>
        /// Only a path or URL string is handled here, through Convert.ToString, while MSXML's load
        /// also accepts streams and DOM objects.
        /// </summary>
        public bool load(object xmlSource)
        {
            error = new XMLDOMParseError();
            try
            {
                ((XmlDocument)node).Load(Convert.ToString(xmlSource));
                return true;
            }
            catch (Exception ex)
            {
                node = new XmlDocument();
                error.errorCode = ex.HResult;
                error.reason = ex.Message;
                return false;
            }
        }

        public IXMLDOMNodeList getElementsByTagName(string tagName)
        {
            return new XMLDOMNodeList(((XmlDocument)node).GetElementsByTagName(tagName));
        }
    }
}
