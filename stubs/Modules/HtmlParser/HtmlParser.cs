// Stand-in for the InShop engine: its HTML parser (Modules.HtmlParser), handing on to HtmlAgilityPack
// for parsing, XPath selection, DOM edits and the source out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Agility = HtmlAgilityPack;

namespace Quaretix.InShop.Modules.HtmlParser
{
    public static class HtmlController { }
}

namespace Quaretix.InShop.Modules.HtmlParser.HtmlDoc
{
    public enum HtmlTagTypeEnum { HTML, VoidTag }

    public class Attribute
    {
        public Attribute(string name, string value, bool encode) { Name = name; Value = value; }
        public string Name { get; private set; }
        public string Value { get; private set; }
    }

    /// <summary>The attributes of a tag.</summary>
    public class AttributeList
    {
        readonly Agility.HtmlNode _Node;
        internal AttributeList(Agility.HtmlNode node) { _Node = node; }
        public void Add(string name, Attribute attribute) { _Node.SetAttributeValue(name, attribute.Value); }
        public void Remove(string name) { _Node.Attributes.Remove(name); }
        public int Count { get { return _Node.Attributes.Count; } }
    }

    public class HtmlTag
    {
        internal Agility.HtmlNode Node;

        internal HtmlTag(Agility.HtmlNode node) { Node = node; }

        public HtmlTag(string name, HtmlTagTypeEnum type) { Node = Agility.HtmlNode.CreateNode("<" + name + ">" + (type == HtmlTagTypeEnum.VoidTag ? "" : "</" + name + ">")); }

        public string name { get { return Node.Name; } }
        public AttributeList attributes { get { return new AttributeList(Node); } }
        public HtmlTag ParentTag { get { return Node.ParentNode == null ? null : new HtmlTag(Node.ParentNode); } }
        public NodeList ChildNodes { get { return new NodeList(Node); } }
        public string innerHtml { get { return Node.InnerHtml; } set { Node.InnerHtml = value; } }

        /// <summary>The tag's source; setting it replaces the tag by the parsed source.</summary>
        public string outerHtml
        {
            get { return Node.OuterHtml; }
            set
            {
                Agility.HtmlNode n = Agility.HtmlNode.CreateNode(value);
                if (Node.ParentNode != null) Node.ParentNode.ReplaceChild(n, Node);
                Node = n;
            }
        }

        public string getAttribute(string attribute) { return Node.GetAttributeValue(attribute, string.Empty); }
        public bool hasAttribute(string attribute) { return Node.Attributes.Contains(attribute); }
        public void setAttribute(string attribute, string value) { Node.SetAttributeValue(attribute, value); }
        public void AddChildTag(HtmlTag tag) { Node.AppendChild(tag.Node); }
        public void InsertRawTextBeforeTag(string text, HtmlTag tag) { Node.InsertBefore(Node.OwnerDocument.CreateTextNode(text), tag.Node); }

        /// <summary>The child nodes; clearing the list removes them from the tag.</summary>
        public class NodeList : List<Agility.HtmlNode>
        {
            readonly Agility.HtmlNode _Owner;
            public NodeList(Agility.HtmlNode owner) : base(owner.ChildNodes) { _Owner = owner; }
            public new void Clear() { _Owner.RemoveAllChildren(); base.Clear(); }
        }
    }

    public class HtmlTagList : List<HtmlTag>
    {
        public HtmlTagList(IEnumerable<HtmlTag> tags) : base(tags) { }
    }

    public class HtmlDocument
    {
        internal readonly Agility.HtmlDocument Document;

        internal HtmlDocument(Agility.HtmlDocument document) { Document = document; }

        /// <summary>The tags of the given names, in document order.</summary>
        public HtmlTagList SelectTags(params string[] names)
        {
            return new HtmlTagList(Document.DocumentNode.Descendants()
                .Where(n => n.NodeType == Agility.HtmlNodeType.Element && names.Any(x => x.Equals(n.Name, StringComparison.OrdinalIgnoreCase)))
                .Select(n => new HtmlTag(n)).ToList());
        }

        /// <summary>The first tag found by an XPath expression (relative ones anywhere in the document).</summary>
        public HtmlTag SelectSingleTag(string xpath)
        {
            Agility.HtmlNode n = Document.DocumentNode.SelectSingleNode(xpath.StartsWith("/") ? xpath : "//" + xpath);
            return n == null ? null : new HtmlTag(n);
        }

        public string getSource(bool onlyBody)
        {
            Agility.HtmlNode body = onlyBody ? Document.DocumentNode.SelectSingleNode("//body") : null;
            return body != null ? body.InnerHtml : Document.DocumentNode.OuterHtml;
        }
    }
}

namespace Quaretix.InShop.Modules.HtmlParser.Parser
{
    using Quaretix.InShop.Modules.HtmlParser.HtmlDoc;

    public class HtmlParser
    {
        public bool PreserveWhiteSpace { get; set; }

        public HtmlDocument parse(string source)
        {
            Agility.HtmlDocument d = new Agility.HtmlDocument { OptionOutputOriginalCase = true, OptionWriteEmptyNodes = true };
            d.LoadHtml(source ?? string.Empty);
            return new HtmlDocument(d);
        }

        /// <summary>The URLs of a srcset attribute ("a.png 1x, b.png 2x").</summary>
        public static List<string> GetSrcSetUrls(string srcset)
        {
            return (srcset ?? string.Empty).Split(',').Select(s => Regex.Split(s.Trim(), @"\s+")[0]).Where(s => s.Length > 0).ToList();
        }
    }
}
