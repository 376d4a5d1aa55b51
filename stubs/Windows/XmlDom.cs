// Stand-in for the Windows Runtime XML DOM (Windows.Data.Xml.Dom) that toast content is written
// in. It keeps a real System.Xml document; only the members the tray's toaster calls are here.
using System.Xml;

namespace Windows.Data.Xml.Dom
{
    public interface IXmlNode
    {
        /// <summary>Null for the document itself.</summary>
        XmlDocument OwnerDocument { get; }
        XmlNamedNodeMap Attributes { get; }
        object NodeValue { get; set; }
        IXmlNode AppendChild(IXmlNode newChild);
    }

    /// <summary>
    /// Common part of the nodes below: a wrapper around one System.Xml node.
    /// </summary>
    public abstract class XmlDomNode : IXmlNode
    {
        internal XmlDomNode(XmlNode node, XmlDocument owner)
        {
            Node = node;
            OwnerDocument = owner;
        }

        internal XmlNode Node { get; }

        public XmlDocument OwnerDocument { get; }

        public XmlNamedNodeMap Attributes => Node.Attributes == null ? null : new XmlNamedNodeMap(Node.Attributes, OwnerDocument);

        public object NodeValue
        {
            get => Node.Value;
            set => Node.Value = value?.ToString();
        }

        public IXmlNode AppendChild(IXmlNode newChild)
        {
            Node.AppendChild(((XmlDomNode)newChild).Node);
            return newChild;
        }

        internal static IXmlNode Wrap(XmlNode node, XmlDocument owner)
        {
            if (node == null)
                return null;
            return node is System.Xml.XmlElement element ? new XmlElement(element, owner) : (IXmlNode)new XmlLeaf(node, owner);
        }

        /// <summary>Text and attribute nodes.</summary>
        private sealed class XmlLeaf : XmlDomNode
        {
            public XmlLeaf(XmlNode node, XmlDocument owner) : base(node, owner)
            {
            }
        }
    }

    public sealed class XmlDocument : XmlDomNode
    {
        public XmlDocument() : base(new System.Xml.XmlDocument(), null)
        {
        }

        private System.Xml.XmlDocument Document => (System.Xml.XmlDocument)Node;

        public XmlElement CreateElement(string tagName) => new XmlElement(Document.CreateElement(tagName), this);

        /// <summary>
        /// The Windows Runtime returns an XmlText here, but this stub returns a plain IXmlNode
        /// wrapper.
        /// </summary>
        public IXmlNode CreateTextNode(string data) => Wrap(Document.CreateTextNode(data), this);

        public XmlNodeList GetElementsByTagName(string tagName) => new XmlNodeList(Document.GetElementsByTagName(tagName), this);

        /// <summary>
        /// This is internal in this stub, but public on the Windows Runtime XmlDocument, so code
        /// outside this assembly cannot load markup into a document.
        /// </summary>
        internal void LoadXml(string xml) => Document.LoadXml(xml);
    }

    public sealed class XmlElement : XmlDomNode
    {
        internal XmlElement(System.Xml.XmlElement element, XmlDocument owner) : base(element, owner)
        {
        }

        public void SetAttribute(string attributeName, string attributeValue) => ((System.Xml.XmlElement)Node).SetAttribute(attributeName, attributeValue);
    }

    public sealed class XmlNodeList
    {
        private readonly System.Xml.XmlNodeList list;
        private readonly XmlDocument owner;

        internal XmlNodeList(System.Xml.XmlNodeList list, XmlDocument owner)
        {
            this.list = list;
            this.owner = owner;
        }

        public int Length => list.Count;

        public IXmlNode this[int index] => XmlDomNode.Wrap(list[index], owner);
    }

    public sealed class XmlNamedNodeMap
    {
        private readonly XmlAttributeCollection attributes;
        private readonly XmlDocument owner;

        internal XmlNamedNodeMap(XmlAttributeCollection attributes, XmlDocument owner)
        {
            this.attributes = attributes;
            this.owner = owner;
        }

        public IXmlNode GetNamedItem(string name) => XmlDomNode.Wrap(attributes.GetNamedItem(name), owner);
    }
}
