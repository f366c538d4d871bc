/*
 * Reads query results into a DataTable and writes changed rows back through an OLE DB connection
 * string given once at construction. Reading swallows every error and returns null, while saving
 * lets errors reach the caller.
 */
using System.Data;
using System.Data.OleDb;

namespace CysabexStudioClass.Data
{
    /// <summary>
    /// OleDb数据库操作
    /// </summary>
    public class OleDBb
    {
        private string ConnStr;

        public OleDBb(string connectionString)
        {
            ConnStr = connectionString;
        }

        /// <summary>
        /// 查询数据，失败时返回null
        /// </summary>
        public DataTable DTList(string sql)
        {
            try
            {
                OleDbConnection conn = new OleDbConnection(ConnStr);
                OleDbDataAdapter da = new OleDbDataAdapter(sql, conn);
                DataTable dt = new DataTable();
                // Fill opens the connection itself and closes it again, so no Open call is needed
                // here.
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

        /// <summary>
        /// 保存数据表中改变的行
        /// </summary>
        public void OleDbUpDate(DataTable dt, string tableName, string sql)
        {
            dt.TableName = tableName;
            OleDbConnection conn = new OleDbConnection(ConnStr);
            OleDbDataAdapter da = new OleDbDataAdapter(sql, conn);
            // The builder generates INSERT, UPDATE and DELETE from the select text, so that select
            // must cover the table's primary key for changed or deleted rows to be saved.
            OleDbCommandBuilder cmdbd = new OleDbCommandBuilder(da);
            da.Update(dt);
            cmdbd.Dispose();
            da.Dispose();
            conn.Close();
            conn.Dispose();
        }
    }
}
