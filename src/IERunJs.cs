/*
 * Runs user JavaScript in the shared IE browser, either in a frame found by name or in the
 * top-level document, after substituting workflow variables into the code. The script's return
 * value can be stored as a string variable. ShowConfig turns off SupportSaveJsReturn before
 * showing the base configuration.
 */
using System;
using litcore.iecef;
using System.Windows.Forms;
using mshtml;
using SHDocVw;
using litsdk;
using System.Threading;

namespace pelnerio
{
    [ActivityInfo(Name = "执行Js", IsFront = false, IsWinForm = true, RefFile = "Interop.SHDocVw.dll,Microsoft.mshtml.dll",Index = 30)]
    public class IERunJs : RunJs
    {
        public override void Execute(ActivityContext context)
        {
            IELoad.Create();
            WebBrowser browser = IELoad.wb;
            string js = context.ReplaceVar(JsCode);
            InternetExplorer explorer = (InternetExplorer)browser.ActiveXInstance;
            object result = null;
            IHTMLDocument2 document2 = null;
            if (!string.IsNullOrEmpty(FrameName))
            {
                // The frame search starts from the top DOM document; a null result is turned into
                // the exception below.
                document2 = IEXPath.FindFrame(FrameName, browser.Document.DomDocument as IHTMLDocument2);
            }else
            {
                document2 = explorer.Document as IHTMLDocument2;
            }
            if (document2 == null)
            {
                throw new Exception("无法获取iframe框架:" + FrameName);
            }
            // execScript runs in the chosen document's window, so a frame's script sees that
            // frame's globals.
            result = document2.parentWindow.execScript(js, "JavaScript");
            if (!string.IsNullOrEmpty(SaveVarName))
            {
                if (result == null)
                {
                    // A null return becomes an empty string so ToString is safe; the log reports
                    // the character count, e.g. "abc" logs 3.
                    result = "";
                }
                context.SetVarStr(SaveVarName, result.ToString());
                API.WriteLog(string.Format("设置变量'{0}'的值为长度'{1}'",SaveVarName, result.ToString().Length));
            }
            else
            {
                API.WriteLog("不能对非HTML网页执行JavaScript脚本");
            }
            // A fixed 200 ms pause follows every run, whether or not a value was saved.
            Thread.Sleep(200);
        }

        public override void ShowConfig()
        {
            IELoad.Create();
            SupportSaveJsReturn = false;
            base.ShowConfig();
        }

        public override ActivityGroup Group
        {
            get { return ActivityGroup.IE浏览器; }
        }
    }
}
