/*
 * Runs the example server host as a separate Mono process against a temporary server root and
 * checks the lines it prints as .ulogin files in SelnoRexWeb/UserOnlineInfo come and go. The test
 * expects a WLG broadcast with the user id when a file is created and a UDN broadcast when it is
 * deleted or goes stale, and neither after the service stops.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace SelnoRex.Tests
{
    public class CyteNiaTests
    {
        [Fact]
        public void WebUsersAreBroadcastOnlineAndOfflineUntilTheServiceStops()
        {
            using (ServerRoot root = new ServerRoot())
            {
                root.AddUser("u1", "1001", "secret", "Alice", "g1", "N", true);
                // u1 starts marked as logged in on the web, so the test can later see its timeout
                // reset the flag to 0.
                root.Sql("UPDATE UserList SET IsWebLogin=1");
                string dir = root.Path + "/SelnoRexWeb/UserOnlineInfo/";
                Directory.CreateDirectory(dir);
                // A login file that exists before the service starts must still be announced.
                File.WriteAllText(dir + "u1.ulogin", "x");
                foreach (string f in Directory.GetFiles(ServerRoot.Repo + "/examples/ServerHost/bin"))
                {
                    File.Copy(f, root.Path + "/" + Path.GetFileName(f));
                }
                List<string> lines = new List<string>();
                ProcessStartInfo psi = new ProcessStartInfo("mono", root.Path + "/ServerHost.exe");
                psi.UseShellExecute = false;
                psi.RedirectStandardInput = true;
                psi.RedirectStandardOutput = true;
                // MONO_IOMAP lets Mono resolve the plug-in's Windows-style paths on this file
                // system.
                psi.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (Process host = Process.Start(psi))
                {
                    // Output arrives on another thread, so the list is locked both here and in
                    // waitFor.
                    host.OutputDataReceived += delegate(object s, DataReceivedEventArgs e) { lock (lines) { if (e.Data != null) lines.Add(e.Data); } };
                    host.BeginOutputReadLine();
                    Func<string, int, bool> waitFor = delegate(string line, int seconds)
                    {
                        for (int i = 0; i < seconds * 10; i++)
                        {
                            lock (lines) { if (lines.Contains(line)) return true; }
                            // About every ten seconds (100 polls of 100 ms) u2's file is appended
                            // to while it exists, which keeps it fresh so that it never times out.
                            if (i % 100 == 0 && File.Exists(dir + "u2.ulogin")) File.AppendAllText(dir + "u2.ulogin", "x");
                            Thread.Sleep(100);
                        }
                        return false;
                    };

                    Assert.True(waitFor("SendToAll WLG u1", 10));
                    File.WriteAllText(dir + "u2.ulogin", "x");
                    // The id is the file name before .ulogin with its dot kept, as the expected
                    // u.3 line shows.
                    File.WriteAllText(dir + "u.3.ulogin", "x");
                    Assert.True(waitFor("SendToAll WLG u2", 10));
                    Assert.True(waitFor("SendToAll WLG u.3", 10));
                    File.Delete(dir + "u.3.ulogin");
                    Assert.True(waitFor("SendToAll UDN u.3", 10));
                    // The pause puts u5's file a few seconds after u1's, so their timeouts come
                    // apart and the database can be moved between them.
                    Thread.Sleep(3000);
                    File.WriteAllText(dir + "u5.ulogin", "x");

                    // u1 times out, then u5, made a few seconds later, times out while the database is
                    // away; u2 is appended to every ten seconds and stays.
                    Assert.True(waitFor("SendToAll UDN u1", 120));
                    // With the database file renamed away, the u5 timeout must still be broadcast
                    // and its file removed.
                    File.Move(root.Path + "/DataBase/SelnoRexDb.mdb", root.Path + "/DataBase/away.mdb");
                    Assert.True(waitFor("SendToAll UDN u5", 40));
                    File.Move(root.Path + "/DataBase/away.mdb", root.Path + "/DataBase/SelnoRexDb.mdb");
                    Assert.False(File.Exists(dir + "u5.ulogin"));
                    // u1's timeout must also reset its web-login flag in the database.
                    Assert.Equal("0", root.Sql("SELECT IsWebLogin FROM UserList WHERE UserId='u1'"));
                    Assert.False(File.Exists(dir + "u1.ulogin"));
                    Assert.True(File.Exists(dir + "u2.ulogin"));

                    // An empty line makes the host call StopService; the host then reads input
                    // until the input is closed.
                    host.StandardInput.WriteLine();
                    Assert.True(waitFor("stopped", 10));
                    // These changes come after the stop and must produce no lines, which is
                    // checked after the wait.
                    File.WriteAllText(dir + "u4.ulogin", "x");
                    File.Delete(dir + "u2.ulogin");
                    Thread.Sleep(3000);
                    host.StandardInput.Close();
                    Assert.True(host.WaitForExit(10000));
                    lock (lines)
                    {
                        Assert.DoesNotContain("SendToAll WLG u4", lines);
                        Assert.DoesNotContain("SendToAll UDN u2", lines);
                    }
                }
            }
        }
    }
}
