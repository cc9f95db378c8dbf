// Stand-in for Oracle.ManagedDataAccess (ODP.NET), which NuGet serves only for .NET 8 and later; no Oracle client
// or server can be had here. Only the members DAL calls: the work is handed on to the PostgreSQL server at
// DataSource "host:port" through ODBC (Debian's psqlODBC, "PostgreSQL Unicode"), logging in with UserID and Password.
using System.Data;
using System.Data.Common;
using System.Data.Odbc;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string UserID { get { return Get("User Id"); } set { this["User Id"] = value; } }
        public string Password { get { return Get("Password"); } set { this["Password"] = value; } }
        public string DataSource { get { return Get("Data Source"); } set { this["Data Source"] = value; } }
        public string DBAPrivilege { get { return Get("DBA Privilege"); } set { this["DBA Privilege"] = value; } }
        public int ConnectionTimeout { get { return int.Parse(Get("Connection Timeout")); } set { this["Connection Timeout"] = value; } }

        private string Get(string keyword)
        {
            object value;
            return TryGetValue(keyword, out value) ? value.ToString() : "";
        }
    }

    public class OracleConnection
    {
        internal readonly OdbcConnection Odbc = new OdbcConnection();

        public OracleConnection() { }

        public OracleConnection(string connectionString) { ConnectionString = connectionString; }

        public string ConnectionString { get; set; }

        public void Open()
        {
            OracleConnectionStringBuilder oracle = new OracleConnectionStringBuilder { ConnectionString = ConnectionString };
            string[] hostPort = oracle.DataSource.Split(':');
            OdbcConnectionStringBuilder odbc = new OdbcConnectionStringBuilder { Driver = "PostgreSQL Unicode" };
            odbc["Servername"] = hostPort[0];
            odbc["Port"] = hostPort[1];
            // DBA Privilege is ignored, and a UserID of "/" goes on as a plain login. ODP.NET
            // would connect as SYSDBA or use OS authentication.
            odbc["UID"] = oracle.UserID;
            odbc["PWD"] = oracle.Password;
            Odbc.ConnectionString = odbc.ConnectionString;
            if (oracle.ContainsKey("Connection Timeout")) { Odbc.ConnectionTimeout = oracle.ConnectionTimeout; }
            Odbc.Open();
        }

        public void Close() { Odbc.Close(); }
    }

    public class OracleDataAdapter
    {
        public OracleDataAdapter(string selectCommandText, OracleConnection selectConnection)
        {
            SelectCommand = new OdbcCommand(selectCommandText, selectConnection.Odbc);
        }

        public OdbcCommand SelectCommand { get; private set; }

        public int Fill(DataTable dataTable) { return new OdbcDataAdapter(SelectCommand).Fill(dataTable); }
    }
}
