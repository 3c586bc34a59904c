/*
 * Captures the whole page shown in the shared IE web browser control as one bitmap and saves it as
 * a PNG. GetPageImage reads the page and visible-area sizes from the document element and finds
 * the child window that draws the page. It then scrolls tile by tile, prints that window into a
 * client-sized bitmap and pastes each tile at its scroll offset into a page-sized canvas. Execute
 * calls IELoad.Create and takes the browser from IELoad.wb, so that browser must hold a loaded
 * page. The returned bitmap belongs to the caller, and Execute disposes it after saving.
 */
using litsdk;

using System;
using System.Windows.Forms;
using System.Web;


using System.Runtime.InteropServices;
using System.Drawing;
using SHDocVw;
using mshtml;
using HTMLDocument = mshtml.HTMLDocumentClass;
using System.Drawing.Imaging;
using IEDocument = System.Windows.Forms.HtmlDocument;
using IEElement = System.Windows.Forms.HtmlElement;
using litcore.iecef;

namespace pelnerio
{
    [ActivityInfo(Name = "网页截图", IsFront = false, IsWinForm = true, RefFile = "Interop.SHDocVw.dll,Microsoft.mshtml.dll", Index = 25)]
    public class IEScreenShot : ScreenShot
    {

        /// <summary>
        /// Sets up the shared browser and the static FullSupport flag before the base configuration
        /// dialog opens.
        /// </summary>
        public override void ShowConfig()
        {
            IELoad.Create();
            ScreenShot.FullSupport = true;
            base.ShowConfig();
        }

        public override ActivityGroup Group => ActivityGroup.IE浏览器;

        public override void Execute(ActivityContext context)
        {
            IELoad.Create();
            // Variables in FilePath are replaced through the context, and the image is always
            // written in PNG format whatever extension the path has.
            string file = context.ReplaceVar(FilePath);
            using (Bitmap image = GetPageImage(IELoad.wb, PixelFormat.Format24bppRgb))
            {
                image.Save(file, ImageFormat.Png);
            }
            API.WriteLog("ok:" + file);
        }

        public const int GW_HWNDNEXT = 2;

        public const int GW_CHILD = 5;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszWindow, IntPtr zero);

        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        static extern IntPtr GetWindow(IntPtr hWnd, int uCmd);

        [DllImport("user32.dll")]
        static extern void GetClassName(int hWnd, System.Text.StringBuilder lpClassName, int nMaxCount);


        [DllImport("user32.dll")]
        static extern bool PrintWindow(IntPtr hWnd, IntPtr hdcBlt, uint nFlags);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowTitle);

        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);


        static IEScreenShot CURRENT;


        public static Bitmap GetPageImage(WebBrowser m_browser, PixelFormat pixelFormat)
        {
            IHTMLDocument2 window;
            // The document element's scroll attributes are read and written through the mshtml COM
            // interfaces. scrollWidth and scrollHeight give the full page size, while clientWidth
            // and clientHeight give the visible area, which sets the tile size.
            window = (IHTMLDocument2)m_browser.Document.DomDocument;
            int offsetw = 3;
            int offseth = 3;
            ((HTMLDocument)window).documentElement.setAttribute("scrollTop", 0, 0);
            int width = (int)((HTMLDocument)window).documentElement.getAttribute("scrollWidth", 0);
            int height = (int)((HTMLDocument)window).documentElement.getAttribute("scrollHeight", 0);
            int clientWidth = (int)((HTMLDocument)window).documentElement.getAttribute("clientWidth", 0);
            int clientHeight = (int)((HTMLDocument)window).documentElement.getAttribute("clientHeight", 0);

            // Walks the browser control's child windows from Shell Embedding to Shell DocObject
            // View to Internet Explorer_Server, and PrintWindow is aimed at the last one.
            IntPtr shellEmbedding = FindWindowEx(m_browser.Handle, IntPtr.Zero, "Shell Embedding", null);
            IntPtr docObjectView = FindWindowEx(shellEmbedding, IntPtr.Zero, "Shell DocObject View", null);
            IntPtr ieServer = FindWindowEx(docObjectView, IntPtr.Zero, "Internet Explorer_Server", null);

            // bitmap receives each raw client-sized capture, and result is the page-sized canvas
            // that the tiles are pasted into.
            Bitmap bitmap = new Bitmap(clientWidth, clientHeight, pixelFormat);
            var result = new Bitmap(width, height, pixelFormat);
            Graphics graphics = null;
            Graphics g = Graphics.FromImage(result);
            Bitmap image = null;
            Graphics gp = null;
            Image imageSrc = null;

            int top = 0;
            int num = 0;
            int i;
            // Counts tile rows: i ends at the first value where i * clientHeight reaches height,
            // and i-- turns that into the last row index. For example, height 2500 and
            // clientHeight 1000 give i = 3, then 2, so rows 2, 1 and 0 are captured.
            for (i = 0; i * clientHeight < height; i++)
            {
                ((HTMLDocument)window).documentElement.setAttribute("scrollTop", (clientHeight - 5) * i, 0);
            }
            i--;

            int j;
            // Columns and rows step by the client size minus 5, so neighbouring tiles overlap by 5
            // pixels.
            for (j = 0; j * clientWidth < width; j++)
            {
                ((HTMLDocument)window).documentElement.setAttribute("scrollLeft", (clientWidth - 5) * j, 0);
                // The scroll position is read back rather than computed, because the browser
                // clamps it at the page edge, so the paste position matches what is really shown.
                num = (int)((HTMLDocument)window).documentElement.getAttribute("scrollLeft", 0);

                // Rows are captured from the bottom up, so within a column the upper tile is
                // pasted last, over any overlap.
                for (int k = i; k >= 0; k--)
                {
                    // The previous tile's objects are disposed before this tile makes new ones.
                    gp?.Dispose();
                    image?.Dispose();
                    imageSrc?.Dispose();
                    graphics?.Dispose();
                    graphics = Graphics.FromImage(bitmap);
                    IntPtr hdc2 = graphics.GetHdc();
                    ((HTMLDocument)window).documentElement.setAttribute("scrollTop", (clientHeight - 5) * k, 0);
                    top = (int)((HTMLDocument)window).documentElement.getAttribute("scrollTop", 0);
                    // PrintWindow renders the server window into the bitmap through the HDC, which
                    // is released before the bitmap is read.
                    PrintWindow(ieServer, hdc2, 0);
                    graphics.ReleaseHdc(hdc2);
                    graphics.Flush();

#pragma warning disable CA1416 // 验证平台兼容性
                    // FromHbitmap copies the GDI bitmap, which is then deleted.
                    IntPtr hBitmap = bitmap.GetHbitmap();
                    imageSrc = Image.FromHbitmap(hBitmap);
                    DeleteObject(hBitmap);
#pragma warning restore CA1416 // 验证平台兼容性

                    // Each tile drops its first 3 columns and rows: imageSrc is drawn at (-3,-3)
                    // into a bitmap 3 pixels smaller, then pasted 3 pixels in, so every remaining
                    // pixel lands back at its page position. With clientWidth 1000 the tile is 997
                    // wide and is pasted at num + 3.
                    image = new Bitmap(clientWidth - offsetw, clientHeight - offseth, pixelFormat);
                    gp = Graphics.FromImage(image);

                    gp.DrawImage(imageSrc, 0 - offsetw, 0 - offseth);
                    g.DrawImage(image, num + offsetw, top + offsetw);
                }
            }

            // The canvas is copied into a fresh bitmap, which is returned, while result is
            // disposed with the other drawing objects.
            Bitmap output = new Bitmap(width, height, pixelFormat);
            Graphics graphics2 = Graphics.FromImage(output);
            graphics2.DrawImage(result, 0, 0, width, height);

            window.close();
            window = null;
            // The objects from the last tile iteration are disposed here, the others were in the
            // loop. This assumes the loops ran at least once, otherwise these are null.
            graphics.Dispose();
            g.Dispose();
            graphics2.Dispose();
            bitmap.Dispose();
            result.Dispose();
            imageSrc.Dispose();
            image.Dispose();
            gp.Dispose();
            return output;
        }


    }
}
