/*
 * Creates one shared WebBrowser lazily on the main form's thread and adds its tab once. Every
 * activity here calls Create before using wb.
 */
using mshtml;
using SHDocVw;
using System;
using System.Windows.Forms;
using litsdk;
using pelnerio.Controls;

namespace pelnerio
{
	public class IELoad
	{
		internal static WebBrowser wb;

		internal static void Create()
		{
			API.GetMainForm().Invoke(new EventHandler(delegate (object ac, EventArgs ai)
			{

				if (IELoad.wb == null)
				{
					IELoad.wb = IEBrowser.Instance.Browser;
					API.AddTabPage(IEBrowser.Instance);
				}
			}));
		}
	}
}
