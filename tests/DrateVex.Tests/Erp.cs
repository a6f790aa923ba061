/*
 * Creates a throwaway Firebird database in the temp folder for each instance and loads the schema
 * script, and by default the sample data script too. The database is dropped on Dispose. Tests
 * pass the connection string to the service through Settings and use Scalar to check what the
 * service wrote.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Isql;

namespace DrateVex.Tests
{
    /// <summary>
    /// A fresh ERP database on the local Firebird server: the schema stand-in, and the sample rows
    /// when asked.
    /// </summary>
    public class Erp : IDisposable
    {
        /// <summary>
        /// Five levels up from the test binaries' folder. The schema and sample scripts are read
        /// relative to it.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        public readonly string ConnectionString;

        static string Password
        {
            // Takes the ISC_PASSWORD value from the server's password file, with or without
            // quotes, up to a quote or whitespace.
            get { return Regex.Match(File.ReadAllText("/etc/firebird/3.0/SYSDBA.password"), "ISC_PASSWORD=\"?([^\"\\s]*)").Groups[1].Value; }
        }

        public Erp(bool sampleData = true)
        {
            var file = Path.Combine(Path.GetTempPath(), "dratevex-test-" + Guid.NewGuid().ToString("N") + ".fdb");
            // Pooling is off so that no connection stays attached after use, which would keep
            // DropDatabase in Dispose from removing the file.
            ConnectionString = string.Format("DataSource=127.0.0.1;Database={0};User=SYSDBA;Password={1};Charset=UTF8;Pooling=false", file, Password);
            // Page size 4096, with forced writes on and any existing file of that name
            // overwritten.
            FbConnection.CreateDatabase(ConnectionString, 4096, true, true);
            Run(File.ReadAllText(Path.Combine(Root, "stubs/erp/schema.sql")));
            if (sampleData)
                Run(File.ReadAllText(Path.Combine(Root, "stubs/erp/sample-data.sql")));
        }

        /// <summary>
        /// The service's INI text for this database, with more settings lines when given.
        /// </summary>
        public string Settings(string more = "")
        {
            return "[APPLICATION]\nConnectionString=" + ConnectionString + "\n" + more;
        }

        public void Run(string script)
        {
            var parsed = new FbScript(script);
            parsed.Parse();
            using (var c = new FbConnection(ConnectionString))
            {
                var batch = new FbBatchExecution(c);
                batch.AppendSqlStatements(parsed);
                batch.Execute(true);
            }
        }

        public object Scalar(string sql, params object[] values)
        {
            using (var c = new FbConnection(ConnectionString))
            {
                c.Open();
                using (var cmd = new FbCommand(sql, c))
                {
                    for (var i = 0; i < values.Length; i++)
                        cmd.Parameters.AddWithValue("@p" + i, values[i]);
                    return cmd.ExecuteScalar();
                }
            }
        }

        public void Dispose()
        {
            FbConnection.DropDatabase(ConnectionString);
        }
    }
}
