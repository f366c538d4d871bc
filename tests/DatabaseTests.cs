/*
 * Checks the data layer against a temporary server root: CysabexData's login and its table reads
 * and saves, OleDBb's reads and saves on the same database, and the CysabexJM round trip. Each
 * database test builds its own ServerRoot and checks its results with direct SQL through root.Sql.
 */
using System.Data;
using CysabexStudioClass;
using CysabexStudioClass.Data;
using Xunit;

namespace SelnoRex.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void UserLoginAcceptsOnlyAnEnabledOfflineUserWithTheRightPassword()
        {
            using (ServerRoot root = new ServerRoot())
            {
                root.AddUser("u1", "1001", "secret", "Alice", "g1", "N", true);
                // u2 and u3 each differ from u1 in a single field, and both are refused below even
                // with the right password.
                root.AddUser("u2", "1002", "secret", "Bob", "g1", "N", false);
                root.AddUser("u3", "1003", "secret", "Carol", "g1", "Y", true);
                CysabexData site = new CysabexData(root.Path + "/SelnoRexWeb/");
                string id;

                Assert.False(site.UserLogin("1001", "wrong", out id));
                // A failed login must leave the web-login flag at 0.
                Assert.Equal("0", root.Sql("SELECT IsWebLogin FROM UserList WHERE UserId='u1'"));
                Assert.False(site.UserLogin("1002", "secret", out id));
                Assert.False(site.UserLogin("1003", "secret", out id));
                // Only now do the id, the flag and the last login time all change.
                Assert.True(site.UserLogin("1001", "secret", out id));
                Assert.Equal("u1", id);
                Assert.Equal("1", root.Sql("SELECT IsWebLogin FROM UserList WHERE UserId='u1'"));
                Assert.NotEqual("", root.Sql("SELECT UserLoginLastTime FROM UserList WHERE UserId='u1'"));

                // A site folder that does not exist yields false rather than an exception.
                Assert.False(new CysabexData(root.Path + "/missing/SelnoRexWeb").UserLogin("1001", "secret", out id));
            }
        }

        [Fact]
        public void CysabexDataReadsAndSavesRows()
        {
            using (ServerRoot root = new ServerRoot())
            {
                root.AddUser("u1", "1001", "secret", "Alice", "g1", "N", true);
                CysabexData site = new CysabexData(root.Path + "/SelnoRexWeb");
                string sql = "Select * From UserList Where UserId='u1'";
                DataTable dt = site.GetUserDataTable(sql);
                Assert.Equal("Alice", dt.Rows[0]["UserTName"]);

                dt.Rows[0]["UserTName"] = "Alicia";
                // The save gets the same select that loaded the rows, so the edited row is written
                // back.
                site.UpdateUserDataTable(dt, "UserList", sql);
                Assert.Equal("Alicia", root.Sql("SELECT UserTName FROM UserList WHERE UserId='u1'"));
                // An unknown table yields null rather than an exception.
                Assert.Null(site.GetUserDataTable("Select * From NoSuchTable"));
            }
        }

        [Fact]
        public void OleDBbSetsWebLoginBackAsUserOnlineClassDoes()
        {
            using (ServerRoot root = new ServerRoot())
            {
                root.AddUser("u1", "1001", "secret", "Alice", "g1", "N", true);
                root.Sql("UPDATE UserList SET IsWebLogin=1");
                // The path is given with backslashes, in the form a Jet connection string uses.
                OleDBb oleDB = new OleDBb("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + root.Path.Replace('/', '\\') + "\\DataBase\\SelnoRexDb.mdb");
                string sql = "Select * From UserList Where UserId='u1'";
                DataTable dt = oleDB.DTList(sql);
                dt.Rows[0]["IsWebLogin"] = false;
                oleDB.OleDbUpDate(dt, "UserList", sql);
                Assert.Equal("0", root.Sql("SELECT IsWebLogin FROM UserList WHERE UserId='u1'"));
                Assert.Null(oleDB.DTList("Select * From NoSuchTable"));
            }
        }

        [Fact]
        public void JMinGivesBackWhatJMoutStoredOnlyWithTheSameKey()
        {
            string stored = CysabexJM.JMout("pop3-pass", "0123456789");
            Assert.NotEqual("pop3-pass", stored);
            Assert.Equal("pop3-pass", CysabexJM.JMin(stored, "0123456789"));
            string other;
            // A wrong key may throw on padding or may give other text, and both count as failing
            // to restore the original.
            try { other = CysabexJM.JMin(stored, "9876543210"); } catch (System.Security.Cryptography.CryptographicException) { other = null; }
            Assert.NotEqual("pop3-pass", other);
        }
    }
}
