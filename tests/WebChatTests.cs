/*
 * Drives the chat pages of the running web site as the signed-in user u1 (number 1001) and checks
 * the files they exchange with the server: outgoing messages dropped into ServerMsgList, incoming
 * ones read from per-user WebLoginTemp folders, and uploaded offline files placed under the
 * recipient's documents. Every test shares one WebSite fixture, so the constructor empties the
 * message folder first and the assertions can count its files.
 */
using System.IO;
using System.Text;
using Xunit;

namespace SelnoRex.Tests
{
    [Collection("web")]
    public class WebChatTests
    {
        /// <summary>
        /// Appended to a message text, this marker makes the message an offline-file notice rather
        /// than plain chat.
        /// </summary>
        private const string FileMark = "3092f46f-14b4-4114-9002-377a96ecb1d8";
        private readonly WebSite site;
        private readonly string msgList;

        public WebChatTests(WebSite site)
        {
            this.site = site;
            msgList = site.Root.Path + "/Server_Plug_in/Abet_File/ServerMsgList";
            foreach (string f in Directory.GetFiles(msgList)) { File.Delete(f); }
        }

        /// <summary>
        /// Logs in through Index.aspx query parameters, then opens the page; a leading slash
        /// resolves from the site root.
        /// </summary>
        private WebSession Open(string page)
        {
            WebSession web = new WebSession(site);
            web.Get("Index.aspx?UserNo=1001&UserPass=secret");
            web.Get(page);
            return web;
        }

        [Fact]
        public void ChatSendsTheTextToTheServerAndShowsItInTheConversation()
        {
            WebSession chat = Open("/user/MsgForm.aspx?userid=u2");
            Assert.Contains("Bob(1002)", chat.Html);
            WebSession show = new WebSession(site);
            // Sharing the cookie container puts the second session in the same login, so both
            // pages act for u1.
            show.Cookies = chat.Cookies;
            show.Get("user/Show.aspx?userid=u2");

            chat.Post("InputTextBox", "  ", "btn_Send", "发送");
            Assert.Empty(Directory.GetFiles(msgList));
            // The face code (/:12) is stored as an IMG tag, which Show later renders as ./Face/12;
            // the stored lines are a flag, sender u1, recipient u2, another flag, then the text.
            chat.Post("InputTextBox", "hi (/:12)", "btn_Send", "发送");
            string[] sent = File.ReadAllLines(Directory.GetFiles(msgList, "*.sisenmsg")[0]);
            Assert.Equal(new[] { "True", "u1", "u2", "False", "hi <IMG src=\"file:///CysabexStudioFaceImagesReplace200812\">" }, sent);

            show.Post("__EVENTTARGET", "Timer_1");
            Assert.Matches("Alice\\(1001\\) [-0-9: ]+</span><br /><span[^>]*>hi <IMG src=\"./Face/12\">", show.Html);
        }

        [Fact]
        public void ShowDisplaysWaitingMessagesOnceAndTheOfflineFileNotice()
        {
            string dir = site.Root.Path + "/SelnoRexWeb/user/WebLoginTemp/u1/u2/";
            Directory.CreateDirectory(dir);
            // Each .webmsg holds sender, recipient, time and text, one per line.
            File.WriteAllLines(dir + "m1.webmsg", new[] { "u2", "u1", "2026-12-13 10:00:00", "hello Alice" });
            File.WriteAllLines(dir + "m2.webmsg", new[] { "u2", "u1", "2026-12-13 10:01:00", "Q&A <draft>.doc" + FileMark });
            WebSession show = Open("/user/Show.aspx?userid=u2");
            show.Post("__EVENTTARGET", "Timer_1");
            Assert.Contains("Bob(1002) 2026-12-13 10:00:00</span><br />hello Alice", show.Html);
            Assert.Matches("Bob\\(1002\\) 2026-12-13 10:01:00</span><br />给您发送了离线文件:Q&amp;A &lt;draft&gt;.doc\\s*请在<a href=\"UserDocument.aspx\"", show.Html);
            // Shown messages are deleted, so each appears only once.
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void OfflineFileIsSavedOnlyInsideTheTargetsDocuments()
        {
            string docs = site.Root.Path + "/Documents";
            WebSession web = Open("/user/Sendfile.aspx?userid=u2");
            web.PostFile("SendFilePath", "plan.txt", Encoding.UTF8.GetBytes("the plan"), "btn_SendFile", "发送");
            string[] saved = Directory.GetFiles(docs + "/User Documents/u2/离线接收目录/1001");
            Assert.Single(saved);
            // The saved name keeps the extension and inserts the upload time, e.g. plan(yyyy-MM-dd
            // HH-mm-ss).txt.
            Assert.Matches("/plan\\(\\d{4}-\\d\\d-\\d\\d \\d\\d-\\d\\d-\\d\\d\\)\\.txt$", saved[0]);
            Assert.Equal("the plan", File.ReadAllText(saved[0]));
            Assert.Contains("plan.txt" + FileMark, File.ReadAllText(Directory.GetFiles(msgList)[0]));

            // The targets are ".." and its encoded backslash and slash forms, requested relative
            // to the current /user/ page; none may store a file or send a message, so the whole
            // root still holds one .txt file and one message file afterwards.
            foreach (string target in new[] { "..", "..%5Cu2", "u2%2Fx" })
            {
                web.Get("Sendfile.aspx?userid=" + target);
                web.PostFile("SendFilePath", "evil.txt", Encoding.UTF8.GetBytes("x"), "btn_SendFile", "发送");
            }
            Assert.Single(Directory.GetFiles(site.Root.Path, "*.txt", SearchOption.AllDirectories));
            Assert.Single(Directory.GetFiles(msgList));
        }

        [Fact]
        public void DocumentsListDownloadAndDeleteTheUsersFiles()
        {
            string home = site.Root.Path + "/Documents/User Documents/u1/";
            Directory.CreateDirectory(home + "sub/deep");
            File.WriteAllText(home + "root.doc", "r");
            File.WriteAllText(home + "sub/a.doc", "content of a");
            WebSession web = Open("/user/UserDocument.aspx");
            Assert.Contains(">deep</a>", web.Html);
            // The one-byte root.doc shows as 0(KB), so sizes are whole kilobytes rounded down.
            Assert.Matches("<td>root.doc</td><td>\\d{4}-\\d\\d-\\d\\d \\d\\d:\\d\\d:\\d\\d</td><td>0\\(KB\\)</td>", web.Html);

            web.ClickLink("sub");
            Assert.Contains("<td>a.doc</td>", web.Html);
            Assert.DoesNotContain("root.doc", web.Html);
            // The download response is not HTML, so Url and Html stay on the listing page and its
            // delete link can still be clicked.
            web.ClickLink("下载");
            Assert.Equal("content of a", Encoding.UTF8.GetString(web.LastBytes));
            web.ClickLink("删除");
            Assert.False(File.Exists(home + "sub/a.doc"));
            Assert.DoesNotContain("a.doc", web.Html);
        }
    }
}
