/*
 * Sets up an invisible 1x1 borderless form that is kept out of the taskbar.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DrabeTra
{
    /// <summary>
    /// 隐藏的窗体，扫描线程通过它回到界面线程打开提醒窗口
    /// </summary>
    public class SelnoRex_MailAwoke_ShowForm : Form
    {
        public SelnoRex_MailAwoke_ShowForm()
        {
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Size = new Size(1, 1);
        }
    }
}
