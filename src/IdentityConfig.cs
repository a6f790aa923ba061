/*
 * At startup, creates the SQLite membership database in the settings folder and points the first
 * configured connection string at it. It then makes sure every ApplicationUserRole name exists as
 * a role and that an Admin account exists in the Admin role. The steps must run in this order,
 * because the Roles and Membership calls go through the configured providers and need the tables
 * and the rewritten connection string first. The create statements are idempotent, so running
 * Configure on every start keeps existing accounts.
 */
using DrateVex.Config;
using DrateVex.Web.ViewModel;
using OpenNETCF.ORM;
using System;
using System.Configuration;
using System.Data.SQLite;
using System.Reflection;
using System.Web.Configuration;
using System.Web.Security;


namespace DrateVex
{
    public class IdentityConfig
    {
        public static void Configure()
        {
            // The paths are joined by plain concatenation, so the file lands inside the folder
            // only if SettingsFolder ends with a path separator.
            var dbName = AppInfo.SettingsFolder + "accounts.ds";

            InitialiseSQLiteMemebershipDatabase(dbName);
            var conn = ConfigurationManager.ConnectionStrings[0];  
            // Connection strings loaded from configuration are read-only. The private read-only
            // flag is looked up under whichever of the two field names ConfigurationElement
            // declares, cleared so the entry can be edited, and set back afterwards.
            FieldInfo fi = typeof(ConfigurationElement)
                   .GetField("_bReadOnly", BindingFlags.NonPublic | BindingFlags.Instance) ?? typeof(ConfigurationElement).GetField("readOnly", BindingFlags.NonPublic | BindingFlags.Instance);
            fi.SetValue(conn, false);
            // Renames the first entry and points it at the file prepared above. For example, a
            // settings folder of C:\Data\ gives Data Source=C:\Data\accounts.ds;Version=3.
            conn.Name = "MembershipDbConnection";
            conn.ConnectionString = string.Format("Data Source={0};Version=3",dbName);
            fi.SetValue(conn, true);
            // Creates any ApplicationUserRole name that is missing as a role, so a new enum member
            // becomes a role on the next start.
            foreach (var role in Enum.GetNames(typeof(ApplicationUserRole)))
            {
                if (!Roles.RoleExists(role))
                    Roles.CreateRole(role);
            }

            // The account is created with the AdminDefaultPassword app setting only when no user
            // of that name exists, so an existing Admin keeps its current password.
            if(IdentityConfig.AdminUser ==null || Membership.GetUser(IdentityConfig.AdminUser) == null )
            {

                Membership.CreateUser(IdentityConfig.AdminUser, IdentityConfig.AdminDefaultPassword);
                Roles.AddUserToRole(IdentityConfig.AdminUser, ApplicationUserRole.Admin.ToString());
            }
        }
        /// <summary>
        /// Opens the database file at the given path and runs each statement in turn on one
        /// connection.
        /// </summary>
        static void InitialiseSQLiteMemebershipDatabase(string fileName)
        {

            // The tables and indexes follow the ASP.NET membership schema, and "if not exists"
            // makes each statement a no-op when the object is already there. The unique indexes
            // allow one lowered user name per application, one lowered role name per application,
            // and no duplicate user-role pair.
            var sqlList = new[] { "create table if not exists aspnet_Applications  ( ApplicationId TEXT PRIMARY KEY UNIQUE NOT NULL, ApplicationName TEXT UNIQUE NOT NULL, Description TEXT NULL )",
@"CREATE TABLE if not exists aspnet_Roles
                 (
                 RoleId TEXT PRIMARY KEY UNIQUE NOT NULL,
                 RoleName TEXT NOT NULL,
                 LoweredRoleName TEXT NOT NULL,
                 ApplicationId TEXT NOT NULL
                 )"
                 ,
@"CREATE TABLE if not exists  aspnet_UsersInRoles
                 (
                 UserId TEXT NOT NULL,
                 RoleId TEXT NOT NULL
                 )",
@"CREATE TABLE if not exists  aspnet_Profile 
                 (
                 UserId TEXT UNIQUE NOT NULL,
                 LastUpdatedDate TIMESTAMP NOT NULL,
                 PropertyNames TEXT NOT NULL,
                 PropertyValuesString TEXT NOT NULL,
                 PropertyValuesBinary BLOB NOT NULL
                 )",
@"CREATE TABLE if not exists aspnet_Users 
                 (
                 UserId TEXT PRIMARY KEY UNIQUE NOT NULL,
                 Username TEXT NOT NULL,
                 LoweredUsername TEXT NOT NULL,
                 ApplicationId TEXT NOT NULL,
                 Email TEXT NULL,
                 LoweredEmail TEXT NULL,
                 Comment TEXT NULL,
                 Password TEXT NOT NULL,
                 PasswordFormat TEXT NOT NULL,
                 PasswordSalt TEXT NOT NULL,
                 PasswordQuestion TEXT NULL,
                 PasswordAnswer TEXT NULL,
                 IsApproved BOOL NOT NULL,
                 IsAnonymous BOOL  NOT NULL,
                 LastActivityDate TIMESTAMP  NOT NULL,
                 LastLoginDate TIMESTAMP NOT NULL,
                 LastPasswordChangedDate TIMESTAMP NOT NULL,
                 CreateDate TIMESTAMP  NOT NULL,
                 IsLockedOut BOOL NOT NULL,
                 LastLockoutDate TIMESTAMP NOT NULL,
                 FailedPasswordAttemptCount INTEGER NOT NULL,
                 FailedPasswordAttemptWindowStart TIMESTAMP NOT NULL,
                 FailedPasswordAnswerAttemptCount INTEGER NOT NULL,
                 FailedPasswordAnswerAttemptWindowStart TIMESTAMP NOT NULL
                  )",
                  "CREATE UNIQUE INDEX  if not exists idxUsers ON aspnet_Users ( 'LoweredUsername' , 'ApplicationId' )",
@"CREATE INDEX  if not exists idxUsersAppId ON aspnet_Users ( 'ApplicationId' )",
@"CREATE UNIQUE INDEX if not exists idxRoles ON aspnet_Roles ( 'LoweredRoleName' , 'ApplicationId' )",
@"CREATE UNIQUE INDEX if not exists  idxUsersInRoles ON aspnet_UsersInRoles ( 'UserId', 'RoleId')"



    };

            // Statements run in array order, so each table exists before the indexes created on
            // it.
            using (var conn = new SQLiteConnection(string.Format("Data Source={0};Version=3", fileName)))
            {

                conn.Open();
                foreach (var item in sqlList)
                {
                    using (var sqlCommand = new SQLiteCommand(item, conn))
                        sqlCommand.ExecuteNonQuery();
                }

                conn.Close();
            }
        }
      
        private const string AdminUser = "Admin";
        /// <summary>
        /// Read once, when the class is first used, from the web.config app settings.
        /// </summary>
        private static readonly string AdminDefaultPassword = WebConfigurationManager.AppSettings["AdminDefaultPassword"];
    }
}
