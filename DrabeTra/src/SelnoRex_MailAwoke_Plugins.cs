using PriteTix;
using System.Windows.Forms;

namespace DrabeTra
{
    /// <summary>
    /// Plugin entry point; logging in starts the background scan and opening the manager window
    /// stops it.
    /// </summary>
    public class SelnoRex_MailAwoke_Plugins:PriteTix.SelnoRex_Tools_Interface
    {
        private string _userid;
        private string _userno;
        private string _userpass;
        private string _serverip;
        private bool _islogined;
        private string _username;
        private SelnoRex_MailAwoke_ManagerForm SMMF;

        public SelnoRex_MailAwoke_ShowForm ShowForms;
        private SelnoRex_MailAwoke_ScanMail S_M_S;

        public SelnoRex_MailAwoke_Plugins()
        {
            // The window is shown off-screen and then hidden so its handle exists; the scanner's
            // Invoke calls need a created handle.
            if (ShowForms == null)
            {
                this.ShowForms = new SelnoRex_MailAwoke_ShowForm();
                this.ShowForms.Left = -10000;
                this.ShowForms.Top = -10000;
                this.ShowForms.Show();
                this.ShowForms.Visible = false;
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
            // Before login there is no user ID, so the per-user paths would not resolve.
            if (!_islogined) { return; }
            // Scanning is paused while the manager edits the list; it resumes only through
            // StartScanMail.
            this.StopScanMail();
            if (SMMF == null) { SMMF = new SelnoRex_MailAwoke_ManagerForm(); }
            if (SMMF.IsDisposed)
            {
                SMMF = new SelnoRex_MailAwoke_ManagerForm();
            }
            SMMF.MT = this;
            SMMF.Show();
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
            // Any assignment, including false, restarts the scanner.
            set { _islogined = value; this.StartScanMail(); }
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
                // The scanner is created only once, so its paths use the user ID present at the
                // first start.
                if (this.S_M_S == null)
                {
                    this.S_M_S = new SelnoRex_MailAwoke_ScanMail(Application.StartupPath+"\\"+this._UserId+"\\MailAwoke\\Config.ini",Application.StartupPath+"\\"+this._UserId+"\\MailAwoke\\MailList.xml");
                    this.S_M_S.MT = this;
                }
                this.S_M_S.Start();
            }
            catch { }
        }
        public void StopScanMail()
        {
            try
            {
                if (this.S_M_S != null)
                {
                    this.S_M_S.Stop();
                }
            }
            catch { }
        }
    }
}
