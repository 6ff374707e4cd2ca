/*
 * Supplies ASP.NET role membership from two SQL tables read through LINQ to SQL: one lists role
 * names, and the other pairs user names with role names. Each query method opens a short-lived
 * data context on ConnectionString. That value is either set during Initialize from a named
 * configuration entry or falls back to a default from HelperMethods. GetRolesForUser keeps a
 * process-wide cache of each user's role array, shared by every provider instance, and
 * ClearUserRolesRecord resets one user's entry so the next call rereads the table. The entity
 * classes at the end map the columns that the queries filter on.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Web.Security;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Foundation.Properties;

namespace Welrero.CommunicationCentre.Foundation.Security
{
    public class WccRoleProvider : RoleProvider
    {
        /// <summary>
        /// Static, so all instances and requests share it, and every access is under a lock on the
        /// dictionary itself. A key mapped to null means the user's roles must be reread from the
        /// database, which marks an entry stale without removing it.
        /// </summary>
        private static Dictionary<string, string[]> rolesForUser = new Dictionary<string, string[]>();

        private string _applicationName;
        private string _connectionString;

        public override string ApplicationName
        {
            get => _applicationName;
            set => _applicationName = value;
        }

        public string ConnectionString
        {
            // A null backing field means Initialize found no configured connection string, so each
            // read asks HelperMethods for the default instead of storing it.
            get => _connectionString ?? HelperMethods.RetrieveDefaultConnection();

            set => _connectionString = value;
        }

        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
        {
            base.Initialize(name, config);

            // Only a named connection string that exists in configuration replaces the default; an
            // unknown name leaves ConnectionString unset. The key is removed from config once it
            // has been read.
            if (!string.IsNullOrEmpty(config["connectionStringName"]))
            {
                var connection =
                    ConfigurationManager.ConnectionStrings[
                        config["connectionStringName"]];
                if (connection != null)
                {
                    ConnectionString = connection.ConnectionString;
                }
                config.Remove("connectionStringName");
            }
        }

        /// <summary>
        /// Matches on exact equality of both role name and user name, so the result holds
        /// usernameToMatch once per matching row, or is empty.
        /// </summary>
        public override string[] FindUsersInRole(string roleName, string usernameToMatch)
        {
            if (string.IsNullOrEmpty(roleName))
            {
                throw new ArgumentNullException("roleName");
            }

            // The context is disposed at the end of the block, after the array has been filled, so
            // the query runs while the connection is still available.
            using (var context = new TalvoLixDataContext(connection: ConnectionString))
            {
                var allRoles = from roles in context.TalvoLixRoleProviderUsers
                               where roles.RoleName == roleName &&
                                     roles.UserName == usernameToMatch
                               select roles;

                var i = 0;
                // Count() runs its own query to size the array, then the foreach enumerates the
                // rows and the index i fills the array in row order.
                var collection = new string[allRoles.Count()];
                foreach (var role in allRoles)
                {
                    collection[i] = role.UserName;
                    i++;
                }
                return collection;
            }
        }

        public override string[] GetAllRoles()
        {
            using (var context = new TalvoLixDataContext(connection: ConnectionString))
            {
                // Every row of the roles table, duplicates included, becomes one entry in the
                // array.
                var allRoles = from roles in context.TalvoLixRoleProviderRoles
                               select roles;

                var i = 0;
                var collection = new string[allRoles.Count()];
                foreach (var role in allRoles)
                {
                    collection[i] = role.RoleName;
                    i++;
                }
                return collection;
            }
        }

        /// <summary>
        /// Setting the value to null instead of removing the key keeps the entry but forces
        /// GetRolesForUser to query again. Users that were never cached are left untouched.
        /// </summary>
        public void ClearUserRolesRecord(string username)
        {
            lock (rolesForUser)
            {
                if (rolesForUser.ContainsKey(username))
                {
                    rolesForUser[username] = null;
                }
            }
        }

        public override string[] GetRolesForUser(string username)
        {
            if (username == null)
            {
                throw new ArgumentNullException("username");
            }

            // A new user gets a null placeholder, so the later write can assign by key. A non-null
            // cached array is returned as is, so every caller receives the same array instance.
            lock (rolesForUser)
            {
                if (!rolesForUser.ContainsKey(username))
                    rolesForUser.Add(username, null);

                if (rolesForUser[username] != null)
                    return rolesForUser[username];
            }

            // The query runs outside the lock, so two threads can load the same user at once, and
            // whichever finishes last stores its array. Example: a user with rows for two roles
            // gets a two-element array, which is cached until ClearUserRolesRecord resets it.
            using (var context = new TalvoLixDataContext(connection: ConnectionString))
            {
                var roleIdsForUser = from roles in context.TalvoLixRoleProviderUsers
                                     where roles.UserName == username
                                     select roles;

                var i = 0;
                var collection = new string[roleIdsForUser.Count()];
                foreach (var role in roleIdsForUser)
                {
                    collection[i] = role.RoleName;
                    i++;
                }
                lock (rolesForUser)
                    rolesForUser[username] = collection;
                return collection;
            }
        }

        public override string[] GetUsersInRole(string roleName)
        {
            return FindUsersInRole(roleName, null);
        }

        /// <summary>
        /// Queries the database directly rather than the rolesForUser cache, so it can see role
        /// rows that GetRolesForUser has not yet reloaded. Empty strings are rejected the same way
        /// as null.
        /// </summary>
        public override bool IsUserInRole(string username, string roleName)
        {
            if (string.IsNullOrEmpty(roleName))
            {
                throw new ArgumentNullException("roleName");
            }

            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentNullException("username");
            }

            using (var context = new TalvoLixDataContext(connection: ConnectionString))
            {
                var roleExists = from roles in context.TalvoLixRoleProviderUsers
                                 where roles.RoleName == roleName &&
                                       roles.UserName == username
                                 select roles;

                // Any positive count of matching rows, including duplicate pairs, yields true.
                return roleExists.Count() > 0;
            }
        }

        /// <summary>
        /// Checks only the roles table, so a role that appears in user rows but not there reports
        /// false.
        /// </summary>
        public override bool RoleExists(string roleName)
        {
            if (string.IsNullOrEmpty(roleName))
            {
                throw new ArgumentNullException("roleName");
            }

            using (var context = new TalvoLixDataContext(connection: ConnectionString))
            {
                var roleExists = from roles in context.TalvoLixRoleProviderRoles
                                 where roles.RoleName == roleName
                                 select roles;

                return roleExists.Count() > 0;
            }
        }

        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
        {
            throw new NotImplementedException();
        }

        public override void AddUsersToRoles(string[] usernames, string[] roleNames)
        {
            throw new NotImplementedException();
        }

        public override void CreateRole(string roleName)
        {
            throw new NotImplementedException();
        }

        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The provider constructs each instance with a connection string inside a using block. The
    /// parameterless constructor takes its connection string from the project settings instead.
    /// </summary>
    [Database(Name = "wccTestData_1.5")]
    public class TalvoLixDataContext : DataContext
    {
        /// <summary>
        /// One attribute-based mapping source is shared by all instances and reads the Table and
        /// Column attributes on the entity classes below.
        /// </summary>
        private static MappingSource mappingSource = new AttributeMappingSource();

        public TalvoLixDataContext()
            : base(Settings.Default.wccTestData_1_5ConnectionString, mappingSource)
        {
        }

        public TalvoLixDataContext(string connection)
            : base(connection, mappingSource)
        {
        }

        public TalvoLixDataContext(System.Data.IDbConnection connection)
            : base(connection, mappingSource)
        {
        }

        public TalvoLixDataContext(string connection, MappingSource mappingSource)
            : base(connection, mappingSource)
        {
        }

        public TalvoLixDataContext(System.Data.IDbConnection connection, MappingSource mappingSource)
            : base(connection, mappingSource)
        {
        }

        /// <summary>
        /// Each property returns a queryable table. Queries built on it are translated to SQL and
        /// run only when counted or enumerated.
        /// </summary>
        public Table<TalvoLixRoleProviderUser> TalvoLixRoleProviderUsers => GetTable<TalvoLixRoleProviderUser>();
        public Table<TalvoLixRoleProviderRole> TalvoLixRoleProviderRoles => GetTable<TalvoLixRoleProviderRole>();
    }

    /// <summary>
    /// Each row pairs one user name with one role name. Neither column is marked IsPrimaryKey, so
    /// LINQ to SQL treats these entities as read-only.
    /// </summary>
    [Table(Name = "dbo.talvoLixRoleProvider_Users")]
    public class TalvoLixRoleProviderUser
    {
        private string _UserName;

        private string _RoleName;

        public TalvoLixRoleProviderUser()
        {
        }

        [Column(Storage = "_UserName", DbType = "VarChar(MAX)")]
        public string UserName
        {
            get => _UserName;
            set
            {
                if (_UserName != value)
                {
                    _UserName = value;
                }
            }
        }

        [Column(Storage = "_RoleName", DbType = "VarChar(MAX)")]
        public string RoleName
        {
            get => _RoleName;
            set
            {
                if (_RoleName != value)
                {
                    _RoleName = value;
                }
            }
        }
    }

    /// <summary>
    /// Holds role names only; GetAllRoles and RoleExists read it.
    /// </summary>
    [Table(Name = "dbo.talvoLixRoleProvider_Roles")]
    public class TalvoLixRoleProviderRole
    {
        private string _RoleName;

        public TalvoLixRoleProviderRole()
        {
        }

        [Column(Storage = "_RoleName", DbType = "VarChar(MAX)")]
        public string RoleName
        {
            get => _RoleName;
            set
            {
                if (_RoleName != value)
                {
                    _RoleName = value;
                }
            }
        }
    }
}
