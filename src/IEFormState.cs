/*
 * Shows or hides the shared browser's window by moving it on or off the visible screen, always
 * sizing it to the primary screen. All control access runs through Invoke on the main form's
 * thread, after Create has made sure the browser exists.
 */
using litcore.iecef;
using litsdk;
using mshtml;
using SHDocVw;

using System;
using System.Drawing;
using System.Windows.Forms;

namespace pelnerio
{
    [ActivityInfo(Index = 40, Name = "窗口控制", Author = "jalvalia", IsFront = false, IsWinForm = true, RefFile = "Interop.SHDocVw.dll,Microsoft.mshtml.dll")]
    public sealed class IEFormState : FormState
    {


        public override litsdk.ActivityGroup Group
        {
            get { return ActivityGroup.IE浏览器; }
           
        }



        public override void Execute(ActivityContext context)
        {
            IELoad.Create();

            API.GetMainForm().Invoke(new EventHandler(delegate (object o, EventArgs a)
            {
                Form form = IELoad.wb.FindForm();

                // When showing, the tab is selected only if the browser's grandparent is a TabPage
                // inside a TabControl. Otherwise just the form is moved.
                if (Show)
                {
                    TabPage tabPage = IELoad.wb.Parent.Parent as TabPage;
                    if (tabPage != null)
                    {
                        var tabControl = tabPage.Parent as TabControl;
                        if (tabControl != null)
                            tabControl.SelectedTab = tabPage;
                    }
                    form.Location = new Point(0, 0);

                }
                else
                {
                    // Hiding places the left edge at three screen widths, for example x = 5760 on
                    // a 1920-pixel screen, so the window stays open but out of view.
                    form.Location = new Point(Screen.PrimaryScreen.Bounds.Width * 3, 0);
                }

                form.Width = Screen.PrimaryScreen.Bounds.Width;
                form.Height = Screen.PrimaryScreen.Bounds.Height;

                API.WriteLog("ok");
            }));
        }
    }
}
