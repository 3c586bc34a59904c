/*
 * Hosts an Internet Explorer WebBrowser control for picking page elements. A 300 ms timer hands
 * the element under the cursor to an ElementPicker, together with the API.SetXPath callback, while
 * the mouse is over the control and selection is not locked. A right-click in a loaded page
 * toggles the lock and picks the current element once when locking. After each non-blank page
 * loads, three scripts run in the page and the context-menu handler is reattached. Pop-ups are
 * always cancelled and reopened either in a new IEBrowser tab or in this browser, depending on the
 * Browser.Tag flag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using mshtml;
using SHDocVw;
using litsdk;
using pelnerio.Properties;
using System.Drawing.Imaging;

namespace pelnerio.Controls
{
    internal class IEBrowser : UserControl
    {
        /// <summary>
        /// Shared instance, created on first use or again after disposal. Creation runs through
        /// Invoke on the main form so the control is built on the UI thread, and because Invoke
        /// waits, _instance is set before it is returned.
        /// </summary>
        public static IEBrowser Instance
        {
            get
            {
                if (IEBrowser._instance == null || IEBrowser._instance.IsDisposed)
                {
                    API.GetMainForm().Invoke(new EventHandler(delegate (object s, EventArgs e)
                    {
                        IEBrowser ieBrowser = new IEBrowser();
                        ieBrowser.AccessibleName = "浏览器";
                        IEBrowser._instance = ieBrowser;
                    }));
                }
                return IEBrowser._instance;
            }
        }

        public IEBrowser()
        {
            this.InitializeComponent();
            // The WebBrowser makes its ActiveX at its first navigation, so the blank start page is
            // opened before the ActiveX is read.
            this.Browser.Navigate(Resources.IEBrowser_BlankPage);
            this._ie = this.Browser.ActiveXInstance as InternetExplorer;
            // NewWindow3 on the COM object supplies the target URL, the referring URL and a cancel
            // flag, which OnNewWindow3 uses to redirect pop-ups.
            this._ie.DocumentComplete += new DWebBrowserEvents2_DocumentCompleteEventHandler(this.OnDocumentComplete);
            this._ie.NewWindow3 += new DWebBrowserEvents2_NewWindow3EventHandler(this.OnNewWindow3);
            this._elementPicker = new ElementPicker(this.Browser);
            // Polling starts at once; OnTimerTick itself skips ticks while locked or disposed.
            this.timer.Start();
        }

        private void OnFormDeactivate(object sender, EventArgs e)
        {
            this.timer.Enabled = false;
        }

        private void OnFormActivated(object sender, EventArgs e)
        {
            this.timer.Enabled = true;
        }

        private void OnDocumentComplete(object pDisp, ref object url)
        {
            // The initial blank page gets no scripts or handlers; only real pages are prepared.
            if (url.Equals(Resources.IEBrowser_BlankPage))
            {
                return;
            }
            IHTMLWindow2 htmlWindow = (this._ie.Document as IHTMLDocument2).parentWindow;
            htmlWindow.execScript(Resources.IEBrowser_NoContextMenuScript, Resources.IEBrowser_ScriptLanguage);
            htmlWindow.execScript(Resources.IEBrowser_NoErrorDialogScript, Resources.IEBrowser_ScriptLanguage);
            htmlWindow.execScript(Resources.IEBrowser_NoSelectScript, Resources.IEBrowser_ScriptLanguage);
            // Removing first keeps a single handler if DocumentComplete fires again for the same
            // document.
            this.Browser.Document.ContextMenuShowing -= new HtmlElementEventHandler(this.OnContextMenuShowing);
            this.Browser.Document.ContextMenuShowing += new HtmlElementEventHandler(this.OnContextMenuShowing);
        }

        private void OnContextMenuShowing(object sender, HtmlElementEventArgs e)
        {
            // Each right-click flips the lock: the first freezes hover picking and picks once, the
            // second resumes hover picking.
            this.IsLocked = !this.IsLocked;
            if (this.IsLocked)
            {
                this._elementPicker.PickOnLock();
            }
        }

        private void OnNewWindow3(ref object ppDisp, ref bool cancel, uint flags, string urlContext, string url)
        {
            // An unset Tag converts to false, so by default a pop-up's URL opens in this same
            // browser.
            bool newTab = Convert.ToBoolean(this.Browser.Tag);
            // The pop-up window is cancelled in both branches; its URL is reopened below instead.
            cancel = true;
            if (newTab)
            {
                IEBrowser ieBrowser = new IEBrowser();
                string headers = null;
                if (!string.IsNullOrEmpty(urlContext))
                {
                    headers = "Referer: " + urlContext;
                }
                // Copying the flag makes pop-ups from the new tab open as tabs too.
                ieBrowser.Browser.Tag = newTab;
                object navigateFlags = null;
                object targetFrame = null;
                object postData = null;
                object navigateHeaders = headers;
                ((IWebBrowser2)ieBrowser._ie).Navigate(url, ref navigateFlags, ref targetFrame, ref postData, ref navigateHeaders);
                API.AddTabPage(ieBrowser);
                if (ieBrowser.Parent != null && ieBrowser.Parent.GetType() == typeof(TabPage))
                {
                    // The tab caption and AccessibleName take the referring URL, not the opened
                    // URL.
                    ieBrowser.Parent.Text = ieBrowser.AccessibleName = urlContext;
                }
            }
            else
            {
                object missing = Type.Missing;
                ((IWebBrowser2)this._ie).Navigate(url, ref missing, ref missing, ref missing, ref missing);
            }
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            if (!this.IsLocked && !this.IsDisposed)
            {
                // The screen cursor position is converted to client coordinates, so picking only
                // happens while the cursor is inside this control.
                if (this.ClientRectangle.Contains(this.PointToClient(Control.MousePosition)))
                {
                    if (API.SetXPath != null)
                    {
                        this._elementPicker.PickUnderMouse(API.SetXPath);
                    }
                }
            }
        }

        private void OnParentChanged(object sender, EventArgs e)
        {
            if (API.GetDesignActivityContext != null)
            {
                Form form = this.FindForm();
                if (form != null)
                {
                    // Removing before adding keeps one handler each when the parent changes again
                    // within the same form.
                    form.Deactivate -= new EventHandler(this.OnFormDeactivate);
                    form.Activated -= new EventHandler(this.OnFormActivated);
                    form.Deactivate += new EventHandler(this.OnFormDeactivate);
                    form.Activated += new EventHandler(this.OnFormActivated);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            // Unhooks the form events that OnParentChanged added under the same condition.
            if (API.GetDesignActivityContext != null)
            {
                Form form = this.FindForm();
                if (form != null)
                {
                    form.Activated -= new EventHandler(this.OnFormActivated);
                    form.Deactivate -= new EventHandler(this.OnFormDeactivate);
                }
            }
            this.timer.Stop();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.Browser = new WebBrowser();
            this.timer = new Timer(this.components);
            this.SuspendLayout();
            this.Browser.Dock = DockStyle.Fill;
            this.Browser.Location = new Point(0, 0);
            this.Browser.MinimumSize = new Size(20, 20);
            this.Browser.Name = "浏览器";
            this.Browser.Size = new Size(150, 150);
            this.Browser.TabIndex = 0;
            this.timer.Interval = 300;
            this.timer.Tick += new EventHandler(this.OnTimerTick);
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.Browser);
            base.Name = "浏览器";
            this.ParentChanged += new EventHandler(this.OnParentChanged);
            this.ResumeLayout(false);
        }

        private static IEBrowser _instance;

        private InternetExplorer _ie;

        /// <summary>
        /// True while a right-click has frozen selection; OnTimerTick skips picking while it is
        /// set.
        /// </summary>
        internal bool IsLocked;

        private ElementPicker _elementPicker;

        private IContainer components;

        public WebBrowser Browser;

        private Timer timer;
    }
}
