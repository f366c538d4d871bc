// Stand-in for the Microsoft Jet OLE DB provider (System.Data.OleDb with "Provider=Microsoft.Jet.OLEDB.4.0"),
// which Mono does not implement and which has no engine on Linux. Only the members that CysabexData and
// CysabexStudioClass.Data.OleDBb call are here; the work is handed to Mono.Data.Sqlite, which opens the
// connection string's Data Source (backslashes mapped to this system's separator) as a SQLite database file.
// The types are in the global namespace, so C# finds them before `using System.Data.OleDb;`.
using System;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

public class OleDbConnection : IDisposable
{
    internal readonly SqliteConnection Connection;

    public OleDbConnection(string connectionString)
    {
        string file = "";
        foreach (string part in connectionString.Split(';'))
        {
            int eq = part.IndexOf('=');
            if (eq > 0 && part.Substring(0, eq).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
            {
                file = part.Substring(eq + 1).Trim().Replace('\\', Path.DirectorySeparatorChar);
            }
        }
        Connection = new SqliteConnection("Data Source=" + file + ";FailIfMissing=True");
    }

    public void Close()
    {
        Connection.Close();
    }

    public void Dispose()
    {
        Connection.Dispose();
    }
}

public class OleDbDataAdapter : IDisposable
{
    internal readonly SqliteDataAdapter Adapter;

    public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
    {
        Adapter = new SqliteDataAdapter(new SqliteCommand(selectCommandText, selectConnection.Connection));
    }

    public SqliteCommand SelectCommand
    {
        get { return Adapter.SelectCommand; }
    }

    public int Fill(DataTable dataTable)
    {
        return Adapter.Fill(dataTable);
    }

    public int Update(DataTable dataTable)
    {
        return Adapter.Update(dataTable);
    }

    public void Dispose()
    {
        Adapter.Dispose();
    }
}

public class OleDbCommandBuilder : IDisposable
{
    private readonly SqliteCommandBuilder builder;

    public OleDbCommandBuilder(OleDbDataAdapter adapter)
    {
        builder = new SqliteCommandBuilder(adapter.Adapter);
    }

    public void Dispose()
    {
        builder.Dispose();
    }
}
