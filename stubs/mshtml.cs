// Stand-in for Internet Explorer's HTML interop (namespace mshtml), which can't be had here: the
// interfaces and classes the plug-in uses, with the members it calls. The renderer is not rebuilt:
// HTMLDocumentClass is a document made from HTML text, parsed by HtmlAgilityPack. It loads no
// frames, and what needs a script engine or a layout throws NotSupportedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;

namespace mshtml
{
    public interface IHTMLDocument2
    {
        IHTMLElementCollection all { get; }
        IHTMLElement body { get; }
        string url { get; }
        FramesCollection frames { get; }
        IHTMLWindow2 parentWindow { get; }
        IHTMLElement elementFromPoint(int x, int y);
        void close();
    }

    public interface IHTMLElement
    {
        string tagName { get; }
        string id { get; }
        IHTMLElement parentElement { get; }
        object children { get; }
        object getAttribute(string strAttributeName, int lFlags = 0);
        void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1);
        string innerHTML { get; set; }
        string outerHTML { get; set; }
        string innerText { get; set; }
        string outerText { get; set; }
        void click();
    }

    public interface IHTMLElement2
    {
    }

    public interface IHTMLDOMNode
    {
        IHTMLDOMNode parentNode { get; }
        IHTMLDOMNode removeChild(IHTMLDOMNode oldChild);
    }

    public interface IHTMLElementCollection : IEnumerable
    {
        int length { get; }
        object item(object name, object index);
    }

    public interface IHTMLWindow2
    {
        IHTMLDocument2 document { get; }
        object execScript(string code, string language = "JScript");
        void close();
    }

    public interface IHTMLFrameBase
    {
        string name { get; }
        string src { get; }
    }

    /// <summary>
    /// The frames of a document: none, since the stand-in loads no frames.
    /// </summary>
    public class FramesCollection
    {
        public int length => 0;

        public object item(ref object pvarIndex)
        {
            throw new ArgumentOutOfRangeException(nameof(pvarIndex), "The stand-in document loads no frames.");
        }
    }

    public class HTMLWindow2Class : IHTMLWindow2
    {
        internal HTMLWindow2Class(IHTMLDocument2 document)
        {
            this.document = document;
        }

        public IHTMLDocument2 document { get; }

        /// <summary>
        /// The frame or iframe element that holds this window; null for a page's own window.
        /// </summary>
        public IHTMLFrameBase frameElement => null;

        public object execScript(string code, string language = "JScript")
        {
            throw new NotSupportedException("The stand-in document has no script engine.");
        }

        /// <summary>
        /// Does nothing in this stub; in Internet Explorer, close on a window closes that window.
        /// </summary>
        public void close()
        {
        }
    }

    public class HTMLDocumentClass : IHTMLDocument2
    {
        internal readonly HtmlDocument Html = new HtmlDocument();
        private readonly Dictionary<HtmlNode, HTMLGenericElementClass> elements = new Dictionary<HtmlNode, HTMLGenericElementClass>();

        public HTMLDocumentClass(string htmlText, string url = "about:blank")
        {
            Html.LoadHtml(htmlText);
            this.url = url;
            parentWindow = new HTMLWindow2Class(this);
        }

        public string url { get; }
        public IHTMLWindow2 parentWindow { get; }
        public FramesCollection frames { get; } = new FramesCollection();

        public IHTMLElementCollection all => new ElementCollection(Html.DocumentNode.Descendants().Select(Element));
        public IHTMLElement body => Element(Html.DocumentNode.Descendants("body").FirstOrDefault());
        public IHTMLElement documentElement => Element(Html.DocumentNode.Descendants("html").FirstOrDefault());

        public IHTMLElement elementFromPoint(int x, int y)
        {
            throw new NotSupportedException("The stand-in document has no layout.");
        }

        /// <summary>
        /// Does nothing in this stub; in Internet Explorer, close ends the output stream that
        /// document.open began.
        /// </summary>
        public void close()
        {
        }

        /// <summary>
        /// The one wrapper of an element node, so that the same node always gives the same object;
        /// null for a node that is no element.
        /// </summary>
        internal HTMLGenericElementClass Element(HtmlNode node)
        {
            if (node == null || node.NodeType != HtmlNodeType.Element)
                return null;
            if (!elements.TryGetValue(node, out HTMLGenericElementClass element))
            {
                element = node.Name == "iframe" ? new HTMLIFrameClass(this, node) : new HTMLGenericElementClass(this, node);
                elements.Add(node, element);
            }
            return element;
        }

        private class ElementCollection : IHTMLElementCollection
        {
            private readonly List<IHTMLElement> items;

            public ElementCollection(IEnumerable<IHTMLElement> items)
            {
                this.items = items.Where(e => e != null).ToList();
            }

            public int length => items.Count;

            /// <summary>
            /// The index argument is ignored and name is cast to int, so a string name throws
            /// InvalidCastException. In Internet Explorer, a string name picks elements by id or
            /// name.
            /// </summary>
            public object item(object name, object index)
            {
                return items[(int)name];
            }

            public IEnumerator GetEnumerator()
            {
                return items.GetEnumerator();
            }
        }

        internal IHTMLElementCollection Children(HtmlNode node)
        {
            return new ElementCollection(node.ChildNodes.Select(Element));
        }
    }

    /// <summary>
    /// An element of the stand-in document, whatever its tag.
    /// </summary>
    public class HTMLGenericElementClass : IHTMLElement, IHTMLElement2, IHTMLDOMNode
    {
        private readonly HTMLDocumentClass document;
        private readonly HtmlNode node;

        internal HTMLGenericElementClass(HTMLDocumentClass document, HtmlNode node)
        {
            this.document = document;
            this.node = node;
        }

        /// <summary>
        /// Upper case, as Internet Explorer gives it.
        /// </summary>
        public string tagName => node.Name.ToUpperInvariant();
        public string id => node.GetAttributeValue("id", "");
        public IHTMLElement parentElement => document.Element(node.ParentNode);
        public IHTMLDOMNode parentNode => document.Element(node.ParentNode);
        public object children => document.Children(node);

        /// <summary>
        /// The attribute's value, or null where the element has no such attribute.
        /// </summary>
        public object getAttribute(string strAttributeName, int lFlags = 0)
        {
            // lFlags is ignored and the name is lower-cased. In Internet Explorer, lFlags chooses
            // case sensitivity and how the value is returned.
            return node.Attributes[strAttributeName.ToLowerInvariant()]?.DeEntitizeValue;
        }

        public void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1)
        {
            node.SetAttributeValue(strAttributeName.ToLowerInvariant(), Convert.ToString(AttributeValue));
        }

        public string innerHTML
        {
            get => node.InnerHtml;
            set => node.InnerHtml = value;
        }

        public string outerHTML
        {
            get => node.OuterHtml;
            set
            {
                HtmlNode parsed = document.Html.CreateElement("div");
                parsed.InnerHtml = value;
                foreach (HtmlNode child in parsed.ChildNodes.ToList())
                    node.ParentNode.InsertBefore(child, node);
                node.Remove();
            }
        }

        public string innerText
        {
            get => HtmlEntity.DeEntitize(node.InnerText);
            set
            {
                node.RemoveAllChildren();
                node.AppendChild(TextNode(value));
            }
        }

        public string outerText
        {
            get => innerText;
            set => node.ParentNode.ReplaceChild(TextNode(value), node);
        }

        private HtmlNode TextNode(string text)
        {
            return document.Html.CreateTextNode(HtmlDocument.HtmlEncode(text));
        }

        public void click()
        {
            throw new NotSupportedException("The stand-in document has no script engine to click with.");
        }

        /// <summary>
        /// Removes the given node wherever it sits. Internet Explorer throws when oldChild is not a
        /// child of this element.
        /// </summary>
        public IHTMLDOMNode removeChild(IHTMLDOMNode oldChild)
        {
            ((HTMLGenericElementClass)oldChild).node.Remove();
            return oldChild;
        }
    }

    public class HTMLIFrameClass : HTMLGenericElementClass
    {
        internal HTMLIFrameClass(HTMLDocumentClass document, HtmlNode node) : base(document, node)
        {
        }

        public string name => (string)getAttribute("name") ?? "";
        public string src => (string)getAttribute("src") ?? "";

        public IHTMLWindow2 contentWindow
        {
            get { throw new NotSupportedException("The stand-in document loads no frames."); }
        }
    }
}
