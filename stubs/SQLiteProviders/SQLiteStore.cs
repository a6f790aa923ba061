// Part of the stand-in for a SQLite ASP.NET membership/role provider (none is served by the registry),
// written from the program's callers (src/IdentityConfig.cs): shared access to the aspnet_* tables.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.Data.SQLite;

namespace DrateVex.Stubs
{
    internal class SQLiteStore
    {
        readonly string connectionStringName;
        string connectionString;

        public SQLiteStore(NameValueCollection config)
        {
            connectionStringName = config["connectionStringName"];
            if (string.IsNullOrEmpty(connectionStringName))
                throw new ProviderException("connectionStringName is required.");
            ApplicationName = string.IsNullOrEmpty(config["applicationName"]) ? "/" : config["applicationName"];
        }

        public string ApplicationName { get; set; }

        // The connection string is looked up at first use, not in Initialize: IdentityConfig repoints it
        // after the providers load, in memory, which later config reads may not see.
        public SQLiteConnection Open()
        {
            if (connectionString == null)
            {
                var settings = ConfigurationManager.ConnectionStrings[connectionStringName];
                if (settings == null)
                    throw new ProviderException("Connection string '" + connectionStringName + "' not found.");
                connectionString = settings.ConnectionString;
            }
            var conn = new SQLiteConnection(connectionString);
            conn.Open();
            return conn;
        }

        public static SQLiteCommand Command(SQLiteConnection conn, string sql, params object[] values)
        {
            var cmd = new SQLiteCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return cmd;
        }

        public static int Execute(SQLiteConnection conn, string sql, params object[] values)
        {
            using (var cmd = Command(conn, sql, values))
                return cmd.ExecuteNonQuery();
        }

        public static string Scalar(SQLiteConnection conn, string sql, params object[] values)
        {
            using (var cmd = Command(conn, sql, values))
            {
                var value = cmd.ExecuteScalar();
                return value == null || value is DBNull ? null : value.ToString();
            }
        }

        // The ApplicationId of ApplicationName, the row being added on first use.
        public string ApplicationId(SQLiteConnection conn)
        {
            Execute(conn, "INSERT OR IGNORE INTO aspnet_Applications (ApplicationId, ApplicationName) VALUES (@p0, @p1)",
                Guid.NewGuid().ToString(), ApplicationName);
            return Scalar(conn, "SELECT ApplicationId FROM aspnet_Applications WHERE ApplicationName = @p0", ApplicationName);
        }

        public static string UserId(SQLiteConnection conn, string appId, string username)
        {
            return Scalar(conn, "SELECT UserId FROM aspnet_Users WHERE LoweredUsername = @p0 AND ApplicationId = @p1",
                username.ToLowerInvariant(), appId);
        }

        public static string RoleId(SQLiteConnection conn, string appId, string roleName)
        {
            return Scalar(conn, "SELECT RoleId FROM aspnet_Roles WHERE LoweredRoleName = @p0 AND ApplicationId = @p1",
                roleName.ToLowerInvariant(), appId);
        }
    }
}
