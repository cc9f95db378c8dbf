/*
 * Provides one place for listing connection types, testing connections, running queries into
 * DataTables and reading Excel or CSV files. Connection types are integer codes tied to positions
 * in a fixed driver list. SQL Server and Oracle use their own ADO.NET providers, and every other
 * engine goes through ODBC, either with a hand-built connection string or a named DSN. GetData
 * looks up a stored connection and its query timeout through JuxWinReg, then hands off to the
 * provider-specific reader. Most failures in the query and test paths are caught: the exception
 * message comes back through an out or ref string, and the method returns false, null or an empty
 * result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.IO;
using ExcelDataReader;
using Oracle.ManagedDataAccess.Client;

namespace JuxtapposeFREE
{
    class DAL : IDisposable
    {

        /// <summary>
        /// The positions in this list are the connection-type codes. TestConnection compares
        /// Cnntype with the raw index (SQL Server 0, Oracle 1). GetData compares the stored engine
        /// number with index + 1 (SQL Server 1, Oracle 2). Reordering these entries changes what
        /// every stored or passed code means.
        /// </summary>
        private List<string> CnnDriverList = new List<String>() { "Microsoft SQL Server", "Oracle" };

        /// <summary>
        /// DAL keeps only the driver-name list, so there is nothing to release here. Implementing
        /// IDisposable lets instances sit in a using block.
        /// </summary>
        void IDisposable.Dispose()
        {
           
        }

        /// <summary>
        /// Returns a newly built list on every call. The first two entries always match
        /// CnnDriverList, so those positions agree with the codes TestConnection expects.
        /// </summary>
        public List<string> ConnectionList()
        {
            return GetDriverList();
        }

        /// <summary>
        /// Starts from the two built-in providers and appends any supported ODBC drivers that are
        /// registered on the machine. New entries go after index 1, which leaves the SQL Server and
        /// Oracle positions unchanged.
        /// </summary>
        private List<string> GetDriverList()
        {
            List<string> DriversList = new List<String>() { "Microsoft SQL Server", "Oracle" };

            // Define ODBC driver list protocol
            string ODBCRegKey = @"SOFTWARE\ODBC\ODBCINST.INI";

            // Each subkey under ODBCINST.INI is named after an installed ODBC driver. Names are
            // added in the order the registry enumerates them.
            foreach (var regKeyName in Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ODBCRegKey).GetSubKeyNames())
            {
                switch (regKeyName)
                {
                    // Only these exact driver names are accepted. Any other spelling or bitness is
                    // ignored.
                    case "Amazon Redshift (x64)":
                        DriversList.Add(regKeyName);
                        break;
                    case "Microsoft Access Driver (*.mdb, *.accdb)":
                        DriversList.Add(regKeyName);
                        break;
                    case "PostgreSQL ANSI(x64)":
                        DriversList.Add(regKeyName);
                        break;
                    case "PostgreSQL Unicode(x64)":
                        DriversList.Add(regKeyName);
                        break;
                }
                
                // MySQL drivers are matched loosely, so that any 8.x variant is accepted. For
                // example, "MySQL ODBC 8.0 Unicode Driver" contains both parts and is added.
                if (regKeyName.Contains("MySQL ODBC 8") && regKeyName.Contains("Driver"))
                {
                    DriversList.Add(regKeyName);
                }

            }



            

            // With no matching ODBC drivers, the list holds just the two built-in entries.
            return DriversList;
        }

        /// <summary>
        /// Tests the connection to a source.
        /// </summary>
        /// <param name="Cnntype">is connection type</param>
        /// <param name="USRServer">is server</param>
        /// <param name="USRInitCatalog">is database</param>
        /// <param name="USRTrusted">is windows authentication</param>
        /// <param name="USRlogin">is user name</param>
        /// <param name="USRPass">is password</param>
        /// <param name="DBReturnMsg">is return messages for status</param>
        /// <returns>Success is true or error is false. Also returns dbmessage</returns>
        public bool TestConnection(

                                       int Cnntype
                                      , string USRServer
                                      , string USRInitCatalog
                                      , bool USRTrusted
                                      , string USRlogin
                                      , string USRPass
                                      , string USRPort
                                      , string DriverName
                                      , string role
                                      , out string DBReturnMsg)

        {
            // The out parameter has to be assigned before the final else returns false. An unknown
            // type therefore reports false with an empty message.
            DBReturnMsg = "";


            // Dispatch uses the raw index, so a Cnntype of 0 selects SQL Server and 1 selects
            // Oracle. Any value above 1 with a non-empty DriverName is treated as ODBC. For
            // example, 3 with "PostgreSQL Unicode(x64)" reaches TestConnection_ODBC.
            if (Cnntype == CnnDriverList.IndexOf("Microsoft SQL Server"))
            {
                
                return TestConnection_MSSQL(USRServer
                                      , USRInitCatalog
                                      , USRTrusted
                                      , USRlogin
                                      , USRPass
                                      , USRPort
                                      , out DBReturnMsg);
            }
            else if (Cnntype == CnnDriverList.IndexOf("Oracle"))
            {
                // Oracle takes no catalog. The role is passed through so that a SYS role can
                // request DBA privilege.
                return TestConnection_Oracle(USRServer
                                      , USRPort
                                      , USRTrusted
                                      , USRlogin
                                      , USRPass
                                      , role 
                                      , out DBReturnMsg);
            }

            else if (Cnntype > 0 && (DriverName.Length > 0))
            {

                // DriverName becomes the Engine argument. It decides the connection-string layout,
                // so it must match one of the names TestConnection_ODBC recognises.
                return TestConnection_ODBC(
                                        USRServer
                                      , USRInitCatalog
                                      , USRPort
                                      , USRlogin
                                      , USRPass
                                      , DriverName
                                      , out DBReturnMsg);
            }

            else { return false; }

        }




        /// <summary>
        /// Loads the stored connection named CnnName and runs strQuery against it. The connection's
        /// type picks SQL Server, Oracle, a driver-built ODBC string or a DSN. On a failure that is
        /// caught, errMessage carries the message, and the result is null (or an empty table for
        /// the DSN path).
        /// </summary>
        public DataTable GetData(string strQuery, string CnnName, bool isDSN, ref string errMessage)
        { 
            string QueryTimeOutStr = "";
            int intQueryTimeOut = 0;
            using (JuxWinReg oJxtConn = new JuxWinReg())
            {
                // This is called with the name before any of the Cnn properties below are read.
                oJxtConn.getConnection(CnnName);
                QueryTimeOutStr = oJxtConn.GetConfigSetting(JuxWinReg.ConfigSettings.GQueryString);
                // An empty setting leaves the timeout at 0. Every GetData_* method reads 0 as "do
                // not override the provider defaults".
                if (QueryTimeOutStr != "") { intQueryTimeOut = int.Parse(QueryTimeOutStr); }
                // The DriverType test comes first so that, thanks to short-circuit evaluation,
                // int.Parse never runs on CnnEngine for ODBC connections. On the ODBC path
                // CnnEngine is passed on as a driver name rather than a number.
                if (oJxtConn.DriverType != "ODBC" && int.Parse(oJxtConn.CnnEngine) == CnnDriverList.IndexOf("Microsoft SQL Server") + 1)
                {
                    return GetData_MSSQL(strQuery, oJxtConn.CnnServer, oJxtConn.CnnPort, oJxtConn.InitialCatalog, oJxtConn.CnnTrusted, oJxtConn.CnnUsr, oJxtConn.CnnPass, intQueryTimeOut, ref errMessage);
                }
                else if (oJxtConn.DriverType != "ODBC" && int.Parse(oJxtConn.CnnEngine) == CnnDriverList.IndexOf("Oracle") + 1)
                {
                    return GetData_Oracle(strQuery, oJxtConn.CnnServer, oJxtConn.CnnPort, oJxtConn.CnnTrusted, oJxtConn.CnnUsr, oJxtConn.CnnPass, intQueryTimeOut , oJxtConn.CnnRole, ref errMessage);
                }
                else if (!isDSN)
                {
            
                    // For driver-based ODBC, CnnEngine holds the driver name. GetData_ODBC uses it
                    // both to choose the string layout and as the Driver value.
                    return GetData_ODBC(strQuery, oJxtConn.CnnServer, oJxtConn.InitialCatalog, oJxtConn.CnnPort, oJxtConn.CnnUsr, oJxtConn.CnnPass, oJxtConn.CnnEngine, intQueryTimeOut, ref errMessage);
                    
                }
                else
                {
                    // The DSN path identifies the source by the connection name itself. Server,
                    // credentials and driver come from the DSN definition rather than from stored
                    // fields.
                    return GetData_DSN(strQuery, CnnName, intQueryTimeOut, ref errMessage);
                }

            }
            
        }



        /// <summary>
        /// Builds a SQL Server connection string and fills a DataTable with the query result. It
        /// returns null and sets errMessage on any exception.
        /// </summary>
        private DataTable GetData_MSSQL(string strQuery
                                              , string USRServer
                                              , string USRPort
                                              , string USRInitCatalog
                                              , bool USRTrusted
                                              , string USRlogin
                                              , string USRPass
                                              , Int32 QueryTimeOut
                                              , ref string errMessage)
        
        {

            SqlConnection myConnection = new SqlConnection();
            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
            SqlDataAdapter myAdapter;
            DataTable myDataTable = new DataTable();

            try
            {
                
                sb.DataSource = USRServer;
                // A non-default port is appended in SQL Server's "server,port" form. For example,
                // "db01" with port "1500" becomes "db01,1500", while an empty port or "1433"
                // leaves "db01" unchanged.
                if (USRPort != "" && USRPort != "1433") { sb.DataSource = sb.DataSource + "," + USRPort; }
                sb.InitialCatalog = USRInitCatalog;
                sb.IntegratedSecurity = USRTrusted;
                // The same value sets both the connect timeout and, below, the command timeout.
                if (QueryTimeOut > 0) { sb.ConnectTimeout = QueryTimeOut; }
                if (!USRTrusted)
                {
                    sb.UserID = USRlogin;
                    sb.Password = USRPass;
                }
            
                // The adapter is given the connection string rather than myConnection. Fill
                // therefore opens and closes the adapter's own connection.
                myAdapter = new SqlDataAdapter(strQuery, sb.ConnectionString);
            
                if (QueryTimeOut > 0) { myAdapter.SelectCommand.CommandTimeout = QueryTimeOut; }
                myConnection.ConnectionString = sb.ConnectionString;
                myConnection.Open();
                // Fill adds the columns and rows of the first result set to myDataTable.
                myAdapter.Fill(myDataTable);
                myConnection.Close();
            
            }
            catch (Exception e)
            {
                // Only the message is kept. The null return is how callers tell failure apart from
                // an empty result.
                errMessage = e.Message;
          
                return null;
            }

            return myDataTable;
        
        }

        /// <summary>
        /// Opens and immediately closes a SQL Server connection to prove that the server, database
        /// and credentials are accepted. It returns true, or false with the provider's message.
        /// </summary>
        private bool TestConnection_MSSQL(
                                            string USRServer
                                          , string USRInitCatalog
                                          , bool USRTrusted
                                          , string USRlogin
                                          , string USRPass
                                          , string USRPort 
                                          , out string sql_ReturnMessage)
        {

            sql_ReturnMessage = "";

            SqlConnection myConnection = new SqlConnection();

           

            try
            {
                SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();

                sb.DataSource = USRServer;
                sb.InitialCatalog = USRInitCatalog;
                sb.IntegratedSecurity = USRTrusted;
                // Any port other than "1433" is appended as ",port" to the data source.
                if (USRPort != "1433") { sb.DataSource = sb.DataSource + "," + USRPort; }


                if (!USRTrusted)
                {
                    sb.UserID = USRlogin;
                    sb.Password = USRPass;
                }

                myConnection.ConnectionString = sb.ConnectionString;


                // Open is the real test: any login, network or catalog error throws here and
                // becomes the return message.
                myConnection.Open();
                myConnection.Close();

                sql_ReturnMessage = "";

                return true;
            }
            catch (Exception E)
            {
                sql_ReturnMessage = E.Message;

                return false;
            }
       }



        /// <summary>
        /// Runs the query through the Oracle managed provider. It returns the filled table, or null
        /// with errMessage set. The builder is filled outside the try, so only the open and query
        /// steps are caught.
        /// </summary>
        private DataTable GetData_Oracle( string strQuery
                                      , string USRServer
                                      , string USRPort 
                                      , bool USRTrusted
                                      , string USRlogin
                                      , string USRPass
                                      , Int32 QueryTimeOut
                                      , string USRRole
                                      , ref string errMessage )
            
        {

            OracleDataAdapter myAdapter;
            DataTable myDataTable = new DataTable();

            OracleConnection oraCN = new OracleConnection();
            OracleConnectionStringBuilder oraBD = new OracleConnectionStringBuilder();

            if (USRTrusted)
            {
                // A user ID of "/" asks Oracle for operating-system (external) authentication, so
                // no password is set.
                oraBD.UserID = "/";
            }
            else
            {
                oraBD.UserID = USRlogin;
                oraBD.Password = USRPass;
            }
            // The data source is built in "host:port" form with no service name. For example,
            // "orahost" with port "1521" gives "orahost:1521".
            oraBD.DataSource = USRServer + ":" + USRPort;
            // The match is case-sensitive and by substring. "SYSDBA" and "SYSOPER" both contain
            // "SYS", and both produce a SYSDBA connection.
            if (USRRole.Contains("SYS")) { oraBD.DBAPrivilege = "SYSDBA"; }
            if (QueryTimeOut > 0) { oraBD.ConnectionTimeout = QueryTimeOut; }

            oraCN.ConnectionString = oraBD.ConnectionString;

            try
            {
                // Unlike the SQL Server path, this adapter uses oraCN itself. Fill runs on the
                // connection opened below, which is then closed explicitly.
                myAdapter = new OracleDataAdapter(strQuery, oraCN);
                if (QueryTimeOut > 0) { myAdapter.SelectCommand.CommandTimeout = QueryTimeOut; }
                oraCN.Open();
                myAdapter.Fill(myDataTable);
                oraCN.Close();
            }
            catch (Exception e)
            {
                errMessage = e.Message;
                return null;
            }

            return myDataTable;
        }

        /// <summary>
        /// Uses the same builder rules as GetData_Oracle (OS login via "/", host:port, SYSDBA for
        /// SYS roles), but only opens and closes the connection.
        /// </summary>
        private bool TestConnection_Oracle(string USRServer
                                           , string USRPort
                                           , bool USRTrusted
                                           , string USRlogin
                                           , string USRPass
                                           , string USRRole
                                           ,out string ora_ReturnMessage)
           {

            ora_ReturnMessage = "";
            

            try
            {

                OracleConnectionStringBuilder oraBD = new OracleConnectionStringBuilder();

                if (USRTrusted)
                {
                    // "/" selects external OS authentication, so USRlogin and USRPass are ignored
                    // in this case.
                    oraBD.UserID = "/";
                }
                else
                {
                    oraBD.UserID = USRlogin;
                    oraBD.Password = USRPass;
                }
                oraBD.DataSource = USRServer + ":" + USRPort;
                if (USRRole.Contains("SYS")) { oraBD.DBAPrivilege = "SYSDBA"; }




                OracleConnection oraCN = new OracleConnection(oraBD.ConnectionString);

                oraCN.Open();
                oraCN.Close();

 
                 return true;
            }
            catch (Exception E)
            {
                ora_ReturnMessage = E.Message;
 

                return false;
            }
        }

        /// <summary>
        /// Builds a driver-specific ODBC connection string from the Engine name and tries to open
        /// it. An unrecognised engine gives an empty string, whose Open fails and is reported as
        /// false. An Engine shorter than 5 or 10 characters makes Substring throw, which also ends
        /// in the catch.
        /// </summary>
        private bool TestConnection_ODBC(
                                          string USRServer
                                        , string USRInitCatalog
                                        , string USRPort
                                        , string USRlogin
                                        , string USRPass
                                        , string Engine
                                        ,out string odbc_ReturnMessage)
         {

            string sConnectionString = "";

            odbc_ReturnMessage = "";


            try
            {
                //Need this to deal with pass containing the sb.char "}" 
                USRPass = USRPass.Replace("}", "}}");
                // The driver name is placed inside braces too. Doubling "}" keeps a brace in the
                // name from ending the value early, so "a}b" is written as "{a}}b}".
                Engine = Engine.Replace("}", "}}");

                OdbcConnection jxtODBC = new OdbcConnection();
                // Constructing Connection for Different DB

                if (Engine == "Amazon Redshift (x64)")
                {
                    // The branches test Redshift by exact name, MySQL and PostgreSQL by prefix,
                    // and Access by exact name. Redshift additionally forces SSL, caps VARCHAR
                    // length at 1000 and enables Unicode.
                    sConnectionString = "Driver={" + Engine + "};" +
                                        "Server=" + USRServer + ";" +
                                        "Database=" + USRInitCatalog + ";" +
                                        "UID=" + USRlogin + ";" +
                                        "PWD={" + USRPass + "};" +
                                        "Port=" + USRPort + ";" +
                                        "SSL=true;Sslmode=Require;MaxVarchar=1000;UseUnicode=1";
                }

                else if (Engine.Substring(0, 5) == "MySQL")
                {
                    sConnectionString = "DRIVER={" + Engine + "}; " +
                                        "SERVER=" + USRServer + "; " +
                                        "DATABASE=" + USRInitCatalog + "; " +
                                        "UID=" + USRlogin + "; " +
                                        "PASSWORD={" + USRPass + "}; " +
                                        "Port=" + USRPort + "; " +
                                        "Option=3;";
                }
                else if (Engine.Substring(0, 10) == "PostgreSQL")
                {

                    sConnectionString = "DRIVER={" + Engine + "}; " +
                        "SERVER=" + USRServer + "; " +
                        "DATABASE=" + USRInitCatalog + ";" +
                        "UID=" + USRlogin + ";" +
                        "PASSWORD={" + USRPass + "};" +
                        "Port=" + USRPort;


                }
                else if (Engine == "Microsoft Access Driver (*.mdb, *.accdb)")
                {

                    // For Access, USRServer carries the database file path, given to the driver as
                    // Dbq. Catalog and port are not used.
                    sConnectionString = "DRIVER={" + Engine + "}; " +
                        "Dbq=" + USRServer + "; " +
                        "UID=" + USRlogin + ";" +
                        "PWD={" + USRPass + "};";


                }
                else
                {
                    //No connection engine / driver 
                    sConnectionString = "";
                }

                // Open is what checks the driver, host and credentials. It throws on failure, and
                // the message becomes odbc_ReturnMessage.
                jxtODBC.ConnectionString = sConnectionString;
                jxtODBC.Open();
                jxtODBC.Close();

                return true;
            }
            catch (Exception E)
            {
                odbc_ReturnMessage = E.Message;
                

                return false;
            }
        }


        /// <summary>
        /// Runs the query through a named ODBC DSN. On error it sets errMessage but still returns
        /// the DataTable, which is then empty or partly filled, so callers must check errMessage
        /// rather than test for null.
        /// </summary>
        private DataTable GetData_DSN(string strQuery, string DSN_Name, Int32 QueryTimeOut, ref string errMessage)
        {

            DataTable myDataTable = new DataTable();
            OdbcConnection jxtODBC = new OdbcConnection();
            OdbcConnectionStringBuilder sbODBC = new OdbcConnectionStringBuilder();
            OdbcCommand jxtCommand = new OdbcCommand();
            OdbcDataAdapter jxtAdapter = new OdbcDataAdapter();

            try
            {
                 // Constructing Connection for DSN
                sbODBC.Dsn = DSN_Name;
                jxtCommand.CommandText = strQuery;
                jxtODBC.ConnectionString = sbODBC.ConnectionString;
                jxtCommand.Connection = jxtODBC;
                jxtAdapter.SelectCommand = jxtCommand;
                // The one timeout value sets both the connection timeout and the command timeout,
                // and only when it is positive.
                if (QueryTimeOut > 0) { jxtODBC.ConnectionTimeout = QueryTimeOut; jxtAdapter.SelectCommand.CommandTimeout = QueryTimeOut; }

                jxtODBC.Open();
                jxtAdapter.Fill(myDataTable);
                jxtODBC.Close();

                
            }
            catch (Exception E)
            {
                // No rethrow or null is returned here. The table created at the start is returned
                // below.
                errMessage = E.Message;
                
                
            }

            return  myDataTable;
        }


        /// <summary>
        /// Builds an ODBC string through OdbcConnectionStringBuilder, which formats each key and
        /// value itself instead of relying on the manual brace escaping used by the concatenating
        /// methods.
        /// </summary>
        private string Get_ODBC_ConnectionString( string USRServer
                                        , string USRInitCatalog
                                        , string USRPort
                                        , string USRlogin
                                        , string USRPass
                                        , string Engine )
        {

            OdbcConnectionStringBuilder ODBCsb = new OdbcConnectionStringBuilder();

                ODBCsb.Driver = Engine;
                ODBCsb.Add("SERVER", USRServer);
                ODBCsb.Add("Database", USRInitCatalog);
                ODBCsb.Add("UID", USRlogin);
                ODBCsb.Add("PWD", USRPass);
                ODBCsb.Add("Port", USRPort);

            return ODBCsb.ConnectionString;
        }


        /// <summary>
        /// Builds the same driver-specific strings as TestConnection_ODBC and fills a DataSet. It
        /// returns the last result table, or null with errMessage when the query fails.
        /// </summary>
        private DataTable GetData_ODBC(string strQuery
                                              , string USRServer
                                              , string USRInitCatalog
                                              , string USRPort 
                                              , string USRlogin
                                              , string USRPass
                                              , string Engine , Int32 QueryTimeOut
                                              , ref string errMessage)
        {

            OdbcDataAdapter myAdapter;
            DataSet ds = new DataSet();
            DataTable myDataTable = new DataTable();

            OdbcConnection jxtODBC = new OdbcConnection();
            string sConnectionString = "";


            // The braced password and driver values need every "}" doubled. Without this, a
            // password such as "p}w" would end the value early.
            USRPass = USRPass.Replace("}", "}}");
            Engine = Engine.Replace("}", "}}");



            
            if (Engine =="Amazon Redshift (x64)")
            {
                 sConnectionString = "Driver={" + Engine + "};"+
                                    "Server=" + USRServer + ";" + 
                                    "Database=" + USRInitCatalog +";" +
                                    "UID=" + USRlogin + ";" +
                                    "PWD={" + USRPass + "};" +
                                    "Port=" + USRPort+ ";" +
                                    "SSL=true;Sslmode=Require;MaxVarchar=1000;UseUnicode=1" ;
            }

            else if (Engine.Substring(0,5) == "MySQL")
            {
                // MULTI_STATEMENTS=1 lets one query text hold several statements separated by
                // semicolons. That is why the result comes from a DataSet rather than straight
                // into one table.
                sConnectionString = "DRIVER={" + Engine + "}; " +
                                    "SERVER=" + USRServer + "; " +
                                    "DATABASE=" + USRInitCatalog + "; " +
                                    "UID=" + USRlogin + "; " +
                                    "PASSWORD={" + USRPass + "}; " +
                                    "Port=" + USRPort +"; " +
                                    "Option=3; MULTI_STATEMENTS=1;";
            }
            else if (Engine.Substring(0, 10) == "PostgreSQL")
            {

                 sConnectionString =  "DRIVER={" + Engine + "}; " +
                        "SERVER=" + USRServer + "; " +
                        "DATABASE=" + USRInitCatalog + ";" +
                        "UID=" + USRlogin + ";" +
                        "PASSWORD={" + USRPass + "};" +
                        "Port=" + USRPort;


            }
            else if (Engine == "Microsoft Access Driver (*.mdb, *.accdb)")
            {

                sConnectionString = "DRIVER={" + Engine + "}; " +
                    "Dbq=" + USRServer + "; " +
                    "UID=" + USRlogin + ";" +
                    "PWD={" + USRPass + "};";


            }
            else
            {
                //No connection engine / driver 
                sConnectionString = "";
            }
            // The string is built before the try, so problems in choosing the branch are not
            // caught here.
            jxtODBC.ConnectionString = sConnectionString;
            if (QueryTimeOut > 0) { jxtODBC.ConnectionTimeout = QueryTimeOut; }

        try
            {
            
                // The adapter builds its own connection from the same string, and Fill opens and
                // closes it itself.
                myAdapter = new OdbcDataAdapter(strQuery, sConnectionString);
                if (QueryTimeOut > 0) { myAdapter.SelectCommand.CommandTimeout = QueryTimeOut; }
                jxtODBC.Open();
                myAdapter.Fill(ds);
                jxtODBC.Close();
            }
            catch (Exception e)
            {
                errMessage = e.Message;
                
                return null;
            } 
           
             // With several result sets, the DataSet holds tables such as Table, Table1 and so on,
             // and the last one is returned. For "SET ...; SELECT ..." this is the SELECT's rows.
             return ds.Tables[ds.Tables.Count - 1];
            
        }



        /// <summary>
        /// Reads one sheet (or a CSV file) into a DataTable, using the first row as column names. A
        /// file over about 5 MB returns an empty table with the message "size". Other failures
        /// return the message and whatever table was assigned before the error.
        /// </summary>
        public DataTable Get_Excel_DT(string FileName, string SheetName, ref string jxtErrorMessage)
        {
           DataSet ExcelToReturn_DS;
           DataTable ExcelToReturn_DT = new DataTable();
           FileStream oFileStream;
           IExcelDataReader ReadingExcel;
           ExcelDataSetConfiguration ExcelConfiguration;

            jxtErrorMessage = "";

            try
            {
                FileInfo fileToCheck = new FileInfo(FileName);
                // The limit is checked in bytes before the file is opened. For example, a
                // 6,000,000-byte file stops here, and callers can compare the message with "size".
                if(fileToCheck.Length > 5200000)
                {
                    jxtErrorMessage = "size";
                    return ExcelToReturn_DT;
                }

                // Use the first row as column headers
                ExcelConfiguration = new ExcelDataSetConfiguration()
                {
                    ConfigureDataTable = (_) => new ExcelDataTableConfiguration()
                    {
                        UseHeaderRow = true
                    }
                };


                oFileStream = File.Open(FileName, FileMode.Open, FileAccess.Read);

                // CSV is detected by ".csv" appearing anywhere in the lower-cased name. Separator
                // detection is limited to commas only.
                if (FileName.ToLower().Contains(".csv"))
                {
                    ReadingExcel = ExcelReaderFactory.CreateCsvReader(oFileStream,
                        new ExcelReaderConfiguration()
                        {
                            AutodetectSeparators = new char[] { ',' }
                        }
                    );
                     
                }
                else
                {
                    // CreateReader detects the workbook format from the file content, so both
                    // binary and OpenXML files are handled.
                    ReadingExcel = ExcelReaderFactory.CreateReader(oFileStream);
                }

                ExcelToReturn_DS = ReadingExcel.AsDataSet(ExcelConfiguration);

                // An empty SheetName selects the first sheet. An error is raised when the file
                // produced no tables at all.
                if (SheetName == "")
                {
                    if (ExcelToReturn_DS.Tables.Count == 0)
                        throw new ArgumentException("File with no sheets or wrong format");

                    ExcelToReturn_DT = ExcelToReturn_DS.Tables[0];
                 }
                else
                {

                    // Lookup is by table name. A name that matches no sheet makes the
                    // DataTableCollection indexer return null, so the method can return null here.
                    ExcelToReturn_DT = ExcelToReturn_DS.Tables[SheetName];
                 }


                oFileStream.Close();
             }
            catch (Exception Ex)
            {
                jxtErrorMessage = Ex.Message;
            }

            // On an early "size" exit or a caught exception, this is the empty table created at
            // the start.
            return ExcelToReturn_DT;
        }

        /// <summary>
        /// Lists the names of the non-empty sheets in a file. Errors go to jxtErrorMessage with
        /// whatever names were collected so far.
        /// </summary>
        public List<string> Get_Excel_Tabs(string FileName, ref string jxtErrorMessage)
        {
            List<string> ExcelTabs = new List<string>();
            jxtErrorMessage = "";
            try
            {

                IExcelDataReader ReadingExcel;
                FileStream oFileStream = File.Open(FileName, FileMode.Open, FileAccess.Read);


                // The reader is chosen by file name: a trailing "x" (for example ".xlsx") means
                // OpenXML, ".csv" anywhere means CSV, and anything else is read as the binary
                // format.
                if (FileName.Substring(FileName.Length - 1, 1).ToLower() == "x")
                {

                    ReadingExcel = ExcelReaderFactory.CreateOpenXmlReader(oFileStream);

                }
                else if (FileName.ToLower().Contains(".csv"))
                {

                    ReadingExcel = ExcelReaderFactory.CreateCsvReader(oFileStream);
                }
                else
                {

                    ReadingExcel = ExcelReaderFactory.CreateBinaryReader(oFileStream);
                }

                //This gets all tabs
                for (int tabInFile = 0; tabInFile < ReadingExcel.ResultsCount; tabInFile++)
                {

                    // Reading the first row is needed before FieldCount reflects the current
                    // sheet's columns.
                    ReadingExcel.Read();

                     // Sheets with no columns are skipped, and a repeated name is listed only
                     // once.
                     if (ReadingExcel.FieldCount > 0 && !ExcelTabs.Contains(ReadingExcel.Name))
                    {
                        ExcelTabs.Add(ReadingExcel.Name);
                    }


                    // NextResult moves the reader to the next sheet. The loop runs once per entry
                    // in ResultsCount.
                    ReadingExcel.NextResult();

                }

                oFileStream.Close();
            }
            catch (Exception Ex)
            {
                jxtErrorMessage = Ex.Message;
            }

            return ExcelTabs;
        }

    }









}
