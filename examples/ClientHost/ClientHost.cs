// Example client host: does the messenger client's part for the DrabeTra tool plug-in and no more. It hands the
// plug-in the logged-in user from its command line (USERID USERNO USERNAME [PASSWORD] [SERVERIP]) and shows one
// button, the plug-in's icon and name, that opens it.
using System;
using System.Drawing;
using System.Windows.Forms;
using PriteTix;

public class ClientHost : Form
{
    public readonly SelnoRex_Tools_Interface Plugin;

    public ClientHost(string[] args)
    {
        Plugin = new DrabeTra.SelnoRex_MailAwoke_Plugins();
        Plugin._UserId = args[0];
        Plugin._UserNo = args[1];
        Plugin._UserName = args[2];
        Plugin._UserPassWord = args.Length > 3 ? args[3] : "";
        Plugin._ServerIp = args.Length > 4 ? args[4] : "127.0.0.1";
        Plugin._IsLogined = true;
        Text = Plugin._UserName + " - " + Plugin._Company;
        Button open = new Button();
        open.Name = "open";
        open.Image = Plugin._Icon;
        open.Text = Plugin._Product;
        open.TextImageRelation = TextImageRelation.ImageBeforeText;
        open.SetBounds(10, 10, 160, 40);
        open.Click += delegate { Plugin._Show(); };
        Controls.Add(open);
        ClientSize = new Size(180, 60);
    }

    [STAThread]
    static void Main(string[] args)
    {
        Application.Run(new ClientHost(args));
    }
}
