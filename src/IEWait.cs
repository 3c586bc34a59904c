/*
 * Polls an Internet Explorer page in the shared IELoad browser until an element found by one or
 * more XPath expressions appears or disappears, depending on WaitAppear. Each pass resolves the
 * document, which is either the top page or a named iframe that can itself be waited for. It then
 * searches, and either returns or checks elapsed time against TimeOutMillisecond, sleeps 100 ms,
 * pumps messages and honours cancellation. Waiting messages are throttled through lastLogTime, and
 * any exception is logged and rethrown.
 */
using litcore.iecef;
using litsdk;
using mshtml;
using SHDocVw;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace pelnerio
{
    [ActivityInfo(Index = 15, Name = "元素等待", IsWinForm = true, RefFile = "Interop.SHDocVw.dll,Microsoft.mshtml.dll")]
    public class IEWait : Wait
    {
        public override void Execute(ActivityContext context)
        {
            // Create is called before IELoad.wb is read, so the browser object used below exists.
            IELoad.Create();
            var IE = IELoad.wb;

            var sw = new Stopwatch();
            sw.Start();
            // Starting the throttle clock now means the first "still waiting" message appears only
            // after more than three seconds.
            lastLogTime = DateTime.Now;

            try
            {
                // The empty check uses the substituted, trimmed text, but each pass substitutes
                // XPathStr again when it builds the path list.
                var path = context.ReplaceVar(XPathStr).Trim();
                if (path == "")
                {
                    throw new Exception("xpath为空");
                }

                while (true)
                {
                    // inspwb is only used when no frame name is set.
                    var inspwb = (InternetExplorer)IE.ActiveXInstance;

                    IHTMLDocument2 doc = null;
                    if (!string.IsNullOrEmpty(FrameName))
                    {
                        doc = IEXPath.FindFrame(FrameName, IE.Document.DomDocument as IHTMLDocument2);
                        if (doc == null)
                        {
                            // With WaitIframe false, a missing frame fails at once instead of
                            // being polled.
                            if (WaitIframe)
                            {
                                if (ShouldLog())
                                {
                                    API.WriteLog("没有找到iframe：" + FrameName + ",继续等待...");
                                }
                                // The same limit as for the element applies to the frame.
                                if (sw.ElapsedMilliseconds > TimeOutMillisecond)
                                {
                                    throw new Exception("等待元素超时");
                                }
                                // DoEvents keeps window messages flowing on this thread during the
                                // blocking loop, so the hosted browser can keep working between
                                // passes.
                                Thread.Sleep(100);
                                Application.DoEvents();
                                context.ThrowIfCancellationRequested();
                                continue;
                            }

                            throw new Exception("指定的iframe未找到" + FrameName);
                        }
                    }
                    else
                    {
                        doc = inspwb.Document as IHTMLDocument2;
                    }

                    var l = new List<IHTMLElement>();

                    //开始自带的元素定位查找
                    // Carriage returns are removed too, so CRLF and LF both separate paths.
                    var paths = context.ReplaceVar(XPathStr).Replace("\t", "").Replace("\r", "").Split('\n').ToList();
                    // An empty result means none of the paths matched.
                    l = IEXPath.GetHTMLElementsByXPath(doc, paths);
                    // The loop exits only on WaitAppear with a match, or on no WaitAppear with no
                    // match. The other two combinations fall through to the timeout check.
                    if (l.Count == 0)
                    {
                        if (WaitAppear)
                        {
                            if (ShouldLog())
                            {
                                API.WriteLog("没有找到元素,继续等待...");
                            }
                        }
                        else
                        {
                            API.WriteLog("元素已消失");
                            return;
                        }
                    }
                    else
                    {
                        if (WaitAppear)
                        {
                            API.WriteLog("找到了元素");
                            return;
                        }
                        else
                        {
                            if (ShouldLog())
                            {
                                API.WriteLog("元素仍然存在,继续等待...");
                            }
                        }
                    }

                    // Once the document is found, the limit is checked only after a search, so one
                    // search always runs even when TimeOutMillisecond is zero or negative.
                    if (sw.ElapsedMilliseconds > TimeOutMillisecond)
                    {
                        throw new Exception("等待元素超时");
                    }

                    Thread.Sleep(100);
                    Application.DoEvents();
                    context.ThrowIfCancellationRequested();
                }
            }
            catch (Exception ex)
            {
                API.WriteLog("IE元素等待异常：" + ex.Message);
                throw ex;
            }
            finally
            {
                sw.Stop();
            }
        }

        DateTime lastLogTime;

        /// <summary>
        /// Returns true at most once per throttle window, for example a log at 10:00:00 blocks
        /// calls until just after 10:00:03. The comparison is strict, so exactly three seconds
        /// still returns false.
        /// </summary>
        bool ShouldLog()
        {
            if (lastLogTime.AddSeconds(3) < DateTime.Now)
            {
                lastLogTime = DateTime.Now;
                return true;
            }
            return false;
        }


        /// <summary>
        /// The browser is created before the base configuration runs, as Execute does before it
        /// polls.
        /// </summary>
        public override void ShowConfig()
        {
            IELoad.Create();
            base.ShowConfig();
        }

        public override ActivityGroup Group => ActivityGroup.IE浏览器;
    }
}
