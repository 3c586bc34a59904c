// Starts the plug-in: a main form that does the workflow designer's part and no more, then runs
// each step of the plug-in once, on the UI thread as the designer does, on the page named on the
// command line.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using litcore.ictype;
using litsdk;

namespace pelnerio.Example
{
    internal static class Program
    {
        /// <summary>
        /// Windows Forms and the browser's COM controls need a single-threaded apartment on this
        /// thread.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // args[0] must be given, or indexing throws before any form exists. GetFullPath turns
            // a relative path into an absolute one, which new Uri in RunSteps needs. Main returns
            // 0 even when steps fail, because Run catches their errors.
            Application.Run(new MainForm(Path.GetFullPath(args[0])));
            return 0;
        }
    }

    internal class MainForm : Form
    {
        /// <summary>
        /// The log is added after the tabs. Docking lays out the later-added control first, so the
        /// log takes the bottom strip and the tabs fill what is left.
        /// </summary>
        private readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        private readonly TextBox log = new TextBox { Dock = DockStyle.Bottom, Height = 160, Multiline = true, ScrollBars = ScrollBars.Vertical };
        private readonly string page;

        public MainForm(string page)
        {
            this.page = page;
            Text = "pelnerio example";
            Width = 1000;
            Height = 700;
            Controls.Add(tabs);
            Controls.Add(log);

            // The API delegates are static and read by the steps. They are all set here, before
            // Shown fires, so each one is in place when the first step runs.
            API.GetMainForm = () => this;
            // The tab is titled from the control's AccessibleName, and the control fills the tab.
            API.AddTabPage = control =>
            {
                TabPage tab = new TabPage(control.AccessibleName);
                control.Dock = DockStyle.Fill;
                tab.Controls.Add(control);
                tabs.TabPages.Add(tab);
            };
            // Only UserControls placed directly in a tab page are listed, in tab order.
            API.GetTabPages = () => tabs.TabPages.Cast<TabPage>().SelectMany(tab => tab.Controls.OfType<UserControl>()).ToList();
            // The cast expects the parent to be a TabPage made by AddTabPage. Disposing the tab
            // also disposes the control inside it.
            API.CloseTabPage = control =>
            {
                TabPage tab = (TabPage)control.Parent;
                tabs.TabPages.Remove(tab);
                tab.Dispose();
            };
            // Each line goes both to the console and to the text box at the bottom of the form.
            API.WriteLog = text =>
            {
                Console.WriteLine(text);
                log.AppendText(text + Environment.NewLine);
            };
            // A picked path is only logged.
            API.SetXPath = xpath => API.WriteLog("XPath: " + xpath);
            // GetDesignActivityContext stays null: this is a run, not design.

            Shown += (sender, e) =>
            {
                // Shown fires after the form first appears, so the steps run with the form and its
                // tabs already created. Close then ends Application.Run.
                RunSteps();
                Close();
            };
        }

        private void RunSteps()
        {
            // The context gets a default token, so its cancellation check never throws during this
            // run.
            ActivityContext context = new ActivityContext();
            context.SetVarStr("page", new Uri(page).AbsoluteUri);
            context.SetVarStr("heading", "");
            context.SetVarStr("text", "Written by the example.");
            context.SetVarStr("title", "");
            context.SetVarStr("cookies", "");

            // Steps run in this order, sharing one context. Each goes through Run, so one that
            // throws is logged and the next still runs.
            Run("IENavigate", () => new IENavigate { Url = "{page}", TimeOutSenconds = 10 }.Execute(context));
            Run("IEWait", () => new IEWait { XPathStr = "/html/body/h1", WaitAppear = true, TimeOutMillisecond = 5000 }.Execute(context));
            Run("IEExist", () => API.WriteLog("exists: " + new IEExist { XPathStr = "/html/body/h1" }.Execute(context)));
            Run("IEXPath read", () => new IEXPath { XPathStr = "/html/body/h1", XPathType = XPathType.Str, RWVarName = "heading", Attribute = "innerText" }.Execute(context));
            Run("IEXPath write", () => new IEXPath { XPathStr = "/html/body/p", XPathType = XPathType.Var, RWVarName = "text", Attribute = "innerText" }.Execute(context));
            Run("IEXPath click", () => new IEXPath { XPathStr = "/html/body/a", XPathType = XPathType.Lis, Attribute = "click" }.Execute(context));
            Run("IERunJs", () => new IERunJs { JsCode = "document.title", SaveVarName = "title" }.Execute(context));
            Run("IEPageInfo", () => new IEPageInfo { UrlVarName = "page", TitleVarName = "title", ImagesVarName = "images", HrefsVarName = "links" }.Execute(context));
            Run("IEScroll", () => new IEScroll { ScrollType = ScrollType.BOTTOM }.Execute(context));
            // For C:\pages\a.html the image is written to C:\pages\a.png.
            Run("IEScreenShot", () => new IEScreenShot { FilePath = Path.ChangeExtension(page, ".png") }.Execute(context));
            Run("IECookies", () => new IECookies { CookieType = CookieType.获取全部Cookie, SaveVarName = "cookies" }.Execute(context));
            // Opens a tab named second, switches back to the default tab, then closes second by
            // name.
            Run("IESwitchTab open", () => new IESwitchTab { SwitchTabType = SwitchTabType.Open, TabName = "second" }.Execute(context));
            Run("IESwitchTab switch", () => new IESwitchTab { SwitchTabType = SwitchTabType.Switch, DefaultTab = true }.Execute(context));
            Run("IESwitchTab close", () => new IESwitchTab { SwitchTabType = SwitchTabType.Close, TabName = "second" }.Execute(context));
            Run("IEFormState", () => new IEFormState { Show = true }.Execute(context));
            Run("IECommond", () => new IECommond { CommondType = CommondType.Refresh }.Execute(context));
        }

        /// <summary>
        /// Runs one step and logs its result, or the error it throws, and goes on.
        /// </summary>
        private static void Run(string name, Action step)
        {
            // A start line is logged before each step, so the log shows which step was last
            // entered.
            API.WriteLog(name + ": start");
            try
            {
                step();
                API.WriteLog(name + ": done");
            }
            catch (Exception ex)
            {
                // Invoke on the main form wraps what a step throws on the UI thread.
                Exception cause = ex.GetBaseException();
                // A failure is logged as, for example, "IEScroll: NotSupportedException: message".
                API.WriteLog(name + ": " + cause.GetType().Name + ": " + cause.Message);
            }
        }
    }
}
