/*
 * Declares the contracts that pluggable components implement: tools, messaging, server,
 * file-sending, and tab and web pages. It also declares the delegates and payload classes they
 * use. Components talk outward by raising events such as OnSend, OnSendData and OnSendFile, and
 * get data back through methods such as _ReceiveData, _UpdateUserList and _UserOnline. The
 * implementing types and the host are not here.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Drawing;

namespace PriteTix
{
    /// <summary>
    /// Besides identity, the tool carries settable login and server state, and it asks its host to
    /// resize or move the form through the two events rather than doing so itself.
    /// </summary>
    public interface SelnoRex_Tools_Interface
    {
        System.String _ID { get;}
        event OnRequestSetFormSizeEventArgsHandler OnSetFormSize;
        event OnRequestSetFormLocationEventArgsHandler OnSetFormLocation;

        string _Product { get;}
        string _Company { get;}

        void _Show();
        System.Drawing.Image _Icon { get;}

        System.String _UserNo { get; set; }
        System.String _UserId { get; set; }
        System.String _UserName { get; set; }
        System.String _UserPassWord { get; set; }
        System.Boolean _IsLogined { get; set; }

        System.String _ServerIp { get; set; }
    }

    /// <summary>
    /// Requests go out through the OnGetUserList and OnGetWorkGroup events, and the answers come
    /// back through _UpdateUserList and _UpdateWorkGroup as DataTables; their columns are not
    /// defined by this contract.
    /// </summary>
    public interface SelnoRex_Tools_Msg_Interface
    {
        System.String _ID { get;}
        event OnSendEventArgsHandler OnSendDate;
        event OnGetUserListHandler OnGetUserList;
        event OnGetWorkGroupHandler OnGetWorkGroup;
        event OnOpenUserMsgFormEventArgsHandler OnOpenUserMsgForm;
        string _Product { get;}

        void _ReceiveData(object oj);
        void _UpdateUserList(System.Data.DataTable userlist_dt);
        void _UpdateWorkGroup(System.Data.DataTable workgroup_dt);
        void _UserOnline(System.String userid, System.String user_online_type, System.String userip);
        void _UserOutLine(System.String userid);
        bool _IsOnline { get; set; }
    }

    /// <summary>
    /// Outgoing traffic is raised through OnSend or OnSendData, while incoming data and user
    /// presence are pushed in through the methods below.
    /// </summary>
    public interface SelnoRex_Server_Inteface
    {
        System.String _ID { get;}
        event OnSendEventArgsHandler OnSend;
        event OnSendDataEventArgsHandler OnSendData;
        string _Product { get;}
        string _Company { get;}
        string _ManageApplicationName { get;}

        void _ReceiveData(object oj);
        void _UserOnline(System.String userid, System.String user_online_type, System.String userip);
        void _UserOutLine(System.String userid);
        void StartService();
        void StopService();
    }

    public interface SelnoRex_Tools_SendFile_Interface
    {
        string _ID { get;}
        /// <summary>
        /// The property has no setter, but the List it returns can still be changed by callers.
        /// </summary>
        System.Collections.Generic.List<string> SendedList { get;}
        event OnSendFileEventArgsHandler OnSendFile;
        /// <summary>
        /// The finished file is identified by its path, with IsFinish giving the outcome.
        /// </summary>
        void _SendFileFinish(System.String filepath, System.Boolean IsFinish);
    }

    public interface SelnoRex_Page_Interface
    {
        Form _ParentFrom { get; }
        void _Load();
        void _OnSelected();
        bool _IsSelected { get; set; }
    }

    public interface SelnoRex_Page_Web_Interface
    {
        event OnCloseWebPageEventArgsHandler OnCloseWebPage;
        string Url { get; }
        bool IsWebBrowserContextMenuEnabled { get; }
        bool IsShowToolBar { get; }
        bool IsNewWindow { get; }
        void _OnSelected();
        bool _IsSelected { get; set; }
    }

    public delegate void OnSendEventArgsHandler(object sender, CysabexSendEventArgs e);
    /// <summary>
    /// The members have no explicit numbers, so they are 0, 1 and 2 in order; reordering them
    /// changes any stored or sent numeric value.
    /// </summary>
    public enum CysabexSendtoType
    {
        SendToUser,
        SendToAll,
        SendToSevice
    }
    /// <summary>
    /// Fields are public with no validation. Detail is typed object, so receivers must cast it.
    /// </summary>
    public class CysabexSendEventArgs
    {
        public System.String SenderID;
        public System.String ToUserID;
        public System.Byte[] SendBytes;
        public PriteTix.CysabexSendtoType SendToType;
        public System.Boolean IsMsg;
        public System.Object Detail;
    }

    public delegate void OnSendDataEventArgsHandler(object sender, CysabexSendDataEventArgs Datas);
    /// <summary>
    /// This is a narrower payload than CysabexSendEventArgs, without SenderID, IsMsg or Detail.
    /// </summary>
    public class CysabexSendDataEventArgs
    {
        public System.String ToUserID;
        public System.Byte[] SendBytes;
        public PriteTix.CysabexSendtoType SendToType;
    }

    public delegate void OnSendFileEventArgsHandler(object sender, CysabexSendFileEventArgs e);
    public class CysabexSendFileEventArgs
    {
        public System.String ToUserID;
        public System.String FilePath;
    }


    /// <summary>
    /// Plain EventArgs carries no data; raising the event is itself the request.
    /// </summary>
    public delegate void OnGetUserListHandler(object sender, EventArgs e);
    public delegate void OnGetWorkGroupHandler(object sender, EventArgs e);
    public delegate void OnOpenUserMsgFormEventArgsHandler(object sender,string userid);
    public delegate void OnRequestSetFormSizeEventArgsHandler(object sender,System.Drawing.Size size);
    public delegate void OnRequestSetFormLocationEventArgsHandler(object sender,System.Drawing.Point point);
    public delegate void OnCloseWebPageEventArgsHandler(object sender,EventArgs e);
}
