// Stand-in for Internet Explorer's browser interop (namespace SHDocVw), which can't be had here:
// the browser's interfaces and the two events the plug-in hooks, shaped as the interop assembly
// shapes them. Only Internet Explorer's ActiveX, through WebBrowser.ActiveXInstance, implements
// them; Mono's WebBrowser has none.
namespace SHDocVw
{
    public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object pDisp, ref object URL);

    public delegate void DWebBrowserEvents2_NewWindow3EventHandler(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl);

    public interface IWebBrowser2
    {
        object Document { get; }
        void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers);
    }

    public interface InternetExplorer : IWebBrowser2
    {
        event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
        event DWebBrowserEvents2_NewWindow3EventHandler NewWindow3;
    }
}
