// Stand-in for a SQLite ASP.NET role provider (none is served by the registry), written from the
// program's callers (src/IdentityConfig.cs, Roles/[Authorize]): roles in aspnet_Roles and aspnet_UsersInRoles.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Web.Security;

namespace DrateVex.Stubs
{
    public class SQLiteRoleProvider : RoleProvider
    {
        SQLiteStore store;

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);
            store = new SQLiteStore(config);
        }

        public override string ApplicationName
        {
            get { return store.ApplicationName; }
            set { store.ApplicationName = value; }
        }

        public override bool RoleExists(string roleName)
        {
            using (var conn = store.Open())
                return SQLiteStore.RoleId(conn, store.ApplicationId(conn), roleName) != null;
        }

        public override void CreateRole(string roleName)
        {
            using (var conn = store.Open())
            {
                string appId = store.ApplicationId(conn);
                if (SQLiteStore.RoleId(conn, appId, roleName) != null)
                    throw new ProviderException("The role '" + roleName + "' already exists.");
                SQLiteStore.Execute(conn, "INSERT INTO aspnet_Roles (RoleId, RoleName, LoweredRoleName, ApplicationId) VALUES (@p0, @p1, @p2, @p3)",
                    Guid.NewGuid().ToString(), roleName, roleName.ToLowerInvariant(), appId);
            }
        }

        public override void AddUsersToRoles(string[] usernames, string[] roleNames)
        {
            using (var conn = store.Open())
            using (var tx = conn.BeginTransaction())
            {
                string appId = store.ApplicationId(conn);
                foreach (var username in usernames)
                {
                    string userId = SQLiteStore.UserId(conn, appId, username);
                    if (userId == null)
                        throw new ProviderException("The user '" + username + "' was not found.");
                    foreach (var roleName in roleNames)
                    {
                        string roleId = SQLiteStore.RoleId(conn, appId, roleName);
                        if (roleId == null)
                            throw new ProviderException("The role '" + roleName + "' was not found.");
                        // A user who is already in the role is skipped without error, whereas
                        // SqlRoleProvider throws a ProviderException for that pair.
                        SQLiteStore.Execute(conn, "INSERT OR IGNORE INTO aspnet_UsersInRoles (UserId, RoleId) VALUES (@p0, @p1)", userId, roleId);
                    }
                }
                tx.Commit();
            }
        }

        /// <summary>
        /// A null username or roleName fails here with NullReferenceException, where
        /// SqlRoleProvider throws ArgumentNullException.
        /// </summary>
        public override bool IsUserInRole(string username, string roleName)
        {
            using (var conn = store.Open())
            {
                string appId = store.ApplicationId(conn);
                return SQLiteStore.Scalar(conn, @"SELECT 1 FROM aspnet_UsersInRoles ur
                    JOIN aspnet_Users u ON u.UserId = ur.UserId JOIN aspnet_Roles r ON r.RoleId = ur.RoleId
                    WHERE u.LoweredUsername = @p0 AND r.LoweredRoleName = @p1 AND u.ApplicationId = @p2 AND r.ApplicationId = @p2",
                    username.ToLowerInvariant(), roleName.ToLowerInvariant(), appId) != null;
            }
        }

        public override string[] GetRolesForUser(string username)
        {
            var roles = new List<string>();
            using (var conn = store.Open())
            {
                string appId = store.ApplicationId(conn);
                using (var cmd = SQLiteStore.Command(conn, @"SELECT r.RoleName FROM aspnet_UsersInRoles ur
                    JOIN aspnet_Users u ON u.UserId = ur.UserId JOIN aspnet_Roles r ON r.RoleId = ur.RoleId
                    WHERE u.LoweredUsername = @p0 AND u.ApplicationId = @p1 AND r.ApplicationId = @p1 ORDER BY r.RoleName",
                    username.ToLowerInvariant(), appId))
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        roles.Add(reader.GetString(0));
            }
            return roles.ToArray();
        }

        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole) { throw new NotSupportedException(); }
        public override string[] FindUsersInRole(string roleName, string usernameToMatch) { throw new NotSupportedException(); }
        public override string[] GetAllRoles() { throw new NotSupportedException(); }
        public override string[] GetUsersInRole(string roleName) { throw new NotSupportedException(); }
        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames) { throw new NotSupportedException(); }
    }
}
