/*
 * Polls POP3 mailboxes on a background thread and shows a desktop popup, or starts a program, for
 * mailboxes that have messages. DoWork loops: it sleeps for the configured number of minutes,
 * reloads the mailbox list from an XML DataTable and checks each row marked for reminding. Hits
 * are marshalled to the UI thread through the plugin's ShowForm. The worker and the UI thread
 * share mailScanList under a lock; it holds addresses with a pending popup, so the same mailbox is
 * not reported again until its popup closes. Plugin must be set before mail is found.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;

namespace DrabeTra
{
    public class SelnoRex_MailAwoke_ScanMail
    {
        [DllImport("User32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern int SetWindowPos(IntPtr hwnd, int hWndInsertAfter, int x, int y, int cx, int cy, int wFlags);
        public SelnoRex_MailAwoke_Plugins Plugin;
        private Thread WorkThread;
        /// <summary>
        /// The worker loop reads this flag, and Stop clears it.
        /// </summary>
        private bool IsWorking;
        private string DataPath;
        private string ConfigPath;
        /// <summary>
        /// DoWork replaces this with a fresh instance on each pass, because Stop and the end of
        /// every pass dispose it.
        /// </summary>
        private Indy.Sockets.POP3 pop3 = new Indy.Sockets.POP3();
        /// <summary>
        /// Addresses whose popup is still open; the UI thread and the worker both reach it, so
        /// every access takes the lock.
        /// </summary>
        private List<string> mailScanList = new List<string>();
        public SelnoRex_MailAwoke_ScanMail(string configpath, string datapath)
        {
            DataPath = datapath;
            ConfigPath = configpath;
        }
        ~SelnoRex_MailAwoke_ScanMail()
        {
            Stop();
        }
        public void Start()
        {
            Stop();
            IsWorking = true;
            WorkThread = new Thread(new ThreadStart(DoWork));
            // A background thread does not keep the process alive after the UI exits.
            WorkThread.IsBackground = true;
            WorkThread.Priority = ThreadPriority.Lowest;
            WorkThread.Start();
        }
        public void Stop()
        {
            IsWorking = false;
            try
            {
                // Abort also interrupts a worker that is in the middle of its long Sleep.
                if (WorkThread != null) { WorkThread.Abort(); }
                if (pop3 != null)
                {
                    pop3.Disconnect();
                    pop3.Dispose();
                }
            }
            catch { }
        }
        private void DoWork()
        {
            while (IsWorking)
            {
                // Default interval is one minute in milliseconds.
                int time = 60000;
                try
                {
                    if (File.Exists(ConfigPath))
                    {
                        StreamReader sr = new StreamReader(ConfigPath);
                        int i;
                        // The first config line gives minutes: "5" yields 300000 ms, while an
                        // empty or non-numeric line, zero or a negative value all fall back to 1.
                        if (!int.TryParse(sr.ReadLine(), out i)) { i = 1; }
                        sr.Dispose();
                        if (i <= 0) { i = 1; }
                        time = time * i;
                    }
                    // The sleep comes before the scan, so the first check happens one full
                    // interval after Start.
                    Thread.Sleep(time);//睡指定的时间，避免频繁的执行相同的工作
                    DataTable MailList = new System.Data.DataTable();
                    try
                    {
                        if (System.IO.File.Exists(DataPath))
                        {
                            // A missing or unreadable list leaves the table empty, and the pass
                            // then checks nothing.
                            MailList.ReadXml(DataPath);
                        }
                    }
                    catch { }
                    try
                    {
                        pop3 = new Indy.Sockets.POP3();
                        for (int i = 0; i < MailList.Rows.Count; i++)
                        {
                            if (MailList.Rows[i]["Awoke"].ToString() != "Y") { continue; }
                            // Skips an address whose popup is still pending, so it is not
                            // announced twice.
                            lock (mailScanList) { if (mailScanList.Contains(MailList.Rows[i]["Mail"].ToString())) { continue; } }
                            Thread.Sleep(1000);
                            try
                            {
                                pop3.Host = MailList.Rows[i]["Pop3"].ToString();
                                // A bad Port value throws here, and the catch below skips only
                                // this row.
                                pop3.Port = int.Parse(MailList.Rows[i]["Port"].ToString());
                                pop3.Username = MailList.Rows[i]["UserNo"].ToString();
                                // The stored Pass value goes through CysabexJM.JMin with a fixed
                                // second argument, and the result is used as the login password.
                                pop3.Password = CysabexStudioClass.CysabexJM.JMin(MailList.Rows[i]["Pass"].ToString(), "0123456789");
                                pop3.Connect();
                                int mailcount = pop3.CheckMessages();
                                if (mailcount > 0)
                                {
                                    // Invoke runs the handler on the UI thread of the hidden
                                    // ShowForm window and blocks this thread until it returns.
                                    Plugin.ShowForm.Invoke(new OpenMidiForms(SelnoRex_MailAwoke_ScanMail_OnMailScan), MailList.Rows[i], mailcount);
                                }
                            }
                            catch { }
                            try
                            {
                                // Disconnecting after every row lets the next row connect to its
                                // own host and port.
                                pop3.Disconnect();
                            }
                            catch { }
                        }
                        MailList.Dispose();
                        try
                        {
                            pop3.Disconnect();
                            pop3.Dispose();
                        }
                        catch { }
                    }
                    catch { }
                }
                catch { }
            }
        }
        /// <summary>
        /// Runs on ShowForm's UI thread through Invoke, with the row and its message count.
        /// </summary>
        private void SelnoRex_MailAwoke_ScanMail_OnMailScan(DataRow dr, int mailcount)
        {
            try
            {
                // The address is marked pending before either branch, so the worker skips it while
                // this handler runs.
                lock (mailScanList) { this.mailScanList.Add(dr["Mail"].ToString()); }
                // With Recv set to "Y", the row's Application is launched instead of a popup, and
                // the address is cleared straight away so the next pass can report it again.
                if (dr["Recv"].ToString() == "Y")
                {
                    try
                    {
                        System.Diagnostics.Process.Start(dr["Application"].ToString());
                    }
                    catch { }
                    lock (mailScanList) { mailScanList.Remove(dr["Mail"].ToString()); }
                    return;
                }
                SelnoRex_MailAwoke_Midi_Form smm = new SelnoRex_MailAwoke_Midi_Form(dr, mailcount);
                // The form's Name carries the address, and smm_FormClosing uses it to clear the
                // pending entry.
                smm.Name = dr["Mail"].ToString();
                // Bottom-right corner of the work area: with a 1920-pixel width and a 300-pixel
                // form, Left is 1610.
                smm.Left = Screen.PrimaryScreen.WorkingArea.Width - smm.Width - 10;
                smm.Top = Screen.PrimaryScreen.WorkingArea.Height - smm.Height;
                smm.FormClosing += new FormClosingEventHandler(smm_FormClosing);
                // A show command of 8 (SW_SHOWNA) shows the popup without taking focus from the
                // user's window.
                ShowWindow(smm.Handle, 8);
                // Insert-after -1 (HWND_TOPMOST) with flags 3 (SWP_NOSIZE | SWP_NOMOVE) makes the
                // popup topmost; the zero position and size are ignored.
                SetWindowPos(smm.Handle, -1, 0, 0, 0, 0, 3);
                smm.ShowFormTo();
            }
            catch { }
        }
        private void smm_FormClosing(object sender, FormClosingEventArgs e)
        {
            SelnoRex_MailAwoke_Midi_Form smm = sender as SelnoRex_MailAwoke_Midi_Form;
            if(smm==null){return;}
            lock (mailScanList) { this.mailScanList.Remove(smm.Name); }
        }
        /// <summary>
        /// Its signature matches the handler, so Invoke can pass the row and the count.
        /// </summary>
        public delegate void OpenMidiForms(DataRow dr, int mailcount);
    }
}
