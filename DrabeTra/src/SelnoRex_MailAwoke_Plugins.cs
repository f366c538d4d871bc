/*
 * Implements the host's tool interface for a mail reminder. The host fills in the user and server
 * properties, and setting _IsLogined starts or stops a background POP3 scanner. The scanner's
 * config and mailbox-list files sit in a per-user folder under the application's startup path. A
 * hidden ShowForm, built in the constructor, gives the scanner a window on the UI thread to
 * marshal popups onto. _Show opens the manager form only after login, and it stops scanning first.
 */
using PriteTix;
using System.Windows.Forms;

namespace DrabeTra
{
    public class SelnoRex_MailAwoke_Plugins:PriteTix.SelnoRex_Tools_Interface
    {
        private string _userid;
        private string _userno;
        private string _userpass;
        private string _serverip;
        private bool _islogined;
        private string _username;
        private SelnoRex_MailAwoke_ManagerForm ManagerForm;

        /// <summary>
        /// The scanner calls Invoke on this form, so it needs a live window handle for as long as
        /// scanning runs.
        /// </summary>
        public SelnoRex_MailAwoke_ShowForm ShowForm;
        private SelnoRex_MailAwoke_ScanMail ScanMail;

        public SelnoRex_MailAwoke_Plugins()
        {
            if (ShowForm == null)
            {
                this.ShowForm = new SelnoRex_MailAwoke_ShowForm();
                // Placing it far off-screen lets Show create the window handle without the form
                // ever appearing on the desktop.
                this.ShowForm.Left = -10000;
                this.ShowForm.Top = -10000;
                this.ShowForm.Show();
                // Hiding it after Show keeps the handle, which Control.Invoke in the scanner
                // needs.
                this.ShowForm.Visible = false;
            }
        }

        #region 接口
        public string _ID
        {
            get { return "0469e2af-92ec-4a0e-a194-b292815ef8fe"; }
        }
        public string _Product
        {
            get { return "邮件提醒"; }
        }
        public string _Company
        {
            get { return "示例软件"; }
        }
        public void _Show()
        {
            if (!_islogined) { return; }
            // Scanning is stopped while the manager is open, and nothing in this method restarts
            // it.
            this.StopScanMail();
            if (ManagerForm == null) { ManagerForm = new SelnoRex_MailAwoke_ManagerForm(); }
            // A closed form is disposed and cannot be shown again, so a fresh one replaces it.
            if (ManagerForm.IsDisposed)
            {
                ManagerForm = new SelnoRex_MailAwoke_ManagerForm();
            }
            // The form gets a back-reference to this plugin.
            ManagerForm.Plugin = this;
            ManagerForm.Show();
        }
        public System.Drawing.Image _Icon
        {
            get { return Labs._69; }
        }
        public string _UserNo
        {
            set { _userno = value; }
            get { return _userno; }
        }
        public string _UserId
        {
            set { _userid = value; }
            get { return _userid; }
        }
        public string _UserName
        {
            set { _username = value; }
            get { return _username; }
        }
        public event OnRequestSetFormSizeEventArgsHandler OnSetFormSize;
        public event OnRequestSetFormLocationEventArgsHandler OnSetFormLocation;
        public string _UserPassWord
        {
            set { _userpass = value; }
            get { return _userpass; }
        }
        public bool _IsLogined
        {
            // Logging in starts the scanner and logging out stops it.
            set { _islogined = value; if (value) { this.StartScanMail(); } else { this.StopScanMail(); } }
            get { return _islogined; }
        }
        public string _ServerIp
        {
            set { _serverip = value; }
            get { return _serverip; }
        }
        #endregion
        public void StartScanMail()
        {
            try
            {
                // The scanner is created only once, so its file paths are fixed by the _UserId set
                // at the first start.
                if (this.ScanMail == null)
                {
                    // Paths resolve to StartupPath\<UserId>\MailAwoke\Config.ini and
                    // \MailList.xml.
                    this.ScanMail = new SelnoRex_MailAwoke_ScanMail(Application.StartupPath+"\\"+this._UserId+"\\MailAwoke\\Config.ini",Application.StartupPath+"\\"+this._UserId+"\\MailAwoke\\MailList.xml");
                    this.ScanMail.Plugin = this;
                }
                // Start aborts any running worker before it launches a new one, so calling this
                // again restarts scanning instead of adding a second thread.
                this.ScanMail.Start();
            }
            catch { }
        }
        public void StopScanMail()
        {
            try
            {
                if (this.ScanMail != null)
                {
                    this.ScanMail.Stop();
                }
            }
            catch { }
        }
    }
}
