/*
 * Tracks which users are online by watching a folder under the application directory for files
 * ending in .ulogin, where each file name without its extension is a user id. StartService sets up
 * the watcher on a background thread, and each create, change or delete event gets its own
 * background worker thread, which receives the file path through the thread's Name. A created file
 * adds a UserOnlineClass to the shared list, starts its timeout monitor and broadcasts to all
 * clients through OnSendData. A changed file refreshes that user's OnlineTime, and a deleted file
 * broadcasts a second message, then removes and stops the entry.
 */
using System;
using System.Collections.Generic;
using PriteTix;
using CysabexStudioClass;
using System.Windows.Forms;
using System.Threading;
using System.IO;
namespace CyteNia
{
    public class CyteNia : SelnoRex_Server_Inteface
    {


        Thread work_thread;
        FileSystemWatcher Fsw;
        public CyteNia()
		{
          

		}

        /// <summary>
        /// Shared by all worker threads, so every read or change happens inside a lock on the list
        /// itself.
        /// </summary>
        List<UserOnlineClass> OnlineUserList = new List<UserOnlineClass>();

        public event PriteTix.OnSendDataEventArgsHandler OnSendData;
       
        public event PriteTix.OnSendEventArgsHandler OnSend;

        public void StartService()
        {

            work_thread = new Thread(StartWork);
            work_thread.IsBackground = true;
            work_thread.Start(); 

        }

        /// <summary>
        /// 停止此服务
        /// </summary>
        public void StopService()
        {
            work_thread.Abort();
            try
            {
                if (Fsw != null)
                {
                    // Events are turned off before Dispose, so the watcher starts no further
                    // worker threads while it is being torn down.
                    Fsw.EnableRaisingEvents = false;
                    Fsw.Dispose();
                }
            }
            catch
            {

            }

        }


        /// <summary>
        /// 插件的制作者
        /// </summary>
        public string _Company
        {
            get { return "CysabexStudio"; }
        }

        /// <summary>
        /// 插件的组件ID
        /// </summary>
        public string _ID
        {
            get { return "c1a5dee3-6ed1-4445-a653-2f8d3b4bbc88"; }
        }

        /// <summary>
        /// 插件的插件控制类型名称
        /// </summary>
        public string _ManageApplicationName
        {
            get { return ""; }
        }

        /// <summary>
        /// 插件的组件名称
        /// </summary>
        public string _Product
        {
            get { return "布谷鸟Web服务程序"; }
        }

        /// <summary>
        /// 服务器接受数据函数
        /// </summary>
        public void _ReceiveData(object oj)
        {
           
           
        }


        /// <summary>
        /// 用户上线时需要的处理动作
        /// </summary>
        public void _UserOnline(string userid, string user_online_type, string userip)
        {
           
        }

        /// <summary>
        /// 用户退出时需要的处理动作
        /// </summary>
        public void _UserOutLine(string userid)
        {
           
           
        }


        void StartWork()
        {

            try
            {
                // The watcher below needs an existing folder, so it is created first; creating a
                // folder that already exists does nothing, and other failures are ignored.
                Directory.CreateDirectory(Path.Combine(Application.StartupPath, "SelnoRexWeb", "UserOnlineInfo"));
            }
            catch
            {

            }

            Fsw = new FileSystemWatcher(Path.Combine(Application.StartupPath, "SelnoRexWeb", "UserOnlineInfo"), "*.ulogin");
            Fsw.Created += new FileSystemEventHandler(Fsw_Created);
            Fsw.Changed += new FileSystemEventHandler(Fsw_Changed);
            Fsw.Deleted += new FileSystemEventHandler(Fsw_Deleted);

            Fsw.EnableRaisingEvents = true;

            // Files that existed before the watcher started raise no Created event, so they are
            // fed through the same path here after events are enabled.
            ReScanUserList();


        }

        void Fsw_Created(object sender, FileSystemEventArgs e)
        {
            Thread Wthread = new Thread(doonlinework_fun);
            // The full path reaches the worker through the thread name, because the worker method
            // takes no parameters.
            Wthread.Name = e.FullPath;
            Wthread.IsBackground = true;
            Wthread.Start();

        }

        private void doonlinework_fun()
        {

            string filename = Path.GetFileNameWithoutExtension(Path.GetFileName(Thread.CurrentThread.Name));
            try
            {
                UserOnlineClass userOnline = new UserOnlineClass(filename);
                userOnline._filePath = Thread.CurrentThread.Name;
                lock (OnlineUserList)
                {
                    // The entry is listed before its monitor starts, so Changed events for this id
                    // can already find it and refresh OnlineTime.
                    OnlineUserList.Add(userOnline);
                }
                userOnline.Start();
                UserOnline(userOnline.Id);
            }
            catch
            {

            }



        }

        void Fsw_Changed(object sender, FileSystemEventArgs e)
        {

            Thread Wthread = new Thread(dochangework_fun);
            Wthread.Name = e.FullPath;
            Wthread.IsBackground = true;
            Wthread.Start();


        }

        private void dochangework_fun()
        {

            string userid = Path.GetFileNameWithoutExtension(Path.GetFileName(Thread.CurrentThread.Name));
            try
            {
                lock (OnlineUserList)
                {
                    foreach (UserOnlineClass item in OnlineUserList)
                    {
                        if (item.Id == userid)
                        {
                            // Each write to the file counts as a heartbeat: only the first entry
                            // with this id gets the current time, which resets the timeout its
                            // monitor checks.
                            item.OnlineTime = DateTime.Now;
                            break;
                        }
                    }
                }

            }
            catch
            {

            }
        }

        void Fsw_Deleted(object sender, FileSystemEventArgs e)
        {
            Thread Wthread = new Thread(dodelwork_fun);
            Wthread.Name = e.FullPath;
            Wthread.IsBackground = true;
            Wthread.Start();
        }

        private void dodelwork_fun()
        {

            string userid = Path.GetFileNameWithoutExtension(Path.GetFileName(Thread.CurrentThread.Name));
            try
            {
                // Clients are told about the logout before the entry is removed, and the broadcast
                // goes out even when no entry with this id is in the list.
                UserOutline(userid);
                lock (OnlineUserList)
                {
                    foreach (UserOnlineClass item in OnlineUserList)
                    {
                        if (item.Id == userid)
                        {
                            // Leaving the loop right after Remove is required, because continuing
                            // a foreach over a List after changing it throws
                            // InvalidOperationException.
                            OnlineUserList.Remove(item);
                            item.Stop();
                            break;
                        }
                    }
                }
            }
            catch
            {

            }
        }



        /// <summary>
        /// 用户上线
        /// </summary>
        void UserOnline(string userid)
        {
            try
            {
                CysabexSendDataEventArgs tmpSendArg = new CysabexSendDataEventArgs();
                // The payload is a two-element array holding a message tag and the user id, turned
                // into bytes by ObjectConvert and sent to every client.
                tmpSendArg.SendBytes = ObjectConvert.ObjectToBytes(new object[] { "WLG", userid });
                tmpSendArg.SendToType = CysabexSendtoType.SendToAll;
                OnSendData(this, tmpSendArg);


            }
            catch
            {

            }
        }

        /// <summary>
        /// 用户下线
        /// </summary>
        void UserOutline(string userid)
        {

            try
            {

                CysabexSendDataEventArgs tmpSendArg = new CysabexSendDataEventArgs();
                tmpSendArg.SendBytes = ObjectConvert.ObjectToBytes(new object[] { "UDN", userid });
                tmpSendArg.SendToType = CysabexSendtoType.SendToAll;
                OnSendData(this, tmpSendArg);


            }
            catch
            {

            }


        }

        /// <summary>
        /// 服务启动前已存在的登录标识文件按新建处理
        /// </summary>
        void ReScanUserList()
        {
            foreach (string f in Directory.GetFiles(Fsw.Path, "*.ulogin"))
            {
                // Each existing file is replayed as a Created event built from the watcher's
                // folder and the file name, so it takes the same thread-per-file path as live
                // events.
                Fsw_Created(Fsw, new FileSystemEventArgs(WatcherChangeTypes.Created, Fsw.Path, Path.GetFileName(f)));
            }
        }
    }
}
