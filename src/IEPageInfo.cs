/*
 * Collects page data from the shared embedded IE browser into workflow variables: full HTML, URL,
 * title, image sources and link targets, each filled only when its variable name is set. GetHtml
 * joins the outer HTML of the root HTML elements of the top document, then walks nested frames
 * depth-first through AppendFrameHtml, which appends to the same string passed by reference. Image
 * and link lists go through FillUrl with the page's absolute URI before being stored. Both Execute
 * and ShowConfig call IELoad.Create before anything else.
 */
using System;
using System.Collections.Generic;
using litcore.iecef;
using litsdk;
using SHDocVw;
using mshtml;
using System.Windows.Forms;

namespace pelnerio
{
    [ActivityInfo(Name = "页面信息", Author = "jalvalia", IsFront = false, IsWinForm = true, RefFile = "Interop.SHDocVw.dll,Microsoft.mshtml.dll",Index = 35)]
    public class IEPageInfo : PageInfo
    {
        public override void Execute(ActivityContext context)
        {
            
            IELoad.Create();
            WebBrowser browser = IELoad.wb;
            if (!string.IsNullOrEmpty(HtmlVarName))
            {
                // Body markup is read first as a fallback: if GetHtml throws anywhere, including
                // while walking frames, the empty catch discards the exception and this body-only
                // HTML is stored instead.
                string str = browser.Document.Body.OuterHtml;
                try
                {
                    str = GetHtml(browser);
                }
                catch
                {

                }
                context.SetVarStr(HtmlVarName, str);
            }
            if (!string.IsNullOrEmpty(UrlVarName))
            {
                context.SetVarStr(UrlVarName, browser.Url.AbsoluteUri);
            }
            if (!string.IsNullOrEmpty(TitleVarName))
            {
                context.SetVarStr(TitleVarName, browser.Document.Title);
            }
            if (!string.IsNullOrEmpty(ImagesVarName))
            {
                List<string> images = new List<string>();
                foreach (HtmlElement element in browser.Document.Images)
                {
                    string attribute = element.GetAttribute("src");
                    // Images with an empty or missing src are skipped, while links below are added
                    // unfiltered, so empty hrefs also reach FillUrl.
                    if (!string.IsNullOrEmpty(attribute))
                    {
                        images.Add(attribute);
                    }
                }
                // FillUrl's returned list replaces the collected one, using the current page URI
                // as its base.
                images = FillUrl(images, browser.Url.AbsoluteUri);
                context.SetVarList(ImagesVarName, images);
            }
            if (!string.IsNullOrEmpty(HrefsVarName))
            {
                List<string> hrefs = new List<string>();
                foreach (HtmlElement element in browser.Document.Links)
                {
                    string attribute = element.GetAttribute("href");
                    hrefs.Add(attribute);
                }
                hrefs = FillUrl(hrefs, browser.Url.AbsoluteUri);
                context.SetVarList(HrefsVarName, hrefs);
            }
            litsdk.API.WriteLog("击方式：选中浏览器窗口->点击工具条～元素资源管理器->点击浏览器元素获取信息");
        }

        public override void ShowConfig()
        {
            IELoad.Create();
            base.ShowConfig();
        }
        public static string GetHtml(WebBrowser browser)
        {
            HtmlElementCollection elementsByTagName = browser.Document.GetElementsByTagName("HTML");
            string html = string.Empty;
            foreach (HtmlElement element in elementsByTagName)
            {
                // Only elements without a parent are kept, so each document adds its root HTML
                // element once; nested matches are skipped.
                if (element.Parent == null)
                {
                    html += element.OuterHtml;
                }
            }
            // Markup is concatenated with no separator, e.g. a page with one iframe yields the top
            // page's HTML followed directly by the iframe's HTML.
            foreach (HtmlWindow x in browser.Document.Window.Frames)
            {
                AppendFrameHtml(x, ref html);
            }
            return html;
        }

        /// <summary>
        /// Pre-order recursion: a frame's own HTML is appended before that of its child frames, at
        /// any nesting depth.
        /// </summary>
        private static void AppendFrameHtml(HtmlWindow window, ref string doc)
        {
            foreach (HtmlElement element in window.Document.GetElementsByTagName("HTML"))
            {
                if (element.Parent == null)
                {
                    doc += element.OuterHtml;
                }
            }
            foreach (HtmlWindow x in window.Document.Window.Frames)
            {
                AppendFrameHtml(x, ref doc);
            }
        }
        public override ActivityGroup Group
        {
            get { return ActivityGroup.IE浏览器; }
        }
    }
}
