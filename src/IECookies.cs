/*
 * Moves cookies between the shared browser's current page and a UTF-8 file or a context variable,
 * and can clear the page's authentication cache. Execute picks one branch by CookieType. The two
 * read branches fetch all cookies for the current URL as one string. The clear branch issues a
 * single document command. The two write branches split a stored string and set each pair through
 * WinINet for the current URL. Each branch writes one log line and then returns.
 */
using litcore.iecef;
using litcore.ictype;
using litsdk;
using mshtml;
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Windows.Forms;

namespace pelnerio
{
    [ActivityInfo(Index = 50, Name = "Cookie操作", Author = "jalvalia", IsFront = false, IsWinForm = true, RefFile = "Interop.SHDocVw.dll,Microsoft.mshtml.dll")]
    public class IECookies : Cookies
    {


        public override litsdk.ActivityGroup Group
        {
            get { return ActivityGroup.IE浏览器; }
        }



        [DllImport("Wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetSetCookie(string lpszUrlName, string lbszCookieName, string lpszCookieData);



        public override void ShowConfig()
        {
            IELoad.Create();

            base.ShowConfig();
        }



        public override void Execute(ActivityContext context)
        {
            IELoad.Create();

            string cookie;

            // Export and get-all share a single fetch for the current URL. They differ only in
            // where the string is stored.
            if (CookieType == CookieType.导出Cookie || CookieType == CookieType.获取全部Cookie)
            {
                cookie = FullWebBrowserCookie.GetCookieInternal(IELoad.wb.Url, false);

                if (CookieType == CookieType.导出Cookie)
                {
                    var file = context.ReplaceVar(FilePath);
                    var dir = Path.GetDirectoryName(file);

                    // A bare file name has an empty directory part, so no folder is created and
                    // the file is written relative to the current directory.
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    File.WriteAllText(file, cookie, Encoding.UTF8);
                    API.WriteLog("ok:" + file);
                }
                else
                {
                    context.SetVarStr(SaveVarName, cookie);
                    API.WriteLog("ok:" + SaveVarName + "");
                }
                return;
            }

            // Both types take the same path: one ClearAuthenticationCache command on the loaded
            // document.
            if (CookieType == CookieType.清空Cookie || CookieType == CookieType.百度专用)
            {
                IELoad.wb.Document.ExecCommand("ClearAuthenticationCache", false, null);
                API.WriteLog("ok");
                return;
            }

            string log;

            if (CookieType == CookieType.导入Cookie)
            {
                var file = context.ReplaceVar(FilePath);
                cookie = File.ReadAllText(file, Encoding.UTF8);
                log = "ok:" + file;
            }
            else
            {
                // Any type not handled above reads the cookie string from the variable named by
                // SaveVarName instead of from a file.
                cookie = context.GetStr(SaveVarName);
                log = "ok:" + SaveVarName + "";
            }

            // For example, "a=1; b=2" splits into "a=1" and " b=2". Splitting on '=' then gives
            // exactly two parts, so both pairs are set, and " b" becomes "b". An entry such as
            // "x=y=z", or one with no '=', does not give two parts and is skipped without notice.
            string[] cs = cookie.Split(new char[] {';'});
            for (int i = 0; i < cs.Length; i++)
            {
                string[] cx = cs[i].Split(new char[] { '=' });
                if (cx.Length == 2)
                {
                    // Spaces are stripped from the name, then names and values are URL-encoded
                    // so they cannot break the cookie string. Each cookie is scoped to path "/" and
                    // the current page host and is written through WinINet for the current URL.
                    InternetSetCookie(IELoad.wb.Url.AbsoluteUri, null, new Cookie(HttpUtility.UrlEncode(cx[0].Replace(" ", "")), HttpUtility.UrlEncode(cx[1]), "/", IELoad.wb.Url.Host).ToString());
                }

            }

            API.WriteLog(log);
        }
    }
}
