/*
 * Tests DAL's connection listing, connection tests and queries, and JuxWinReg's DSN lists, against
 * local database servers. The type numbers given to TestConnection follow ConnectionList order: 0
 * and 1 are the built-in types, and the registered ODBC drivers come after them. Save writes a
 * named connection, GetData uses it by name, and deleteConnection removes it.
 */
using System.Data;
using Xunit;

namespace JuxtapposeFREE.Tests
{
    // Runs against the servers that stubs/setup starts: PostgreSQL (also for Redshift and, through the Oracle
    // stand-in, Oracle), MariaDB for MySQL, the DSN JuxDemo, and stubs/tds.py for SQL Server on port 11433.
    public class DatabaseTests
    {
        private readonly DAL dal = new DAL();
        private readonly JuxWinReg registry = new JuxWinReg();
        /// <summary>
        /// Every call in a test overwrites this field with its own message. xUnit builds a new
        /// instance for each test, so one test never sees another test's message.
        /// </summary>
        private string message = "";

        [Fact]
        public void ListsBuiltInTypesThenRegisteredDrivers()
        {
            var types = dal.ConnectionList();
            Assert.Equal(new[] { "Microsoft SQL Server", "Oracle" }, types.GetRange(0, 2));
            Assert.Contains("PostgreSQL Unicode(x64)", types);
            Assert.Contains("Amazon Redshift (x64)", types);
            Assert.Contains("MySQL ODBC 8.0 Unicode Driver", types);
            Assert.Contains("Microsoft Access Driver (*.mdb, *.accdb)", types);
            // Six means exactly the four listed drivers plus the two built-in types. Any extra
            // ODBC driver on the machine would break this count.
            Assert.Equal(6, types.Count);
        }

        /// <summary>
        /// Type 1 passes an empty driver name and still uses port 5432. The other rows pass the
        /// driver name found at that type's position in ConnectionList.
        /// </summary>
        [Theory]
        [InlineData(1, "5432", "")]
        [InlineData(2, "5432", "PostgreSQL Unicode(x64)")]
        [InlineData(3, "5432", "Amazon Redshift (x64)")]
        [InlineData(4, "3306", "MySQL ODBC 8.0 Unicode Driver")]
        public void TestsConnection(int type, string port, string driver)
        {
            Assert.True(dal.TestConnection(type, "localhost", "jux", false, "jux", "jux", port, driver, "", out message), message);
            // The same call with a wrong password must fail and leave the server's refusal in
            // message. The pattern accepts both the PostgreSQL wording and the MySQL wording.
            Assert.False(dal.TestConnection(type, "localhost", "jux", false, "jux", "wrong", port, driver, "", out message));
            Assert.Matches("password authentication failed|Access denied", message);
        }

        [Fact]
        public void TestsSqlServerConnectionAndFailsOnClosedPort()
        {
            Assert.True(dal.TestConnection(0, "127.0.0.1", "jux", false, "sa", "pw", "11433", "", "", out message), message);
            // Nothing listens on port 1, so the attempt fails. Only a non-empty message is
            // checked, because socket error text differs between platforms.
            Assert.False(dal.TestConnection(0, "127.0.0.1", "jux", false, "sa", "pw", "1", "", "", out message));
            Assert.NotEqual("", message);
        }

        /// <summary>
        /// Each row saves the connection a different way. Either DriverType is "ODBC" and engine
        /// holds the driver name, or DriverType is empty and engine holds a number as text.
        /// </summary>
        [Theory]
        [InlineData("ODBC", "PostgreSQL Unicode(x64)", "5432")]
        [InlineData("", "2", "5432")]
        [InlineData("", "1", "11433")]
        public void GetsRowsThroughSavedConnection(string driverType, string engine, string port)
        {
            Save("xunit-db", driverType, engine, port);
            // The recursive query counts from 1 to 3 in plain SQL, so the same text runs on every
            // server in the rows. m is n * 10, so the third row holds 30.
            var table = dal.GetData("with recursive s(n) as (select 1 union all select n + 1 from s where n < 3) select n, n * 10 as m from s order by n",
                "xunit-db", false, ref message);
            // The connection is deleted before the asserts, so a failing assert does not leave it
            // saved.
            registry.deleteConnection("xunit-db");
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal("30", table.Rows[2]["m"].ToString());
        }

        [Theory]
        [InlineData("ODBC", "PostgreSQL Unicode(x64)", "5432")]
        [InlineData("", "1", "11433")]
        public void BadQueryGivesNullAndServerMessage(string driverType, string engine, string port)
        {
            Save("xunit-bad", driverType, engine, port);
            // A failed query gives null rather than an empty table. The server's error text, which
            // names the table, ends up in message.
            Assert.Null(dal.GetData("select * from no_such_table", "xunit-bad", false, ref message));
            registry.deleteConnection("xunit-bad");
            Assert.Contains("no_such_table", message);
        }

        [Fact]
        public void GetsRowsThroughDsn()
        {
            // Passing true makes "JuxDemo" count as a DSN name rather than as a saved connection
            // name.
            DataTable table = dal.GetData("select 'dsn' as source", "JuxDemo", true, ref message);
            Assert.Equal("dsn", table.Rows[0]["source"]);
        }

        [Fact]
        public void ListsAddsAndRemovesDsnInUse()
        {
            Assert.Contains("JuxDemo", registry.DSNList());
            // DSN_ADD puts the DSN into the in-use list and DSN_Remove takes it out again. DSNList
            // keeps listing it throughout.
            registry.DSN_ADD("JuxDemo");
            Assert.Contains("JuxDemo", registry.DSNList_InUse());
            registry.DSN_Remove("JuxDemo");
            Assert.DoesNotContain("JuxDemo", registry.DSNList_InUse());
        }

        /// <summary>
        /// Writes every setting that GetData uses under one name. The user is fixed to jux, and the
        /// password is saved encrypted with the default key.
        /// </summary>
        private void Save(string name, string driverType, string engine, string port)
        {
            registry.SaveCnnSetting(name, JuxWinReg.CnnSettings.server, "127.0.0.1");
            registry.SaveCnnSetting(name, JuxWinReg.CnnSettings.initialCatalog, "jux");
            registry.SaveCnnSetting(name, JuxWinReg.CnnSettings.engine, engine);
            registry.SaveCnnSetting(name, JuxWinReg.CnnSettings.usr, "jux");
            registry.SaveCnnSetting(name, JuxWinReg.CnnSettings.pass, new JxtEncryption().EncryptString("jux", ""));
            registry.SaveCnnSetting(name, JuxWinReg.CnnSettings.port, port);
            registry.SaveCnnSetting(name, JuxWinReg.CnnSettings.DriverType, driverType);
        }
    }
}
