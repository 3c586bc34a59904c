/*
 * Scrolls the page in the shared IE browser control held by IELoad.wb, according to the configured
 * ScrollType. TOP and BOTTOM use the managed HtmlWindow.ScrollTo. X and Y run window.scrollBy as
 * JavaScript through the mshtml parent window, with an amount read from ScrollBy after variable
 * replacement.
 */
using litsdk;
using mshtml;
using SHDocVw;
using System.Drawing;
using System.Windows.Forms;
using litcore.iecef;

namespace pelnerio
{
    [ActivityInfo(Name = "滚动条移动", IsFront = false, IsWinForm = true, RefFile = "Interop.SHDocVw.dll,Microsoft.mshtml.dll", Index = 55)]
    public class IEScroll : Scroll
    {
        static IEScroll CURRENT;

        public override void ShowConfig()
        {
            IELoad.Create();
            base.ShowConfig();
        }

        public override ActivityGroup Group => ActivityGroup.IE浏览器;

        /// <summary>
        /// The shared browser comes from IELoad.wb, so a page must already be loaded there.
        /// </summary>
        public override void Execute(ActivityContext context)
        {
            IELoad.Create();

            WebBrowser webBrowser = IELoad.wb;

            switch (ScrollType)
            {
                case litcore.ictype.ScrollType.BOTTOM:
                    HtmlWindow window = webBrowser.Document.Window;
                    Rectangle scrollRectangle = webBrowser.Document.Body.ScrollRectangle;
                    // BOTTOM targets y equal to the body's full scroll height, and the browser
                    // stops at the lowest position it can reach.
                    window.ScrollTo(0, scrollRectangle.Height);
                    API.WriteLog.Invoke("BOTTOM");
                    break;
                case litcore.ictype.ScrollType.TOP:
                    webBrowser.Document.Window.ScrollTo(0, 0);
                    API.WriteLog.Invoke("TOP");
                    break;
                case litcore.ictype.ScrollType.Y:
                case litcore.ictype.ScrollType.X:
                    {
                        var by = context.ReplaceVar(this.ScrollBy);
                        int will;
                        // A value that does not parse as an integer throws before any scrolling or
                        // logging takes place.
                        if (int.TryParse(by, out will))
                        {
                            if (this.ScrollType == litcore.ictype.ScrollType.Y)
                            {
                                // Y amounts are negated, so "100" runs window.scrollBy(0,-100) and
                                // moves the page up. For X, "100" runs window.scrollBy(100,0) and
                                // moves it right.
                                will = -will;
                            }
                            // The script runs through the ActiveX document's parentWindow rather
                            // than through the managed HtmlDocument.
                            IHTMLDocument2 windowObj = (((InternetExplorer)webBrowser.ActiveXInstance).Document as IHTMLDocument2);
                            string script = this.ScrollType == litcore.ictype.ScrollType.X ? $"window.scrollBy({will},0)" : $"window.scrollBy(0,{will})";
                            windowObj.parentWindow.execScript(script, "JavaScript");
                        }
                        else
                        {
                            throw new System.Exception("无法转换为整数: " + by);

                        }

                        // The log shows the text as it was entered, not the negated Y amount.
                        if (this.ScrollType == litcore.ictype.ScrollType.X)
                        {
                            API.WriteLog.Invoke("移动X坐标:" + by + " 像素");
                        }
                        else
                        {
                            API.WriteLog.Invoke("移动Y坐标的基准对象不是滚动条" + by + " 像素");
                        }
                        break;
                    }
            }
        }
    }
}
