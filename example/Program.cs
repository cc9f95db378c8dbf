/*
 * Runs one comparison source from the console. It lists the connection types DAL knows, saves an
 * ODBC connection under the name "demo-postgres" with JuxWinReg, and checks it with
 * TestConnection. It then reads rows from that connection and from a file given on the command
 * line. The settings must be saved before GetData runs, because GetData receives only the saved
 * name.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace JuxtapposeFREE.Example
{
    // Does what the missing forms would do for one comparison source: a PostgreSQL ODBC connection (set up by
    // stubs/setup) and a CSV file, given as the first argument.
    static class Program
    {
        static void Main(string[] args)
        {
            DAL dal = new DAL();
            JuxWinReg registry = new JuxWinReg();
            string message = "";

            List<string> types = dal.ConnectionList();
            Console.WriteLine("Connection types: " + string.Join(", ", types));

            string engine = "PostgreSQL Unicode(x64)";
            registry.SaveCnnSetting("demo-postgres", JuxWinReg.CnnSettings.DriverType, "ODBC");
            registry.SaveCnnSetting("demo-postgres", JuxWinReg.CnnSettings.engine, engine);
            registry.SaveCnnSetting("demo-postgres", JuxWinReg.CnnSettings.server, "localhost");
            registry.SaveCnnSetting("demo-postgres", JuxWinReg.CnnSettings.initialCatalog, "jux");
            registry.SaveCnnSetting("demo-postgres", JuxWinReg.CnnSettings.port, "5432");
            registry.SaveCnnSetting("demo-postgres", JuxWinReg.CnnSettings.usr, "jux");
            // The password is saved encrypted. The empty key means the default key, which
            // EncryptionTests shows by decrypting with "" again.
            registry.SaveCnnSetting("demo-postgres", JuxWinReg.CnnSettings.pass, new JxtEncryption().EncryptString("jux", ""));

            // The type number is the engine's position in the ConnectionList result, so it follows
            // that list's order. List.IndexOf gives -1 if the driver name is not in the list.
            bool connected = dal.TestConnection(types.IndexOf(engine), "localhost", "jux", false, "jux", "jux", "5432", engine, "", out message);
            Console.WriteLine("Test connection: " + (connected ? "OK" : message));

            Print("PostgreSQL", dal.GetData("select n, md5(n::text) as hash from generate_series(1, 3) n", "demo-postgres", false, ref message), message);
            // With an empty sheet name, Get_Excel_DT reads the first sheet, as ExcelTests shows. A
            // CSV file counts as a single sheet.
            Print("CSV " + args[0], dal.Get_Excel_DT(args[0], "", ref message), message);
        }

        static void Print(string source, DataTable table, string message)
        {
            // A null table means the read failed, so that call's message is printed after the
            // source name. When there are rows, the header line ends with the colon alone.
            Console.WriteLine(source + ":" + (table == null ? " " + message : ""));
            if (table == null) { return; }
            foreach (DataRow row in table.Rows)
            {
                // ItemArray gives the cells in column order, and string.Join calls ToString on
                // each one, so a DBNull cell prints as empty text.
                Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
            }
        }
    }
}
