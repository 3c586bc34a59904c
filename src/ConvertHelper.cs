using mshtml;

namespace pelnerio
{
    public static class ConvertHelper
    {
        /// <summary>
        /// The document of a frame's window.
        /// </summary>
        public static IHTMLDocument2 ToIHTMLDocument2(IHTMLWindow2 window)
        {
            return window.document;
        }
    }
}
