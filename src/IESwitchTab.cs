/*
 * Finds the host's IE browser tabs and, depending on SwitchTabType, opens or reuses a named tab,
 * switches to a found tab, closes it, or closes all others. IELoad.wb is the shared state that the
 * activity updates to point at the WebBrowser of the chosen tab. Execute calls IELoad.Create
 * before reading anything, and ShowConfig does the same before the base configuration. Closing
 * goes through Dispose, which clears the page and disposes the browser control before the tab is
 * removed.
 */
using litcore.iecef;
using litcore.ictype;
using litsdk;
using mshtml;
using pelnerio.Controls;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace pelnerio
{
    /// <summary>
    /// 切换标签页
    /// </summary>
    [ActivityInfo(Index = 45, Name = "标签页切换", RefFile = "Interop.SHDocVw.dll,Microsoft.mshtml.dll", IsWinForm = true, IsFront = false)]
    public class IESwitchTab : SwitchTab
    {
        public override void Execute(ActivityContext context)
        {
            IELoad.Create();
            //获取标签名称
            string name = context.ReplaceVar(TabName);

            IEBrowser _browser = null;
            List<IEBrowser> ies = new List<IEBrowser>();
            // Every IE tab is collected in host order. Each later tab whose name equals the
            // resolved name overwrites _browser, so when names repeat the last match is kept.
            foreach (UserControl page in litsdk.API.GetTabPages())
            {
                // The exact type is compared, so subclasses of IEBrowser are not collected as
                // browser tabs.
                if (page.GetType() == typeof(IEBrowser))
                {
                    ies.Add(page as IEBrowser);
                    if (page.AccessibleName == name)
                    {
                        _browser = page as IEBrowser;
                    }
                }
            }

            // Open mode ignores DefaultTab, LastTab and UseRegex and returns here. An existing tab
            // with the exact name is reused, otherwise a new one is added, and IELoad.wb is
            // pointed at it in both cases.
            if (SwitchTabType == SwitchTabType.Open)
            {
                if (_browser == null)
                {
                    //新建标签
                    IEBrowser page = new IEBrowser();
                    page.AccessibleName = name;
                    litsdk.API.AddTabPage(page);
                    IELoad.wb = page.Browser;
                    litsdk.API.WriteLog("新建标签页：" + name);
                }
                else
                {
                    IELoad.wb = _browser.Browser;
                    litsdk.API.WriteLog("标签页已存在：" + name);
                }
                return;
            }

            // Lookup priority is DefaultTab, then LastTab, then UseRegex, then exact name, and
            // each branch replaces the _browser found by the loop above. The exact-name Find
            // returns the first match, unlike the loop, which keeps the last.
            if (DefaultTab)
            {
                //默认标签
                _browser = IEBrowser.Instance;
            }
            else if (LastTab)
            {
                //最后一个标签
                _browser = ies.Count > 0 ? ies[ies.Count - 1] : null;
            }
            else if (UseRegex)
            {
                //正则查找
                foreach (IEBrowser page in ies)
                {
                    // The resolved name is an unanchored pattern, so "Tab" matches a tab named
                    // "MyTab2". The first matching tab in host order wins.
                    if (Regex.IsMatch(page.AccessibleName, name))
                    {
                        _browser = page;
                        break;
                    }
                }
            }
            else
            {
                //匹配查找
                _browser = ies.Find(o => o.AccessibleName == name);
            }

            // Reached with null when LastTab is set and there are no IE tabs, or when no name
            // matches.
            if (_browser == null)
            {
                throw new Exception("没有查找到IE控件");
            }

            switch (SwitchTabType)
            {
                case SwitchTabType.Switch:
                    IELoad.wb = _browser.Browser;
                    litsdk.API.WriteLog("标签页切换成：" + _browser.AccessibleName);
                    break;
                case SwitchTabType.Close:
                    // The default instance can't be closed. After closing, IELoad.wb falls back to
                    // the default tab even if the closed tab was not the active one.
                    if (_browser.Equals(IEBrowser.Instance))
                    {
                        throw new Exception("默认标签页不能关闭");
                    }
                    // The browser of the tab being closed is disposed.
                    this.Dispose(_browser.Browser);
                    litsdk.API.CloseTabPage(_browser);
                    IELoad.wb = IEBrowser.Instance.Browser;
                    litsdk.API.WriteLog("关闭标签页：" + _browser.AccessibleName);
                    break;
                case SwitchTabType.CloseOthers:
                    // Iterates the list built before any tab was closed, so removing tabs from the
                    // host doesn't disturb the loop. IELoad.wb is left as it was.
                    foreach (var item in ies)
                    {
                        //遍历关闭其他的标签页
                        if (item.Equals(_browser))
                            continue;
                        if (item.Equals(IEBrowser.Instance))
                            continue;
                        this.Dispose(item.Browser);
                        litsdk.API.CloseTabPage(item);
                    }
                    litsdk.API.WriteLog("关闭其他标签页，保留：" + _browser.AccessibleName);
                    break;
            }
        }
        public void Dispose(WebBrowser _browser)
        {
            // The DOM document is taken before DocumentText is cleared, then the control is
            // disposed.
            var html = _browser.Document.DomDocument as IHTMLDocument2;
            _browser.DocumentText = "";
            var win = html.parentWindow;
            _browser.Dispose();
        }
        /// <summary>
        /// JS执行方法
        /// </summary>
        /// <param name="doc"></param>
        private void runscriptdom(object doc)
        {
            // All elements are first copied out of the live html.all collection, so that removing
            // nodes afterwards doesn't change the collection while it is being enumerated. The
            // enumerator is disposed in finally if it supports IDisposable. Each element is then
            // removed from its parent, a script is run, and the window is closed.
            IHTMLDocument2 html = doc as IHTMLDocument2;
            var win = html.parentWindow;
            List<IHTMLElement2> tt = new List<IHTMLElement2>();
            System.Collections.IEnumerator ef = html.all.GetEnumerator();
            try
            {
                while (ef.MoveNext())
                {
                    var e = (IHTMLElement2)ef.Current;
                    tt.Add(e);
                }
            }
            finally
            {
                IDisposable d = ef as IDisposable;
                if (d != null)
                {
                    d.Dispose();
                }
            }
            foreach (var e in tt)
            {
                var e1 = e as IHTMLDOMNode;
                if (e1 != null)
                {
                    e1.parentNode.removeChild(e1);
                }
            }
            win.execScript("function deleteScript(){}", "javascript");
            win.close();
        }
        /// <summary>
        /// 根据Window执行删除Doc
        /// </summary>
        /// <param name="win"></param>
        private void runscriptdom(HtmlWindow win)
        {
            // Only windows without frames are cleaned and closed. A window with frames just
            // recurses into each frame, so the frameset window itself is neither cleaned nor
            // closed.
            if (win.Frames.Count == 0)
            {
                runscriptdom(win.Document.DomDocument);
                win.Close();
            }
            else
            {
                System.Collections.IEnumerator f = win.Frames.GetEnumerator();
                try
                {
                    while (f.MoveNext())
                    {
                        var win1 = (HtmlWindow)f.Current;
                        runscriptdom(win1);
                    }
                }
                finally
                {
                    IDisposable d = f as IDisposable;
                    if (d != null)
                    {
                        d.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Places this activity in the IE browser group.
        /// </summary>
        public override ActivityGroup Group
        {
            get
            {
                return ActivityGroup.IE浏览器;
            }
        }
        public override void ShowConfig()
        {
            IELoad.Create();
            base.ShowConfig();
        }
    }
}
