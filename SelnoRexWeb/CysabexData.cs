/*
 * Reads and writes an Access database through the Jet OLE DB provider. The constructor fixes the
 * database file path once, and each method opens its own short-lived connection with it. Login
 * looks up an active, offline user by number and MD5 password hash, then writes login fields back
 * into that row. Two general helpers fill a DataTable from any SQL text, or push a DataTable's
 * changes back using a select statement.
 */
using System;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Security.Cryptography;


public class CysabexData
{
    private String ConnStr;

    public CysabexData(String mapPath)
    {
        // Trailing slashes are trimmed so GetDirectoryName returns the parent folder:
        // "C:\site\web\" becomes "C:\site\web", then "C:\site", then
        // "C:\site\DataBase\SelnoRexDb.mdb".
        ConnStr = System.IO.Path.GetDirectoryName(mapPath.TrimEnd('\\', '/')) + "\\DataBase\\SelnoRexDb.mdb";
    }

    private String GetConnStr()
    {
        return ConnStr;
    }

    /// <summary>
    /// 检测用户登陆
    /// </summary>
    /// <param name="userno">用户编号</param>
    /// <param name="userpass">用户密码</param>
    /// <param name="userid">登陆成功时返回的用户ID</param>
    /// <returns></returns>
    public bool UserLogin(string userno, string userpass,out string userid)
    {
        userid = null;
        // OleDb binds "?" placeholders by position, so the two AddWithValue calls below must stay
        // in this order; the "@" names are not used for matching.
        string sqlTxt = "Select * From UserList Where UserNo = ? And UserPass = ? And UserState = True And UserOnline ='N'";
        OleDbConnection conn = null;
        OleDbDataAdapter da = null;
        DataTable userDT = new DataTable("UserList");

        try
        {
            conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + ConnStr);
            da = new OleDbDataAdapter(sqlTxt, conn);
            da.SelectCommand.Parameters.AddWithValue("@UserNo", userno ?? "");
            // The password is compared as a 32-character lowercase hex MD5. If hashing fails, for
            // example on a null password, the null result becomes "".
            da.SelectCommand.Parameters.AddWithValue("@UserPass", MD5String(userpass, true) ?? "");
            da.Fill(userDT);
        }
        catch
        {
            // If connecting or filling fails, the method returns false with userid still null.
            userDT.Dispose();
            if (da != null)
                da.Dispose();
            if (conn != null)
            {
                conn.Close();
                conn.Dispose();
            }
            return false;
        }

        try
        {
            if (userDT.Rows.Count > 0)
            {
                userid = userDT.Rows[0]["UserId"].ToString();
                userDT.Rows[0]["IsWebLogin"] = true;
                userDT.Rows[0]["UserLoginLastTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // The command builder derives an UPDATE from the adapter's select, so Update
                // writes back the two changed fields of the first matched row.
                OleDbCommandBuilder cmdbd = new OleDbCommandBuilder(da);
                da.Update(userDT);
                cmdbd.Dispose();
                return true;
            }

            return false;
        }
        finally
        {
            // Runs after either return; da and conn are never null here because the first try
            // succeeded.
            userDT.Dispose();
            da.Dispose();
            conn.Close();
            conn.Dispose();
        }
    }

    /// <summary>
    /// 获取指定字符串的MD5值
    /// </summary>
    /// <param name="strText">需要加密的密码</param>
    /// <param name="IsDouble">每个字节是否输出为两位十六进制</param>
    /// <returns></returns>
    public string MD5String(string strText, bool IsDouble)
    {
        try
        {
            byte[] encryptdata = System.Text.Encoding.UTF8.GetBytes(strText);
            MD5 md5pass = MD5.Create();
            byte[] data = md5pass.ComputeHash(encryptdata);
            md5pass.Clear();
            string destmd5pass = null;
            for (int i = 0; i < data.Length; i++)
            {
                if (IsDouble)
                {
                    destmd5pass += data[i].ToString("x2");
                }
                else
                {
                    // "x" drops the leading zero, so byte 0x0A gives "a" rather than "0a" and the
                    // hash length varies.
                    destmd5pass += data[i].ToString("x");
                }
            }
            return destmd5pass;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// 操作数据库
    /// </summary>
    /// <param name="SQLCmd">SQL语句</param>
    /// <returns></returns>
    public DataTable GetUserDataTable(String SQLCmd)
    {
        // Any failure returns null rather than throwing.
        try
        {
            OleDbConnection conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + ConnStr);
            OleDbDataAdapter da = new OleDbDataAdapter(SQLCmd, conn);
            DataTable dt = new DataTable();
            da.Fill(dt);
            da.Dispose();
            conn.Close();
            conn.Dispose();
            return dt;
        }
        catch
        {
            return null;
        }
    }


  public void UpdateUserDataTable(System.Data.DataTable dt, string tableName, string sqltxt)
  {

    // sqltxt must select from the target table so the builder can generate commands; only rows
    // whose RowState shows a change are written.
    dt.TableName = tableName;

    OleDbConnection conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source="+ ConnStr);
    OleDbDataAdapter da = new OleDbDataAdapter(sqltxt, conn);
    OleDbCommandBuilder cmdbd = new OleDbCommandBuilder(da);
    da.Update(dt);
    cmdbd.Dispose();
    da.Dispose();
    conn.Close();
    conn.Dispose();
  }

}
