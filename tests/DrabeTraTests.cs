/*
 * Drives the DrabeTra mail plug-in end to end: the example ClientHost runs on its own STA thread,
 * mailbox files are written into the user's MailAwoke folder, and a local Pop3Server records every
 * login attempt. The tests reach the UI only through host.Invoke, find popups by their form name,
 * and compare the logins the server saw with the mailboxes the scan should have tried.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CysabexStudioClass;
using DrabeTra;
using Xunit;

namespace SelnoRex.Tests
{
    /// <summary>
    /// The mail plug-in in the example client host, run on a UI thread of its own, against a POP3 server on 127.0.0.1.
    /// </summary>
    public class DrabeTraTests
    {
        private static ClientHost StartHost(params string[] args)
        {
            ClientHost host = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            // The host is created on the UI thread that runs its message loop, so every later
            // access to it has to go through Invoke.
            Thread ui = new Thread(delegate() { host = new ClientHost(args); host.Shown += delegate { shown.Set(); }; Application.Run(host); });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            // Returning only after Shown makes sure the window handle exists before the first
            // Invoke.
            Assert.True(shown.WaitOne(30000));
            return host;
        }

        private static void StopHost(ClientHost host)
        {
            ((SelnoRex_MailAwoke_Plugins)host.Plugin).StopScanMail();
            Directory.Delete(Application.StartupPath + "/" + host.Plugin._UserId, true);
            // The form list is copied first because closing forms changes Application.OpenForms;
            // closing the host ends its message loop.
            host.Invoke((MethodInvoker)delegate { foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Close(); });
        }

        /// <summary>Waits for the popup of a mailbox and returns the texts it shows.</summary>
        private static string WaitForPopup(ClientHost host, string mail)
        {
            // The loop polls up to 100 times at one-second intervals, which allows for a scan
            // interval of one minute.
            for (int i = 0; i < 100; i++)
            {
                string text = (string)host.Invoke((Func<string>)delegate
                {
                    Form popup = Application.OpenForms.OfType<SelnoRex_MailAwoke_Midi_Form>().FirstOrDefault(f => f.Name == mail && f.Visible);
                    // For a@x with three messages this joins to a@x 您有 3 封新邮件 关闭.
                    return popup == null ? null : string.Join(" ", popup.Controls.Cast<Control>().Select(c => c.Text));
                });
                if (text != null) return text;
                Thread.Sleep(1000);
            }
            throw new TimeoutException("no popup for " + mail);
        }

        private static string MailDir(string userId)
        {
            // This is the same StartupPath/user id/MailAwoke layout the manager form uses, cleared
            // so that each test starts empty.
            string dir = Application.StartupPath + "/" + userId + "/MailAwoke/";
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ScanShowsThePopupOrStartsTheMailProgramAndSkipsOnlyBadMailboxes()
        {
            using (Pop3Server pop = new Pop3Server("ann", "p1", 3, "bob", "p2", 2, "cid", "p3", 5, "dan", "p4", 1))
            {
                string dir = MailDir("u-scan");
                // An interval of one minute lets the test see a second scan.
                File.WriteAllText(dir + "Config.ini", "1\n");
                File.WriteAllText(dir + "mailapp.sh", "#!/bin/sh\ntouch '" + dir + "started'\n");
                ServerRoot.Run("chmod", "+x " + dir + "mailapp.sh");
                DataTable list = new DataTable("MailList");
                foreach (string c in new[] { "Mail", "Pop3", "Port", "UserNo", "Pass", "Awoke", "Recv", "Application" }) list.Columns.Add(c);
                // The five rows cover a wrong password (d@x), a port nothing listens on (e@x), a
                // box with Awoke set to N (c@x), a normal box (a@x) and one that starts a mail
                // program (b@x).
                list.Rows.Add("d@x", "127.0.0.1", pop.Port, "dan", CysabexJM.JMout("wrong", "0123456789"), "Y", "N", "");
                list.Rows.Add("e@x", "127.0.0.1", Pop3Server.ClosedPort(), "ann", CysabexJM.JMout("p1", "0123456789"), "Y", "N", "");
                list.Rows.Add("c@x", "127.0.0.1", pop.Port, "cid", CysabexJM.JMout("p3", "0123456789"), "N", "N", "");
                list.Rows.Add("a@x", "127.0.0.1", pop.Port, "ann", CysabexJM.JMout("p1", "0123456789"), "Y", "N", "");
                list.Rows.Add("b@x", "127.0.0.1", pop.Port, "bob", CysabexJM.JMout("p2", "0123456789"), "Y", "Y", dir + "mailapp.sh");
                list.WriteXml(dir + "MailList.xml", XmlWriteMode.WriteSchema);

                ClientHost host = StartHost("u-scan", "1001", "Ann");
                Assert.Contains("a@x 您有 3 封新邮件", WaitForPopup(host, "a@x"));
                Thread.Sleep(3000);
                Assert.True(File.Exists(dir + "started"));
                // The order follows the rows; cid never logs in and the closed port records
                // nothing, while the failing rows do not stop the later ones.
                Assert.Equal(new[] { "dan:wrong", "ann:p1", "bob:p2" }, pop.Logins());
                // b@x started its program instead of opening a popup, so only a@x's popup is open.
                Assert.Equal(1, (int)host.Invoke((Func<int>)(() => Application.OpenForms.OfType<SelnoRex_MailAwoke_Midi_Form>().Count())));

                host.Invoke((MethodInvoker)delegate { Application.OpenForms["a@x"].Close(); });
                // This waits up to 100 seconds for the next scan's login as ann, after which the
                // popup must open again.
                for (int i = 0; i < 100 && pop.Logins().Count(l => l == "ann:p1") < 2; i++) Thread.Sleep(1000);
                WaitForPopup(host, "a@x");
                StopHost(host);
            }
        }

        [Fact]
        public void ManagerSavesAMailboxThatTheResumedScanLogsInWith()
        {
            using (Pop3Server pop = new Pop3Server("fay", "p5", 2))
            {
                string dir = MailDir("u-mgr");
                ClientHost host = StartHost("u-mgr", "1002", "Fay");
                // The id and company are compared as the plug-in reports them.
                Assert.Equal("0469e2af-92ec-4a0e-a194-b292815ef8fe", host.Plugin._ID);
                Assert.Equal("示例软件", host.Plugin._Company);
                host.Invoke((MethodInvoker)delegate
                {
                    // A plug-in with none of the user fields set must not open the manager form.
                    new SelnoRex_MailAwoke_Plugins()._Show();
                    Assert.Empty(Application.OpenForms.OfType<SelnoRex_MailAwoke_ManagerForm>());
                    Button open = (Button)host.Controls["open"];
                    Assert.Equal("邮件提醒", open.Text);
                    Assert.NotNull(open.Image);
                    open.PerformClick();
                    Form manager = Application.OpenForms.OfType<SelnoRex_MailAwoke_ManagerForm>().Single();
                    string[] values = { "txtMail", "f@x", "txtPop3", "127.0.0.1", "txtPort", pop.Port.ToString(), "txtUserNo", "fay", "txtPass", "p5" };
                    // Fields are found by the names that AddField gave them.
                    for (int i = 0; i < values.Length; i += 2) manager.Controls[values[i]].Text = values[i + 1];
                    ((Button)manager.Controls["btnAdd"]).PerformClick();
                    // Closing fires FormClosing, which saves both files and resumes the scan.
                    manager.Close();
                });
                DataTable saved = new DataTable();
                saved.ReadXml(dir + "MailList.xml");
                // The password must be stored encrypted, yet JMin with the manager's key must
                // recover it.
                Assert.NotEqual("p5", saved.Rows[0]["Pass"]);
                Assert.Equal("p5", CysabexJM.JMin(saved.Rows[0]["Pass"].ToString(), "0123456789"));
                // No Config.ini existed, so the interval box kept its minimum of 1 and that value
                // is what was saved.
                Assert.Equal("1", File.ReadAllLines(dir + "Config.ini")[0]);

                Assert.Contains("您有 2 封新邮件", WaitForPopup(host, "f@x"));
                // Exactly one login shows that the resumed scan used the saved row once.
                Assert.Equal(new[] { "fay:p5" }, pop.Logins());
                StopHost(host);
            }
        }
    }

    /// <summary>
    /// A small POP3 server: USER, PASS, STAT and QUIT over mailboxes given as user, password, message count.
    /// </summary>
    public class Pop3Server : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which is read back into Port.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Dictionary<string, object[]> boxes = new Dictionary<string, object[]>();
        private readonly List<string> logins = new List<string>();
        public readonly int Port;

        public Pop3Server(params object[] mailboxes)
        {
            // The arguments come in threes, user then password then message count; for example,
            // "fay", "p5", 2 maps fay to { "p5", 2 }.
            for (int i = 0; i < mailboxes.Length; i += 3) boxes[(string)mailboxes[i]] = new[] { mailboxes[i + 1], mailboxes[i + 2] };
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread accept = new Thread(delegate()
            {
                // Each connection is served on its own thread; stopping the listener makes
                // AcceptTcpClient throw, which ends this loop.
                try { while (true) { TcpClient c = listener.AcceptTcpClient(); new Thread(() => Serve(c)) { IsBackground = true }.Start(); } }
                catch (SocketException) { }
            });
            accept.IsBackground = true;
            accept.Start();
        }

        /// <summary>
        /// The port is free for a moment after Stop, so a connection to it is normally refused.
        /// </summary>
        public static int ClosedPort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public string[] Logins()
        {
            lock (logins) return logins.ToArray();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (StreamReader r = new StreamReader(client.GetStream()))
            using (StreamWriter w = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true })
            {
                w.WriteLine("+OK ready");
                string user = null, line;
                object[] box = null;
                while ((line = r.ReadLine()) != null)
                {
                    string[] cmd = line.Split(new[] { ' ' }, 2);
                    switch (cmd[0].ToUpperInvariant())
                    {
                        case "USER": user = cmd[1]; w.WriteLine("+OK"); break;
                        case "PASS":
                            // Every PASS attempt is recorded, refused ones included, so the tests
                            // can see wrong passwords too.
                            lock (logins) logins.Add(user + ":" + cmd[1]);
                            box = boxes.ContainsKey(user) && (string)boxes[user][0] == cmd[1] ? boxes[user] : null;
                            w.WriteLine(box != null ? "+OK" : "-ERR refused");
                            break;
                        // The size is faked as 100 per message, so a box of 3 answers +OK 3 300.
                        case "STAT": w.WriteLine("+OK " + box[1] + " " + (int)box[1] * 100); break;
                        case "QUIT": w.WriteLine("+OK"); return;
                        default: w.WriteLine("-ERR"); break;
                    }
                }
            }
        }

        public void Dispose()
        {
            // Stopping the listener ends the accept thread; connections already open finish on
            // their own threads.
            listener.Stop();
        }
    }
}
