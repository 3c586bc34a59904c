/*
 * Checks whether any element matches one or more XPath expressions in the shared IE browser's
 * page, optionally inside a named frame, and returns that as the activity result. Execute creates
 * the browser if needed, resolves the document, expands variables in the path text and logs either
 * no match or the match count; any exception is logged and yields false.
 */
using System;
using System.Windows.Forms;
using SHDocVw;
using mshtml;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using litsdk;
using pelnerio.Properties;
using System.Web;
using System.Diagnostics;



namespace pelnerio
{
    [ActivityInfo(Name = "元素存在", IsFront = false, IsWinForm = true, RefFile = "Interop.SHDocVw.dll,Microsoft.mshtml.dll", Index = 20)]
    public class IEExist : litcore.iecef.Exist
    {
        public override bool Execute(litsdk.ActivityContext context)
        {
            IELoad.Create();
            WebBrowser webBrowser = IELoad.wb;
            try
            {
                InternetExplorer ie = (InternetExplorer)webBrowser.ActiveXInstance;
                IHTMLDocument2 htmldocument;
                // A frame is searched from the WinForms document's DOM; without a frame name the
                // top-level COM document is used.
                if (!string.IsNullOrEmpty(FrameName))
                {
                    htmldocument = IEXPath.FindFrame(base.FrameName, webBrowser.Document.DomDocument as IHTMLDocument2);
                }
                else
                {
                    htmldocument = ie.Document as IHTMLDocument2;
                }
                if (htmldocument == null)
                {
                    // Thrown here and caught below, so a missing frame is logged and returns
                    // false.
                    throw new Exception(Resources.IEExist_Execute_没有找到Frame + FrameName);
                }
                // Each line is one path. Carriage returns are removed before splitting on LF, so
                // CRLF and LF both separate paths.
                List<string> list = context.ReplaceVar(XPathStr).Replace("\r", "").Split(new char[]
                {
                    '\n'
                }).ToList<string>();
                // For "a\r\nb" the paths are "a" and "b"; a trailing newline adds an empty path,
                // passed on unchanged.
                List<IHTMLElement> list2 = IEXPath.GetHTMLElementsByXPath(htmldocument, list);
                if (list2.Count == 0)
                {
                    API.WriteLog("目标元素不存在，");
                    return false;
                }
                API.WriteLog(string.Format(Resources.IEExist_Execute_找到, list2.Count));
                return true;
            }
            catch (Exception value)
            {
                API.WriteLog(Resources.Common_出错 + value.Message);
            }
            return false;
        }

        public override ActivityGroup Group
        {
            get
            {
                return ActivityGroup.IE浏览器;
            }
        }
    }
}
