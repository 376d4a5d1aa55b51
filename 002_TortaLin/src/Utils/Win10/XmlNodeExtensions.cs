/*
 * Helpers for building toast XML. AddElement creates a child element, sets attributes given as
 * name/value pairs and appends it; SetText appends a text node to a node.
 */
using System;
using Windows.Data.Xml.Dom;

namespace TortaLin.Utils.Win10
{
    internal static class XmlNodeExtensions
    {
        public static XmlElement AddElement(this IXmlNode parent, string tagName, params string[] attributeList)
        {
            // Attributes come in pairs, e.g. ("id", "1", "src", path) sets id=1 and src=path. An
            // odd count throws before anything is created.
            if (attributeList.Length % 2 != 0)
                throw new ArgumentException("An attribute must contain of a key/value pair", nameof(attributeList));

            // A document has no owner document, so for the document itself the parent is used as
            // the document. This is how the root toast element gets added.
            var docFragment = parent.OwnerDocument ?? parent as XmlDocument;
            var element = docFragment.CreateElement(tagName);
            for (int index = 0; index < attributeList.Length; index += 2)
                element.SetAttribute(attributeList[index], attributeList[index + 1]);
            parent.AppendChild(element);
            return element;
        }

        public static void SetText(this IXmlNode node, string text)
        {
            // Uses the node's owner document, so the node must already belong to one.
            node.AppendChild(node.OwnerDocument.CreateTextNode(text));
        }
    }
}
