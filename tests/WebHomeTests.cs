/*
 * Checks the home side of the web site: login through Index.aspx, the work-group tree with each
 * member's status, user search, and the two timers that keep a heartbeat file and pull in queued
 * messages. All classes in the "web" collection share one site and database, so tests that change
 * a user's row put it back or reset it before relying on it.
 */
using System.Data;
using System.IO;
using Xunit;

namespace SelnoRex.Tests
{
    [Collection("web")]
    public class WebHomeTests
    {
        private readonly WebSite site;

        public WebHomeTests(WebSite site)
        {
            this.site = site;
        }

        private WebSession LogIn(string userNo)
        {
            WebSession web = new WebSession(site);
            web.Get("Index.aspx?UserNo=" + userNo + "&UserPass=secret");
            Assert.EndsWith("/user/Mainhome.aspx", web.Url.AbsolutePath);
            return web;
        }

        [Fact]
        public void LoginOpensTheHomePageOnlyForTheRightPassword()
        {
            WebSession web = new WebSession(site);
            web.Get("user/Mainhome.aspx");
            Assert.EndsWith("/Index.aspx", web.Url.AbsolutePath);

            web.Post("UserNo", "1003", "UserPass", "wrong", "btnLogin", "登录");
            Assert.EndsWith("/Index.aspx", web.Url.AbsolutePath);
            Assert.Contains("用户名、密码错误", web.Html);
            // An empty number is refused too, and the IsWebLogin column of u4 stays 0 until the
            // right password is posted.
            web.Post("UserNo", "", "UserPass", "secret", "btnLogin", "登录");
            Assert.EndsWith("/Index.aspx", web.Url.AbsolutePath);
            Assert.Equal("0", site.Root.Sql("SELECT IsWebLogin FROM UserList WHERE UserId='u4'"));

            web.Post("UserNo", "1003", "UserPass", "secret", "btnLogin", "登录");
            Assert.EndsWith("/user/Mainhome.aspx", web.Url.AbsolutePath);
            Assert.Contains("Dave(1003)", web.Html);
            Assert.Equal("1", site.Root.Sql("SELECT IsWebLogin FROM UserList WHERE UserId='u4'"));
        }

        [Fact]
        public void HomeShowsTheGroupTreeAndTheMembersOfTheGroupClicked()
        {
            // u4 may still be marked as logged in by the login test; resetting it to 0 makes it
            // show offline.
            site.Root.Sql("UPDATE UserList SET IsWebLogin=0 WHERE UserId='u4'");
            WebSession web = LogIn("1001");
            Assert.Contains("<span id=\"labUserinfo\" title=\"u1\">Alice(1001)</span>", web.Html);
            Assert.Matches("Office</a>.*Sales</a>.*Lab</a>", web.Html.Replace("\n", ""));
            Assert.Contains("TreeUserList_0_0_txt", web.Html);   // Sales is nested under Office
            // Icons follow the UserOnline column and web login: A gives s94-3 busy, a user logged
            // in on the web gets sWeb-1, N without a web login gives s94-2, and Y (u3 below) gives
            // s94-1.
            Assert.Matches("s94-3.png\" />\\s*<span[^>]*>繁忙</span>\\s*Bob\\(1002\\)", web.Html);
            Assert.Matches("sWeb-1.png\" />\\s*<span[^>]*>在线</span>\\s*Alice\\(1001\\)", web.Html);
            Assert.Matches("s94-2.png\" />\\s*<span[^>]*>离线</span>\\s*Dave\\(1003\\)", web.Html);
            Assert.Contains("openmsgform('u2')", web.Html);
            // The signed-in user gets no chat link to themselves, and u3 is absent because the
            // first view lists only the members of the home group g1.
            Assert.DoesNotContain("openmsgform('u1')", web.Html);
            Assert.DoesNotContain("Carol", web.Html);

            web.ClickLink("Sales");
            Assert.Matches("s94-1.png\" />\\s*<span[^>]*>在线</span>\\s*Carol\\(2001\\)", web.Html);
            Assert.DoesNotContain("Bob(1002)", web.Html);
            // Changing the row and pressing refresh redraws the clicked group from the database;
            // the row is set back to Y afterwards for later tests.
            site.Root.Sql("UPDATE UserList SET UserOnline='A' WHERE UserId='u3'");
            web.Post("btn_Refresh", "刷新");
            Assert.Matches("繁忙</span>\\s*Carol\\(2001\\)", web.Html);
            site.Root.Sql("UPDATE UserList SET UserOnline='Y' WHERE UserId='u3'");
        }

        [Fact]
        public void SearchFindsUsersByPartOfANameOrANumber()
        {
            WebSession web = LogIn("1001");
            // "aro" matches inside a name, "100" inside the numbers 1001 to 1003 but not 2001, and
            // a blank query falls back to the home group's list.
            web.Post("txtSearchUser", "aro", "btn_SearchUser", "搜索");
            Assert.Contains("Carol(2001)", web.Html);
            Assert.DoesNotContain("Bob(1002)", web.Html);
            web.Post("txtSearchUser", "100", "btn_SearchUser", "搜索");
            Assert.Contains("Alice(1001)", web.Html);
            Assert.Contains("Bob(1002)", web.Html);
            Assert.DoesNotContain("Carol(2001)", web.Html);
            web.Post("txtSearchUser", " ", "btn_SearchUser", "搜索");
            Assert.Contains("Alice(1001)", web.Html);
            Assert.DoesNotContain("Carol(2001)", web.Html);
        }

        [Fact]
        public void HeartbeatAndIncomingMessagesComeWithTheTimers()
        {
            string heartbeat = site.Root.Path + "/SelnoRexWeb/UserOnlineInfo/u1.ulogin";
            // Deleting the heartbeat file shows that login creates it again; the timer postback
            // must then make it longer.
            File.Delete(heartbeat);
            WebSession web = LogIn("1001");
            long length = new FileInfo(heartbeat).Length;
            web.Post("__EVENTTARGET", "timer_UserOnline");
            Assert.True(new FileInfo(heartbeat).Length > length);

            DataSet ds = new DataSet();
            DataTable dt = ds.Tables.Add("Msg");
            foreach (string c in new[] { "IDs", "UserId", "ToUserId", "TDate", "MsgDetail" }) { dt.Columns.Add(c); }
            dt.Rows.Add("m1", "u3", "u1", "2026-12-13 10:00:00", "hello Alice");
            Directory.CreateDirectory(site.Root.Path + "/UserInfo/u1");
            // A queued message is a DataSet XML with inline schema, one row per message with id,
            // sender, recipient, time and text.
            ds.WriteXml(site.Root.Path + "/UserInfo/u1/UserTempMsg.xml", XmlWriteMode.WriteSchema);

            web.Post("__EVENTTARGET", "Timer_GetMsg");
            Assert.False(File.Exists(site.Root.Path + "/UserInfo/u1/UserTempMsg.xml"));
            // The first timer tick moves the row into WebLoginTemp/u1/u3/m1.webmsg, named by its
            // id, and deletes the XML; the second tick finds that file and shows an unread link
            // with a count of one.
            string[] lines = File.ReadAllLines(site.Root.Path + "/SelnoRexWeb/user/WebLoginTemp/u1/u3/m1.webmsg");
            Assert.Equal(new[] { "u3", "u1", "2026-12-13 10:00:00", "hello Alice" }, lines);
            web.Post("__EVENTTARGET", "Timer_GetMsg");
            Assert.Contains("onclick=\"openmsgform(&#39;u3&#39;)", web.Html);
            Assert.Contains("未读信息:1条", web.Html);
        }
    }
}
