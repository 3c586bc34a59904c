/*
 * Runs a back or refresh command on the shared browser, creating that browser first both when the
 * configuration is shown and when the activity executes.
 */
using litcore.iecef;
using litcore.ictype;

using litsdk;
using mshtml;
using SHDocVw;

using System;
using System.IO;
using System.Windows.Forms;

namespace pelnerio
{
    [ActivityInfo(Index = 60, Name = "后退刷新", Author = "jalvalia", IsFront = false, IsWinForm = true, RefFile = "Interop.SHDocVw.dll,Microsoft.mshtml.dll")]
    public class IECommond : Commond
    {

        public override litsdk.ActivityGroup Group
        {
            get { return ActivityGroup.IE浏览器; }
        }



        public override void ShowConfig()
        {
            IELoad.Create();

            base.ShowConfig();
        }

        public override void Execute(ActivityContext context)
        {
            IELoad.Create();
            // Any CommondType other than Back falls through to Refresh. The log line then records
            // which enum value was chosen.
            if (CommondType == CommondType.Back)
            {
                IELoad.wb.GoBack();
            }
            else
            {
                IELoad.wb.Refresh();
            }
            API.WriteLog("ok:" + CommondType);
        }

    }
}
