// Stand-in for the Catapult host's TELTATRO.XmlKit: XmlNode helpers over System.Xml.
using System.Linq;
using System.Xml;

namespace TELTATRO.XmlKit
{
    public enum InsertWhere
    {
        After
    }

    public static class XmlNodeExtensions
    {
        public static XmlNode AddChild(this XmlNode self, string name)
        {
            return self.AppendChild(self.OwnerDocument.CreateElement(name, self.NamespaceURI));
        }

        public static void AddClass(this XmlNode self, string cls)
        {
            var element = (XmlElement)self;
            var classes = element.GetAttribute("class").Split(' ').Where(c => c.Length > 0).ToList();
            classes.Add(cls);
            element.SetAttribute("class", string.Join(" ", classes.Distinct()));
        }

        public static void Insert(this XmlNode self, InsertWhere where, XmlNode node)
        {
            self.ParentNode.InsertAfter(node, self);
        }

        public static XmlNode LookupAncestor(this XmlNode self, string name)
        {
            for (var node = self.ParentNode; node is XmlElement; node = node.ParentNode)
            {
                if (node.LocalName == name)
                {
                    return node;
                }
            }

            return null;
        }

        public static int GetChildIndex(this XmlNode self) => XmlNodeWrapper.GetChildIndex(self);
    }

    public static class XmlNodeWrapper
    {
        public static int GetChildIndex(XmlNode node)
        {
            return node.ParentNode == null ? -1 : node.ParentNode.ChildNodes.Cast<XmlNode>().ToList().IndexOf(node);
        }
    }

    public static class XmlDocumentWrapper
    {
        public static XmlElement CreateElement(XmlDocument doc, string name, string ns) => doc.CreateElement(name, ns);
    }
}
