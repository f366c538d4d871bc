/*
 * Builds a throwaway server folder under the system temp directory, fills it by running the
 * repository's make-db.sh script, and exposes the resulting database to tests through the sqlite3
 * command-line tool. The repository root is found once, statically, by walking up from the test
 * binaries, and both the setup script and Run depend on it. Dispose removes the whole folder.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SelnoRex.Tests
{
    /// <summary>
    /// A temporary server root with a database made from the shipped schema.
    /// </summary>
    public class ServerRoot : IDisposable
    {
        public static readonly string Repo = FindRepo();
        public readonly string Path;

        public ServerRoot()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "selnorex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Run("sh", Repo + "/scripts/make-db.sh " + Path);
        }

        public string Db
        {
            get { return Path + "/DataBase/SelnoRexDb.mdb"; }
        }

        /// <summary>Runs SQL on the database with sqlite3 and returns what it prints.</summary>
        public string Sql(string sql)
        {
            // Each double quote in the SQL gets a backslash so the statement stays one quoted
            // argument; the output is trimmed so a single value compares directly, e.g. "0".
            return Run("sqlite3", "\"" + Db + "\" \"" + sql.Replace("\"", "\\\"") + "\"").Trim();
        }

        public void AddUser(string id, string no, string pass, string name, string group, string online, bool enabled)
        {
            // The password is hashed with the site's own CysabexData helper, so a later login with
            // the plain text matches the stored value.
            string md5 = new CysabexData(Path + "/SelnoRexWeb").MD5String(pass, true);
            Sql(string.Format("INSERT INTO UserList (UserId,UserNo,UserPass,UserTName,WorkGroupId,RoleId,UserOnline,IsWebLogin,UserState) VALUES ('{0}','{1}','{2}','{3}','{4}','1','{5}',0,{6})",
                id, no, md5, name, group, online, enabled ? 1 : 0));
        }

        public static string Run(string file, string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo(file, args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                // Standard output is drained before WaitForExit, so a child that prints more than
                // the pipe buffer holds cannot leave both processes waiting.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) { throw new Exception(file + " " + args + " exited with " + p.ExitCode); }
                return output;
            }
        }

        private static string FindRepo()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(System.IO.Path.Combine(dir, "SelnoRex.slnx")))
            {
                // The trailing slash is trimmed first, otherwise GetDirectoryName of "/a/b/"
                // returns "/a/b" and the loop would not climb.
                dir = System.IO.Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }

        public void Dispose()
        {
            try { Directory.Delete(Path, true); } catch { }
        }
    }
}
