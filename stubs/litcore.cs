// Stand-in for the workflow designer's step library (namespaces litcore.iecef and litcore.ictype),
// which can't be had here: the bases of the Internet Explorer steps with the properties that the
// steps read, and the enums they switch on. Written from the plug-in's calls alone.
using System;
using System.Collections.Generic;
using litcore.ictype;
using litsdk;

namespace litcore.ictype
{
    public enum XPathType { Str, Var, Lis }

    public enum ScrollType { TOP, BOTTOM, X, Y }

    public enum SwitchTabType { Open, Switch, Close, CloseOthers }

    public enum CookieType { 导出Cookie, 获取全部Cookie, 清空Cookie, 百度专用, 导入Cookie, 设置Cookie }

    public enum CommondType { Back, Refresh }
}

namespace litcore.iecef
{
    public abstract class Navigate : ProcessActivity
    {
        public static bool SupportReferer;
        public string Url { get; set; }
        public string Referer { get; set; }
        public bool NewWindow { get; set; }
        public int TimeOutSenconds { get; set; }
    }

    public abstract class XPath : ProcessActivity
    {
        public string FrameName { get; set; }
        public string XPathStr { get; set; }
        public XPathType XPathType { get; set; }
        public string RWVarName { get; set; }
        public string Attribute { get; set; }
        public int Sleep { get; set; }
    }

    public abstract class Exist : ConditionActivity
    {
        public string FrameName { get; set; }
        public string XPathStr { get; set; }
    }

    public abstract class Wait : ProcessActivity
    {
        public string FrameName { get; set; }
        public string XPathStr { get; set; }
        public bool WaitIframe { get; set; }
        public bool WaitAppear { get; set; }
        public int TimeOutMillisecond { get; set; }
    }

    public abstract class RunJs : ProcessActivity
    {
        public static bool SupportSaveJsReturn;
        public string FrameName { get; set; }
        public string JsCode { get; set; }
        public string SaveVarName { get; set; }
    }

    public abstract class PageInfo : ProcessActivity
    {
        public string HtmlVarName { get; set; }
        public string UrlVarName { get; set; }
        public string TitleVarName { get; set; }
        public string ImagesVarName { get; set; }
        public string HrefsVarName { get; set; }

        /// <summary>
        /// Resolves each address against the page's address; one that can't be resolved stays as
        /// it is.
        /// </summary>
        protected List<string> FillUrl(List<string> urls, string pageUrl)
        {
            Uri page = new Uri(pageUrl);
            return urls.ConvertAll(url => Uri.TryCreate(page, url, out Uri full) ? full.AbsoluteUri : url);
        }
    }

    public abstract class Cookies : ProcessActivity
    {
        public CookieType CookieType { get; set; }
        public string FilePath { get; set; }
        public string SaveVarName { get; set; }
    }

    public abstract class FormState : ProcessActivity
    {
        public bool Show { get; set; }
    }

    public abstract class SwitchTab : ProcessActivity
    {
        public string TabName { get; set; }
        public SwitchTabType SwitchTabType { get; set; }
        public bool DefaultTab { get; set; }
        public bool LastTab { get; set; }
        public bool UseRegex { get; set; }
    }

    public abstract class Scroll : ProcessActivity
    {
        public ScrollType ScrollType { get; set; }
        public string ScrollBy { get; set; }
    }

    public abstract class ScreenShot : ProcessActivity
    {
        public static bool FullSupport;
        public string FilePath { get; set; }
    }

    public abstract class Commond : ProcessActivity
    {
        public CommondType CommondType { get; set; }
    }
}
