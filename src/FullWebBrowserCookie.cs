using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace pelnerio
{
    public static class FullWebBrowserCookie
    {
        // Asks WinINet for HttpOnly cookies too, which script can't read.
        private const int INTERNET_COOKIE_HTTPONLY = 0x00002000;

        [DllImport("Wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetGetCookieEx(string lpszUrl, string lpszCookieName, StringBuilder lpszCookieData, ref int lpdwSize, int dwFlags, IntPtr lpReserved);

        /// <summary>
        /// The cookies that WinINet holds for the URL, as "name=value; name=value". When there are
        /// none, this throws if throwIfNoCookie is set and gives an empty string otherwise.
        /// </summary>
        public static string GetCookieInternal(Uri uri, bool throwIfNoCookie)
        {
            int size = 0;
            string url = uri.ToString();
            if (InternetGetCookieEx(url, null, null, ref size, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero) && size > 0)
            {
                StringBuilder cookies = new StringBuilder(size);
                if (InternetGetCookieEx(url, null, cookies, ref size, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero))
                {
                    return cookies.ToString();
                }
            }
            if (throwIfNoCookie)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return "";
        }
    }
}
