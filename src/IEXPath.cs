/*
 * Automates Internet Explorer hosted in a WinForms browser control. It finds elements in the page,
 * or in a named frame or iframe, by a simplified slash-path expression, then reads a value from
 * them, writes a variable into them, or clicks them. Execute resolves the target document,
 * substitutes variables into the path text and passes the lines to GetHTMLElementsByXPath. That
 * method walks each path one step at a time through XPath, with every step parsed into a throwaway
 * IEXPath instance whose TagName and Filter fields carry the tag and bracket conditions. Both
 * Execute and ShowConfig call IELoad.Create before the shared browser is used.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using mshtml;
using litsdk;
using System.Windows.Forms;
using System;
using litcore.ictype;
using System.Diagnostics;
using SHDocVw;

namespace pelnerio
{
    /// <summary>
    /// 取值点击
    /// </summary>
    [ActivityInfo(Index = 10, Name = "取值点击", IsFront = false, RefFile = @"Interop.SHDocVw.dll,Microsoft.mshtml.dll", IsWinForm = true)]
    public class IEXPath : litcore.iecef.XPath
    {
        /// <summary>
        /// Tag name of one parsed path step, such as "div" from "div[2]". A value of "*" matches
        /// any tag, and "" marks the empty step produced by "//". Only instances built inside
        /// GetHTMLElementsByXPath set it.
        /// </summary>
        public string TagName = "";
        public List<string> Filter = new List<string>();

        /// <summary>
        /// Finds the document and matches the elements. It then applies the XPathType action to the
        /// matches (only the first for single-value reads) and finally waits.
        /// </summary>
        public override void Execute(ActivityContext context)
        {
            // Ensures the shared browser exists before IELoad.wb is read.
            IELoad.Create();
            var browser = IELoad.wb;
            var ie = (InternetExplorer)browser.ActiveXInstance;
            IHTMLDocument2 htmlDocument = null;

            // With no FrameName the top-level document is searched. Otherwise frames are tried
            // first and iframes second, and a name that matches neither stops the activity with an
            // exception.
            if (string.IsNullOrEmpty(FrameName))
            {
                htmlDocument = ie.Document as IHTMLDocument2;
            }
            else
            {
                htmlDocument = FindFrame(FrameName, browser.Document.DomDocument as IHTMLDocument2);
                if (htmlDocument == null)
                    htmlDocument = FindIFrame(FrameName, browser.Document.DomDocument as IHTMLDocument2);
            }
            if (htmlDocument == null)
                throw new Exception("未发现Frame窗体：" + FrameName);

            // Variables are substituted first, then the text is split into one path per line.
            // Carriage returns are dropped so CRLF text yields clean lines. The lines act as
            // alternatives tried in order.
            List<string> xl = context.ReplaceVar(XPathStr).Replace("\r", "").Split('\n').ToList();

            var list = GetHTMLElementsByXPath(htmlDocument, xl);

            // No match is logged, not thrown, and the return also skips the Sleep wait at the end.
            if (list.Count == 0)
            {
                litsdk.API.WriteLog.Invoke("未找到指定元素");
                return;
            }

            switch (XPathType)
            {
                case XPathType.Str:
                    // What is read depends on the kind of variable RWVarName names. A string gets
                    // the first element's value, a list gets one value per element, and an int
                    // gets the first value parsed. A variable of none of these kinds is left
                    // untouched.
                    if (context.ContainsStr(RWVarName))
                    {
                        string s = GetAttribute(list[0], Attribute);
                        context.SetVarStr(RWVarName, s);
                        litsdk.API.WriteLog.Invoke(string.Format("成功取值，长度：{0}", s.Length));
                    }
                    else if (context.ContainsList(RWVarName))
                    {
                        var xls = new List<string>();
                        foreach (var item in list)
                        {
                            xls.Add(GetAttribute(item, Attribute));
                        }
                        context.AddVarListList(RWVarName, xls);
                        litsdk.API.WriteLog.Invoke(string.Format("成功取列表：{0} 个", xls.Count));
                    }
                    else if (context.ContainsInt(RWVarName))
                    {
                        string x = GetAttribute(list[0], Attribute);
                        int result = 0;
                        if (int.TryParse(x, out result))
                        {
                            context.SetVarInt(RWVarName, result);
                            litsdk.API.WriteLog.Invoke(string.Format("成功取对象整数：{0}", result));
                        }
                        else
                        {
                            // A value that does not parse, such as "12px" or "", stores -1, so -1
                            // also stands for failure.
                            context.SetVarInt(RWVarName, -1);
                            litsdk.API.WriteLog.Invoke("取对象整数失败");
                        }
                    }
                    break;
                case XPathType.Var:
                    // Writes the string variable into every matched element, using the same
                    // attribute names that GetAttribute reads.
                    string content = context.GetStr(RWVarName);
                    foreach (var item in list)
                    {
                        switch (Attribute)
                        {
                            case "innerHTML":
                                item.innerHTML = content;
                                break;
                            case "outerHTML":
                                item.outerHTML = content;
                                break;
                            case "innerText":
                                item.innerText = content;
                                break;
                            case "outerText":
                                item.outerText = content;
                                break;
                            // As when reading, "text" is handled as innerText.
                            case "text":
                                item.innerText = content;
                                break;
                            default:
                                // Any other name is set as a plain HTML attribute.
                                item.setAttribute(Attribute, content);
                                break;
                        }
                    }
                    litsdk.API.WriteLog.Invoke(string.Format("成功获取指定坐标的元素：{0} 个", list.Count));
                    break;
                case XPathType.Lis:
                    foreach (var item in list)
                    {
                        // Only the exact, case-sensitive value "click" clicks anything. The
                        // success line is logged either way.
                        if (Attribute.Equals("click"))
                            item.click();
                    }
                    litsdk.API.WriteLog.Invoke("点击成功");
                    break;
            }

            // Waits in 100 ms slices, pumping window messages so the hosted browser keeps working
            // and checking for cancellation after each slice. The slices can overshoot: Sleep 250
            // runs three slices, about 300 ms.
            if (Sleep > 0)
            {
                var sw = new Stopwatch();
                sw.Start();
                while (sw.ElapsedMilliseconds < Sleep)
                {
                    Thread.Sleep(100);
                    Application.DoEvents();
                    context.ThrowIfCancellationRequested();
                }
                sw.Stop();
            }
        }

        /// <summary>
        /// 通过Name 获取 Frame
        /// </summary>
        /// <param name="frameName">Frame Name</param>
        /// <param name="doc2">IE文档</param>
        /// <returns></returns>
        public static IHTMLDocument2 FindFrame(string frameName, IHTMLDocument2 doc2)
        {
            // Searches the frames collection depth first. A frame matches when its frame element's
            // name equals frameName, when its src does, or when the origin of the frame's own
            // document URL followed by src does. Otherwise the frame's document is searched in
            // turn.
            for (int i = 0; i < doc2.frames.length; i++)
            {
                object index = i;
                var frame = doc2.frames.item(ref index) as HTMLWindow2Class;
                string url;
                try
                {
                    url = frame.document.url;
                }
                catch (UnauthorizedAccessException)
                {
                    // A frame from another origin denies access to its document. It is skipped
                    // and the other frames are still searched.
                    continue;
                }
                if (url.IndexOf('/', 10) > -1)
                {
                    url = url.Substring(0, url.IndexOf('/', 10));
                }
                if (frame.frameElement.name == frameName)
                {
                    return ConvertHelper.ToIHTMLDocument2(frame);
                }
                else if (frame.frameElement.src == frameName)
                {
                    return ConvertHelper.ToIHTMLDocument2(frame);
                }
                else if ((url + frame.frameElement.src) == frameName)
                {
                    return ConvertHelper.ToIHTMLDocument2(frame);
                }
                else
                {
                    var y = FindFrame(frameName, frame.document);
                    if (y != null)
                        return y;
                }
            }
            return null;
        }

        /// <summary>
        /// 通过Name 获取 IFrame
        /// </summary>
        /// <param name="frameName">IFrame Name</param>
        /// <param name="doc2">IE文档</param>
        /// <returns></returns>
        public static IHTMLDocument2 FindIFrame(string frameName, IHTMLDocument2 doc2)
        {
            // The first pass walks every element of the document and considers only iframe
            // elements. A non-matching iframe has its own document searched before the next
            // element is looked at.
            for (int i = 0; i < doc2.all.length; i++)
            {
                if (!(doc2.all.item(i, Type.Missing) is HTMLIFrameClass iframe))
                    continue;

                // Unlike FindFrame, the origin here comes from the containing document's URL,
                // truncated the same way, and is joined with the iframe's src.
                string url = doc2.url;
                if (url.IndexOf('/', 10) > -1)
                {
                    url = url.Substring(0, url.IndexOf('/', 10));
                }
                if (iframe.name == frameName)
                {
                    return ConvertHelper.ToIHTMLDocument2(iframe.contentWindow);
                }
                else if (iframe.src == frameName)
                {
                    return ConvertHelper.ToIHTMLDocument2(iframe.contentWindow);
                }
                else if ((url + iframe.src) == frameName)
                {
                    return ConvertHelper.ToIHTMLDocument2(iframe.contentWindow);
                }

                IHTMLDocument2 doc;
                try
                {
                    doc = FindIFrame(frameName, ((IHTMLWindow2)iframe.contentWindow).document);
                }
                catch (UnauthorizedAccessException)
                {
                    // As in FindFrame, an iframe from another origin is skipped.
                    continue;
                }
                if (doc != null)
                    return doc;
            }

            // The second pass descends into each frame's document, so iframes inside frames are
            // found too.
            for (int i = 0; i < doc2.frames.length; i++)
            {
                object index = i;
                IHTMLDocument2 doc;
                try
                {
                    var frameDoc = ConvertHelper.ToIHTMLDocument2(doc2.frames.item(ref index) as HTMLWindow2Class);
                    doc = FindIFrame(frameName, frameDoc);
                }
                catch (UnauthorizedAccessException)
                {
                    continue;
                }
                if (doc != null)
                    return doc;
            }
            return null;
        }

        #region IE获取实例

        /// <summary>
        /// Reads one value. The four markup and text property names, plus "text" as an alias for
        /// innerText, read element properties; any other name goes through getAttribute. A null
        /// result becomes "", so callers never receive null.
        /// </summary>
        private static string GetAttribute(IHTMLElement element, string attribute)
        {
            string l = "";
            switch (attribute)
            {
                case "innerHTML":
                    l = element.innerHTML;
                    break;
                case "outerHTML":
                    l = element.outerHTML;
                    break;
                case "innerText":
                    l = element.innerText;
                    break;
                case "outerText":
                    l = element.outerText;
                    break;
                case "text":
                    l = element.innerText;
                    break;
                default:
                    var val = element.getAttribute(attribute, 0);
                    l = val == null ? "" : val.ToString();
                    break;
            }
            if (l == null)
                l = "";
            return l;
        }

        /// <summary>
        /// 根据xpath获取所有元素
        /// </summary>
        /// <param name="htmlDoc">文档</param>
        /// <param name="xpaths">xpath列表</param>
        /// <returns></returns>
        public static List<IHTMLElement> GetHTMLElementsByXPath(IHTMLDocument2 htmlDoc, List<string> xpaths)
        {
            // Tries each path line in turn and returns the matches of the first line that yields
            // any. If none does, the result is empty.
            var list = new List<IHTMLElement>();
            foreach (var xpath in xpaths)
            {
                // Splitting a path that starts with '/' leaves an empty first piece, which is
                // dropped: "/html/body/div[2]" gives "html", "body", "div[2]". Likewise "//div"
                // gives "" and "div", where the empty step means the current elements plus all
                // their descendants. The first piece is dropped whatever it holds.
                var xplist = xpath.Split('/').ToList();
                xplist.RemoveAt(0);
                // An empty line has no steps and matches nothing.
                if (xplist.Count == 0)
                    continue;

                //对每个xpath操作
                var list1 = new List<IHTMLElement>();
                // A single null entry stands for the document root, which XPath treats specially.
                list1.Add(null);
                foreach (var item in xplist)
                {
                    //将节点属性过滤和节点名称剥离
                    IEXPath xpobj = new IEXPath();
                    if (item.Contains('['))
                    {
                        xpobj.TagName = item.Substring(0, item.IndexOf('['));
                        var xStr = item.Substring(item.IndexOf('['), item.Length - item.IndexOf('['));
                        // Example: "a[@href='x'][1]" trims to "@href='x'][1", loses the inner '['
                        // to become "@href='x']1", and splits into "@href='x'" and "1".
                        xpobj.Filter = xStr.TrimStart('[').TrimEnd(']').Replace("[", "").Split(']').ToList();
                    }
                    else
                    {
                        xpobj.TagName = item;
                    }

                    // Each step receives the previous step's matches, and an empty result ends the
                    // line early.
                    list1 = XPath(list1, xpobj, htmlDoc);

                    if (list1.Count == 0)
                        break;
                }
                list = list1;

                if (list1.Count > 0)
                    break;
            }

            return list;
        }

        ///<summary>
        /// XPath 查找
        /// </summary>
        /// <param name="input">输入匹配元素</param>
        /// <param name="xpobj">XPaht对象</param>
        /// <param name="htmlDoc">文档</param>
        /// <returns></returns>
        private static List<IHTMLElement> XPath(List<IHTMLElement> input, IEXPath xpobj, IHTMLDocument2 htmlDoc)
        {
            var list = new List<IHTMLElement>();
            // This branch handles the empty step from "//", which has no tag and no conditions.
            if (xpobj.TagName == "" && xpobj.Filter.Count == 0)
            {
                // Starting from the root, the step returns every element of the document.
                if (input.Count == 1 && input[0] == null)
                {
                    foreach (var item in htmlDoc.all)
                    {
                        list.Add(item as IHTMLElement);
                    }
                }
                else
                {
                    // An element below several input elements is kept once.
                    var added = new HashSet<IHTMLElement>();
                    foreach (var _top in input)
                    {
                        // The input element itself is a candidate too, so the next step also finds
                        // its children.
                        if (added.Add(_top))
                            list.Add(_top);
                        // Scans the whole document and keeps each element whose ancestor chain
                        // reaches _top. The cost grows with input count times element count times
                        // depth.
                        foreach (var item in htmlDoc.all)
                        {
                            var _currTop = item as IHTMLElement;
                            while (true)
                            {
                                if (_currTop.parentElement == null)
                                    break;

                                if (_currTop.parentElement == _top)
                                {
                                    if (added.Add(item as IHTMLElement))
                                        list.Add(item as IHTMLElement);
                                    break;
                                }

                                _currTop = _currTop.parentElement;
                            }
                        }
                    }
                }
            }
            else
            {
                // A named step looks only at the direct children of each input element. From the
                // root it looks only at the parent of body, normally the html element, so a path
                // is expected to begin with "/html".
                foreach (var root in input)
                {
                    var docAll2 = new List<object>();
                    if (root == null)
                    {
                        docAll2.Add(htmlDoc.body.parentElement);
                    }
                    else
                    {
                        foreach (IHTMLElement item in root.children as IHTMLElementCollection)
                        {
                            if (item != null)
                                docAll2.Add(item);
                        }
                    }

                    // Counts same-tag siblings seen so far, which gives each element its 1-based
                    // position among siblings with its tag. In children DIV, P, DIV the second DIV
                    // gets 2 and matches "div[2]". With "*" the position is still counted per tag,
                    // not across all children.
                    var tagCount = new Dictionary<string, int>();
                    foreach (var item in docAll2)
                    {
                        var e = item as IHTMLElement;

                        if (tagCount.ContainsKey(e.tagName))
                        {
                            tagCount[e.tagName]++;
                        }
                        else
                        {
                            tagCount.Add(e.tagName, 1);
                        }

                        if (xpobj.TagName == "*" || e.tagName.Equals(xpobj.TagName, StringComparison.OrdinalIgnoreCase))
                        {
                            bool matches = true;
                            // Conditions are combined with AND: the first that fails rejects the
                            // element. Unsupported syntax throws rather than being ignored.
                            foreach (string filter in xpobj.Filter)
                            {
                                if (filter.Contains('='))
                                {
                                    // Only the first '=' separates, so a value may hold '='.
                                    string[] fs = filter.Split(new[] { '=' }, 2);
                                    if (fs.Length == 1)
                                    {
                                        throw new Exception("条件语句书写错误！");
                                    }
                                    else if (fs.Length == 2)
                                    {
                                        if (fs[0].StartsWith("@"))
                                        {
                                            string filterName = fs[0].TrimStart('@');
                                            // Surrounding quotes are removed, double then single,
                                            // so @id="a" and @id='a' both compare against a.
                                            string filterValue = fs[1].Trim('"').Trim('\'');


                                            // The id is compared through the id property. Other
                                            // names go through getAttribute and compare as
                                            // strings, so a missing attribute never matches.
                                            if (filterName.Equals("id", StringComparison.OrdinalIgnoreCase))
                                            {
                                                if (e.id == filterValue)
                                                    continue;

                                                matches = false;
                                                break;
                                            }
                                            else
                                            {
                                                var val = e.getAttribute(filterName);
                                                if (val != null && val.ToString() == filterValue)
                                                    continue;

                                                matches = false;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            // A key without '@', such as "text()=x", throws.
                                            throw new Exception("条件语法书写错误！");
                                        }
                                    }
                                }
                                else if (filter.Contains("@*"))
                                {
                                    throw new Exception("条件语法书写错误！");
                                }
                                else if (filter.Contains(">"))
                                {
                                    throw new Exception("条件语法书写错误！");
                                }
                                else if (filter.Contains("<"))
                                {
                                    throw new Exception("条件语法书写错误！");
                                }
                                else if (filter.Contains("!!!"))
                                {
                                    throw new Exception("条件语法书写错误！");
                                }
                                else if (filter.Contains("|"))
                                {
                                    throw new Exception("条件语法书写错误！");
                                }
                                else
                                {
                                    // Remaining forms: "@name" requires the attribute to be
                                    // present, and a bare integer selects by the position counted
                                    // above.
                                    int s = -1;//索引位置
                                    if (filter.StartsWith("@"))
                                    {
                                        if (e.getAttribute(filter.Substring(1, filter.Length - 1)) == null)
                                        {
                                            matches = false;
                                            break;
                                        }
                                    }
                                    else if (int.TryParse(filter, out s))
                                    {
                                        if (tagCount[e.tagName] != s)
                                        {
                                            matches = false;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("条件语法书写错误！");
                                    }
                                }
                            }
                            if (matches)
                                list.Add(e);
                        }
                    }
                }
            }
            return list;
        }

        #endregion

        /// <summary>
        /// Creates the browser before the base configuration UI opens.
        /// </summary>
        public override void ShowConfig()
        {
            IELoad.Create();
            base.ShowConfig();
        }
        /// <summary>
        /// Lists the activity under the IE browser group.
        /// </summary>
        public override ActivityGroup Group { get => ActivityGroup.IE浏览器; }
    }
}
