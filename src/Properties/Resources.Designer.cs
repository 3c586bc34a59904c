namespace pelnerio.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the strings in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("pelnerio.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        private static string Get(string name)
        {
            return ResourceManager.GetString(name, Culture);
        }

        /// <summary>The blank page the browser starts on; it gets no scripts.</summary>
        internal static string IEBrowser_BlankPage => Get("IEBrowser_BlankPage");

        /// <summary>Script that turns off the browser's context menu.</summary>
        internal static string IEBrowser_NoContextMenuScript => Get("IEBrowser_NoContextMenuScript");

        /// <summary>The language of the scripts.</summary>
        internal static string IEBrowser_ScriptLanguage => Get("IEBrowser_ScriptLanguage");

        /// <summary>Script that turns off script-error dialogs.</summary>
        internal static string IEBrowser_NoErrorDialogScript => Get("IEBrowser_NoErrorDialogScript");

        /// <summary>Script that turns off text selection.</summary>
        internal static string IEBrowser_NoSelectScript => Get("IEBrowser_NoSelectScript");

        /// <summary>Put before the name of a frame that was not found.</summary>
        internal static string IEExist_Execute_没有找到Frame => Get("IEExist_Execute_没有找到Frame");

        /// <summary>Reports the count of elements found as {0}.</summary>
        internal static string IEExist_Execute_找到 => Get("IEExist_Execute_找到");

        /// <summary>Starts an error message.</summary>
        internal static string Common_出错 => Get("Common_出错");
    }
}
