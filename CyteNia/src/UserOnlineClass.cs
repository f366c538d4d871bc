/*
 * Watches one online user for a timeout. Start launches a lowest-priority background thread that
 * wakes every 30 seconds and, once more than a minute has passed since OnlineTime, marks the user
 * as not logged in on the web in the Access database and deletes the login file. The owner keeps
 * the user alive by updating OnlineTime, and Stop aborts the thread, which ends monitoring without
 * that logout.
 */
using System;
using System.Windows.Forms;
using CysabexStudioClass;
using System.Data;
using System.IO;
using System.Threading;
using CysabexStudioClass.Data;
namespace CyteNia
{
    /// <summary>
    /// 用户在线类，用来判断用户是否继续在线
    /// </summary>
    public class UserOnlineClass
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string Id;

        /// <summary>
        /// 用户上线时间点
        /// </summary>
        public DateTime OnlineTime;

        /// <summary>
        /// 登录标识文件的完全路径
        /// </summary>
        public string _filePath;

        /// <summary>
        ///  用户上线处理
        /// </summary>
        public UserOnlineClass(string id)
        {
            Id = id;
           
            OnlineTime = DateTime.Now;
           

        }

        Thread Wthread;
        bool IsRun = true;
      
        public void Start()
        {
            Wthread = new Thread(UserOnline);
            Wthread.IsBackground = true;
            Wthread.Priority = ThreadPriority.Lowest;
            Wthread.Start();
        }

        public void Stop()
        {
            if (Wthread == null)
            {
                return;
            }
            Wthread.Abort();
        }

        /// <summary>
        /// 用户是否继续在线处理
        /// </summary>
        void UserOnline()
        {
            do
            {
                Thread.Sleep(30000);
                // Example: with the last refresh at 0s, a check at 45s sees 0.75 minutes and keeps
                // waiting, while the next check at 75s sees 1.25 minutes and logs out.
                if (DateTime.Now.Subtract(OnlineTime).TotalMinutes > 1)
                {
                    UserLogout();
                    break;
                }

            } while (true);



        }


        private void UserLogout()
        {
            try
            {
                OleDBb oleDB = new OleDBb("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Application.StartupPath + "\\DataBase\\SelnoRexDb.mdb");
                try
                {
                    // Single quotes are doubled so the id stays inside the quoted SQL literal, and
                    // a null id becomes empty.
                    string safeId = (Id ?? "").Replace("'", "''");
                    DataTable tmptable = oleDB.DTList("Select * From UserList Where UserId='" + safeId + "'");
                    // A null table means the lookup failed; only the database step is skipped and
                    // the file is still deleted below.
                    if (tmptable != null)
                    {
                        if (tmptable.Rows.Count > 0)
                        {
                            tmptable.Rows[0]["IsWebLogin"] = false;
                            // Only the first matching row is changed, then written back using the
                            // same select query.
                            oleDB.OleDbUpDate(tmptable, "UserList", "Select * From UserList Where UserId='" + safeId + "'");
                        }
                        tmptable.Dispose();
                    }

                }
                catch
                {

                }


            }
            catch
            {

            }
            try
            {
                // Deleting the file raises the watcher's Deleted event in CyteNia, which
                // broadcasts the logout and removes this entry from the list.
                File.Delete(_filePath);
            }
            catch
            {

            }

        }
    }
}
