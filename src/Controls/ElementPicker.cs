using System;
using System.Drawing;
using System.Windows.Forms;
using mshtml;
using litsdk;

namespace pelnerio.Controls
{
    /// <summary>
    /// Element picker of the browser panel: gives the path of the element under the mouse, in the
    /// form IEXPath.GetHTMLElementsByXPath reads.
    /// </summary>
    internal class ElementPicker
    {
        private readonly WebBrowser _browser;

        private string _lastXPath;

        internal ElementPicker(WebBrowser browser)
        {
            this._browser = browser;
        }

        /// <summary>
        /// Called on each timer tick while unlocked. The receiver only hears of a path when it
        /// differs from the last one.
        /// </summary>
        internal void PickUnderMouse(Action<string> receiver)
        {
            string xpath = this.GetXPathUnderMouse();
            if (xpath != this._lastXPath)
            {
                this._lastXPath = xpath;
                receiver(xpath);
            }
        }

        /// <summary>
        /// Called when a right-click locks the picker: the element right-clicked is picked.
        /// </summary>
        internal void PickOnLock()
        {
            API.SetXPath(this.GetXPathUnderMouse());
        }

        private string GetXPathUnderMouse()
        {
            Point point = this._browser.PointToClient(Control.MousePosition);
            IHTMLDocument2 document = this._browser.Document.DomDocument as IHTMLDocument2;
            return GetXPath(document.elementFromPoint(point.X, point.Y));
        }

        /// <summary>
        /// Builds a path such as /html/body/div[2]/a[1]: each tag below body with its 1-based
        /// position among same-tag siblings.
        /// </summary>
        private static string GetXPath(IHTMLElement element)
        {
            string xpath = "";
            for (; element != null; element = element.parentElement)
            {
                string step = element.tagName.ToLower();
                if (step != "html" && step != "body")
                {
                    int position = 1;
                    foreach (IHTMLElement sibling in element.parentElement.children as IHTMLElementCollection)
                    {
                        if (sibling == element)
                            break;
                        if (sibling.tagName == element.tagName)
                            position++;
                    }
                    step += "[" + position + "]";
                }
                xpath = "/" + step + xpath;
            }
            return xpath;
        }
    }
}
