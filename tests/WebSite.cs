/*
 * Starts the ASP.NET site once for all test classes in the "web" collection and gives each test a
 * small browser to drive it. WebSite makes a ServerRoot, seeds it with groups and users, launches
 * web.sh on a free loopback port and waits until Index.aspx answers; Dispose stops the script and
 * deletes the root. WebSession keeps cookies, the current URL and HTML, and builds every postback
 * from the hidden fields of the last HTML page, so a Get must load a page before Post, PostFile or
 * ClickLink is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Xunit;

namespace SelnoRex.Tests
{
    /// <summary>
    /// The web site started by scripts/web.sh in its own server root, with two work groups and four users.
    /// </summary>
    public class WebSite : IDisposable
    {
        public readonly ServerRoot Root = new ServerRoot();
        public readonly string BaseUrl;

        public WebSite()
        {
            // Binding port 0 lets the OS pick a free port, which is read and then released for the
            // site to take.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            // g2 (Sales) has parent g1, which is how it nests under Office in the tree; g1 and g3
            // both have parent '1'.
            Root.Sql("INSERT INTO WorkGroup VALUES ('g1','Office','1',1); INSERT INTO WorkGroup VALUES ('g2','Sales','g1',1); INSERT INTO WorkGroup VALUES ('g3','Lab','1',2)");
            Root.AddUser("u1", "1001", "secret", "Alice", "g1", "N", true);
            Root.AddUser("u2", "1002", "secret", "Bob", "g1", "A", true);
            Root.AddUser("u3", "2001", "secret", "Carol", "g2", "Y", true);
            Root.AddUser("u4", "1003", "secret", "Dave", "g1", "N", true);
            ServerRoot.Run("sh", ServerRoot.Repo + "/scripts/web.sh start " + Root.Path + " " + port);
            // Polls up to 120 times, 500 ms apart, about a minute; a refused connection raises
            // WebException until the server listens.
            for (int i = 0; i < 120; i++)
            {
                try { new WebSession(this).Get("Index.aspx"); return; } catch (WebException) { Thread.Sleep(500); }
            }
        }

        public void Dispose()
        {
            ServerRoot.Run("sh", ServerRoot.Repo + "/scripts/web.sh stop " + Root.Path);
            Root.Dispose();
        }
    }

    /// <summary>
    /// xUnit builds one WebSite for the collection, passes it to each test class constructor and
    /// disposes it after the last test; tests in one collection do not run in parallel.
    /// </summary>
    [CollectionDefinition("web")]
    public class WebCollection : ICollectionFixture<WebSite> { }

    /// <summary>
    /// A browser's part: cookies, and postbacks that send back the page's hidden fields.
    /// </summary>
    public class WebSession
    {
        private readonly WebSite site;
        /// <summary>
        /// Public so two sessions can share one login by sharing the container.
        /// </summary>
        public CookieContainer Cookies = new CookieContainer();
        public Uri Url;
        public string Html;

        public WebSession(WebSite site)
        {
            this.site = site;
        }

        public string Get(string path)
        {
            // Relative paths resolve against the current page, or against the base URL before any
            // page was loaded; a leading slash starts at the site root.
            return Send((HttpWebRequest)WebRequest.Create(new Uri(Url ?? new Uri(site.BaseUrl), path)), null, null);
        }

        /// <summary>Posts the current page back with its hidden fields and the given name/value pairs.</summary>
        public string Post(params string[] fields)
        {
            Dictionary<string, string> form = FormFields(fields);
            StringBuilder body = new StringBuilder();
            foreach (KeyValuePair<string, string> f in form)
            {
                body.Append(HttpUtility.UrlEncode(f.Key)).Append('=').Append(HttpUtility.UrlEncode(f.Value)).Append('&');
            }
            return Send((HttpWebRequest)WebRequest.Create(Url), "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(body.ToString()));
        }

        /// <summary>Posts the current page back as multipart/form-data, with one file.</summary>
        public string PostFile(string fileField, string fileName, byte[] content, params string[] fields)
        {
            Dictionary<string, string> form = FormFields(fields);
            string boundary = "----selnorex" + Guid.NewGuid().ToString("N");
            MemoryStream body = new MemoryStream();
            foreach (KeyValuePair<string, string> f in form)
            {
                Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
            }
            Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            body.Write(content, 0, content.Length);
            Write(body, "\r\n--" + boundary + "--\r\n");
            return Send((HttpWebRequest)WebRequest.Create(Url), "multipart/form-data; boundary=" + boundary, body.ToArray());
        }

        /// <summary>Clicks the page's postback link with that text.</summary>
        public string ClickLink(string linkText)
        {
            // The page writes postback calls with &#39; for quotes; the two captured groups become
            // the event target and argument.
            Match m = Regex.Match(Html, "__doPostBack\\(&#39;([^&]*)&#39;,&#39;([^&]*)&#39;\\)\">" + linkText + "<");
            Assert.True(m.Success, "no link " + linkText);
            return Post("__EVENTTARGET", m.Groups[1].Value, "__EVENTARGUMENT", m.Groups[2].Value);
        }

        public byte[] LastBytes;

        private static void Write(Stream s, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            s.Write(b, 0, b.Length);
        }

        /// <summary>The page's hidden fields, then the given name/value pairs.</summary>
        private Dictionary<string, string> FormFields(string[] fields)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            // Only hidden inputs written with their attributes in exactly the order type, name,
            // id, value are picked up; values are HTML-decoded back to what a browser would send.
            foreach (Match m in Regex.Matches(Html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
            {
                form[m.Groups[1].Value] = HttpUtility.HtmlDecode(m.Groups[2].Value);
            }
            // Cleared so a target left in the page does not fire again; the given pairs, read two
            // at a time, then override any field.
            form["__EVENTTARGET"] = "";
            form["__EVENTARGUMENT"] = "";
            for (int i = 0; i < fields.Length; i += 2) { form[fields[i]] = fields[i + 1]; }
            return form;
        }

        private string Send(HttpWebRequest request, string contentType, byte[] body)
        {
            request.CookieContainer = Cookies;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                using (Stream s = request.GetRequestStream()) { s.Write(body, 0, body.Length); }
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (MemoryStream ms = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(ms);
                // Every response lands in LastBytes, but Url and Html change only for text/html,
                // so a file download keeps the page it was clicked from.
                LastBytes = ms.ToArray();
                if (response.ContentType.StartsWith("text/html"))
                {
                    // ResponseUri is the address after redirects, which is how tests see a login
                    // bounce to Index.aspx.
                    Url = response.ResponseUri;
                    Html = Encoding.UTF8.GetString(LastBytes);
                }
                return Encoding.UTF8.GetString(LastBytes);
            }
        }
    }
}
