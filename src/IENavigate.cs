/*
 * Opens a URL in the shared browser, with an optional Referer header, then blocks until the page
 * reports Complete, the timeout passes or the run is cancelled. ShowConfig also turns on Referer
 * support before the base dialog opens.
 */
using litcore;
using litcore.iecef;

using litsdk;
using mshtml;
using SHDocVw;

using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace pelnerio
{
    [ActivityInfo(Index = 5, Name = "打开网页", Author = "jalvalia", IsFront = false, IsWinForm = true, RefFile = "Interop.SHDocVw.dll,Microsoft.mshtml.dll")]
    public class IENavigate : Navigate
    {

        public override litsdk.ActivityGroup Group
        {
            get { return ActivityGroup.IE浏览器; }

        }



        public override void ShowConfig()
        {
            IELoad.Create();

            litcore.iecef.Navigate.SupportReferer = true;
            base.ShowConfig();
        }


        public override void Execute(ActivityContext context)
        {
            IELoad.Create();

            string url = context.ReplaceVar(this.Url);

            string referer = context.ReplaceVar(this.Referer);

            if (string.IsNullOrEmpty(referer))
            {
                referer = null;
            }
            else
            {
                referer = "Referer: " + referer;
            }

            IELoad.wb.Tag = NewWindow;
            IELoad.wb.Navigate(url, null, null, referer);

            litsdk.API.WriteLog("Navigate To Url:" + url);

            Stopwatch s = new Stopwatch();
            s.Start();

            // The first check comes a second after Navigate, which gives the new navigation time
            // to start before ReadyState is read.
            Thread.Sleep(1000);

            while (true)
            {
                if (IELoad.wb.ReadyState == WebBrowserReadyState.Complete)
                {
                    break;
                }

                // Cancellation is checked on every pass and throws out of Execute. A timeout, in
                // contrast, only logs and stops waiting.
                context.ThrowIfCancellationRequested();

                Thread.Sleep(300);

                // DoEvents pumps pending messages while this thread sleeps between 300 ms polls.
                Application.DoEvents();
                // TimeOutSenconds is in seconds. For example, 30 gives a limit of 30000 ms of
                // total elapsed time, including the first one-second sleep.
                if (s.ElapsedMilliseconds > this.TimeOutSenconds * 1000)
                {
                    s.Stop();
                    litsdk.API.WriteLog("timeout");
                    break;
                }
            }

            s.Stop();
        }

    }
}
