/*
 * Serves as an ASP.NET membership provider that reads users from a persistence session and a
 * remote core service, and does not keep its own user table. Initialize must run first. It reads
 * the config keys, builds the shared session with its persistence provider and settles the
 * application name. The lookup methods build query expressions, fetch BusinessObjectPrincipal
 * records through that session and wrap each one in a WccMembershipUser. ValidateUser checks the
 * password against the principals, or against the administration found from the request URL when
 * multi-administration is on. It then clears the user's role record and writes a login row, and
 * the mutating and password-management members throw NotSupportedException.
 */
namespace Welrero.CommunicationCentre.Foundation.Security
{
    using Welrero.CommunicationCentre.Foundation.Persistence.Common;
    using Welrero.CommunicationCentre.Foundation.Properties;
    using Welrero.CommunicationCentre.Foundation.Query;
    using Welrero.CommunicationCentre.Utilities;
    using Welrero.CommunicationCentre.WebClients;
    using Welrero.CommunicationCentre.WebClients.CoreServiceWS;
    using Microsoft.Practices.EnterpriseLibrary.Security.Cryptography;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Configuration.Provider;
    using System.Data;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Web;
    using System.Web.Hosting;
    using System.Web.Security;

    /// <summary>
    /// Read-only membership provider. Settings left unset in config fall back to Settings.Default
    /// or built-in names through the public properties, and every lookup goes through the single
    /// session that Initialize creates.
    /// </summary>
    public class WccMembershipProvider : MembershipProvider, IDisposable
    {
        #region Fields

        private string _applicationName;
        private string _connectionStringName;

        private string _coreServiceUrl;
        /// <summary>
        /// Nullable so that "not configured" can be told apart from a real value; the
        /// MultiAdministration property then falls back to Settings.Default.
        /// </summary>
        private MultiAdministrationType? _multiAdministration;
        private string _wccRoleProviderName;
        /// <summary>
        /// Created once in Initialize and shared by the lookup methods; Dispose releases it.
        /// ValidateCredentials does not use it and opens its own session.
        /// </summary>
        private Session _wccSession;
        /// <summary>
        /// Set only as the last step of Initialize; it makes any later Initialize call return at
        /// once and unlocks the ApplicationName getter.
        /// </summary>
        private bool _initialized;

        #endregion

        #region Implementation of MembershipProvider

        public override string ApplicationName
        {
            get
            {
                // Reading the name before Initialize throws, but the setter has no such guard. A
                // value set before Initialize survives when config has no applicationName, because
                // Initialize only derives a name while the field is null or empty.
                if (!this._initialized)
                {
                    throw new InvalidOperationException(Resources.WccMembershipProvider_NotInitialized);
                }

                return _applicationName;
            }

            set
            {
                this._applicationName = value;
            }
        }

        public string ConnectionStringName
        {
            get
            {
                return this._connectionStringName;
            }

            set
            {
                this._connectionStringName = value;
            }
        }

        public string CoreServiceUrl
        {
            get
            {
                // Setting null brings back the Settings.Default fallback; ValidateCredentials and
                // GetUser(string, bool) build their web clients from this value.
                return _coreServiceUrl ?? Settings.Default.CoreServiceUrl;
            }

            set
            {
                _coreServiceUrl = value;
            }
        }

        public MultiAdministrationType MultiAdministration
        {
            get
            {
                // An unrecognised multiAdministration value in config leaves the field null, so
                // this still returns the Settings.Default value.
                return _multiAdministration ?? Settings.Default.MultiAdministration;
            }

            set
            {
                _multiAdministration = value;
            }
        }

        public string WccRoleProviderName
        {
            get
            {
                // ValidateUser uses this name to look up the role provider in Roles.Providers
                // after a successful login.
                return _wccRoleProviderName ?? "wccRoleProvider";
            }

            set
            {
                _wccRoleProviderName = value;
            }
        }

        /// <summary>
        /// Null until Initialize has run; every lookup dereferences it without a check.
        /// </summary>
        private Session WccSession
        {
            get
            {
                return _wccSession;
            }
        }

        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
        {
            // A second call returns before the config is read, so the first configuration always
            // wins.
            if (_initialized)
            {
                return;
            }

            // Initialize values from web.config.
            if (config == null)
                throw new ArgumentNullException("config");

            if (name == null || name.Length == 0)
                name = "WccMembershipProvider";

            // The resolved name, defaulted above for null or empty input, is what lookups later
            // pass as the provider name of each WccMembershipUser.
            base.Initialize(name, config);
            
            if (!String.IsNullOrEmpty(config["applicationName"]))
            {
                _applicationName = config["applicationName"];
                // Each recognised key is read only when non-empty and is then removed from the
                // collection. An empty value leaves the field null, so the matching property
                // fallback applies.
                config.Remove("applicationName");
            }

            if (!String.IsNullOrEmpty(config["connectionStringName"]))
            {
                _connectionStringName = config["connectionStringName"];
                config.Remove("connectionStringName");
            }

            if (!String.IsNullOrEmpty(config["coreServiceUrl"]))
            {
                _coreServiceUrl = config["coreServiceUrl"];
                config.Remove("coreServiceUrl");
            }

            if (!String.IsNullOrEmpty(config["multiAdministration"]))
            {
                string multiAdmin = config["multiAdministration"];
                // Enum.IsDefined with a string only matches member names exactly, case included,
                // so a numeric string or a differently cased name is ignored. The key is still
                // removed.
                if (Enum.IsDefined(typeof(MultiAdministrationType), multiAdmin))
                {
                    _multiAdministration = (MultiAdministrationType)Enum.Parse(typeof(MultiAdministrationType), multiAdmin);
                }

                config.Remove("multiAdministration");
            }

            if (!String.IsNullOrEmpty(config["wccRoleProviderName"]))
            {
                _wccRoleProviderName = config["wccRoleProviderName"];
                config.Remove("wccRoleProviderName");
            }

            if (_wccSession == null)
            {
                _wccSession = new Session(false);
            }

            // The persistence provider is chosen by connection string name, which is still null
            // here if config did not supply one.
            var persistenceProvider = PersistenceProviderFactory.GetProvider(_wccSession, _connectionStringName);
            _wccSession.PersistenceProvider = persistenceProvider;

            // Ensure the application name isn't unspecified.
            if (_applicationName == null || _applicationName.Length == 0)
            {
                try
                {
                    // The fallback order is the web application's virtual path, then the process's
                    // main module name cut at its first dot (for example "Worker.Host.exe" becomes
                    // "Worker").
                    var path = HostingEnvironment.ApplicationVirtualPath;
                    if (String.IsNullOrEmpty(path))
                    {
                        path = Process.GetCurrentProcess().MainModule.ModuleName;
                        var pos = path.IndexOf('.');
                        if (pos != -1)
                        {
                            path = path.Remove(pos);
                        }
                    }

                    if (String.IsNullOrEmpty(path))
                    {
                        _applicationName = "/";
                    }

                    _applicationName = path;
                }
                catch (Exception)
                {
                    // Any exception while working out the name, such as reading the process
                    // module, makes the name "/".
                    _applicationName = "/";
                }
            }

            _initialized = true;
        }

        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            totalRecords = 0;
            // Always returns an empty collection with zero total, whatever the email or paging.
            return new MembershipUserCollection();
        }

        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            // An empty pattern is rejected as well as null. The pattern goes to the Like
            // comparisons as given, and no wildcards are added here.
            if (usernameToMatch == null || usernameToMatch.Length == 0)
                throw new ArgumentNullException("usernameToMatch");

            return FindUsers(usernameToMatch, false, pageIndex, pageSize, out totalRecords);
        }

        private MembershipUserCollection FindUsers(string usernameToMatch, bool exactMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            using (var eb = new ExpressionBuilder())
            {
                // One expression is used for both view fetches: it matches on either
                // UserPrincipalName or UserId.
                var expression = eb["UserPrincipalName"].Like(usernameToMatch).Or(eb["UserId"].Like(usernameToMatch));
                // The Id column is added to the view because the rows are later read by position,
                // ItemArray[0], and parsed as Guids.
                ExpressionBuilderHelper.Add(expression.Builder.View, eb["Id"]);
                totalRecords = 0;

                // Fetch organizations.
                var organizationType = Type.GetType("Welrero.CommunicationCentre.Application.BusinessObjects.Organization, TalvoLix.Application.BusinessObjects");
                // totalRecords is passed by ref to both fetches, but it is overwritten at the end
                // of this method.
                var dataView = WccSession.FetchView(organizationType, expression, pageIndex, pageSize, ref totalRecords);

                // Fetch persons.
                var personType = Type.GetType("Welrero.CommunicationCentre.Application.BusinessObjects.Person, TalvoLix.Application.BusinessObjects");
                // Organisations and persons are paged separately with the same page values, so the
                // merged view can hold up to twice pageSize rows. For example, pageSize 10 gives
                // up to 10 organisation rows plus 10 person rows.
                dataView.Merge(WccSession.FetchView(personType, expression, pageIndex, pageSize, ref totalRecords));
                // A lazy sequence; it is only enumerated when the In expression below is
                // evaluated.
                var idCollection = dataView.Select().Select(row => new Guid(row.ItemArray[0].ToString()));

                // Fetch parties specificicly to get the UserId.
                var principals = WccSession.FetchAll<BusinessObjectPrincipal>(eb["Id"].In(idCollection), pageSize);

                var retval = new MembershipUserCollection();
                // Holds the UserIds already added; a principal whose UserId was seen earlier is
                // skipped, so a page can hold fewer users than pageSize.
                var userMap = new Collection<string>();
                // The views above already hold only the requested page.
                var takeTo = Math.Min(principals.Count, pageSize);
                for (var i = 0; i < takeTo; i++)
                {
                    if (!userMap.Contains(principals[i].UserId))
                    {
                        userMap.Add(principals[i].UserId);

                        var userMembership = new WccMembershipUser(principals[i], this.Name, true, false, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue) { Id = principals[i].Id };
                        retval.Add(userMembership);
                    }
                }

                // The total reported is the number of principals fetched for this page, which
                // replaces the counts from the view fetches.
                totalRecords = principals.Count;
                return retval;
            }
        }

        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
        {
            using (var eb = new ExpressionBuilder())
            {
                // Only principals with a UserPrincipalName or UserId count as users. All of them
                // are loaded, and paging happens in memory below.
                var expression = eb["UserPrincipalName"].IsNotNull().Or(eb["UserId"].IsNotNull());
                var principals = WccSession.FetchAll<BusinessObjectPrincipal>(expression);

                var retval = new MembershipUserCollection();
                // Worked example: 25 principals, pageIndex 2, pageSize 10 gives i from 20 to
                // min(25, 30) = 25, so 5 users and totalRecords 25. A page past the end yields an
                // empty collection.
                var takeTo = Math.Min(principals.Count, pageIndex * pageSize + pageSize);
                for (var i = pageIndex * pageSize; i < takeTo; i++)
                {
                    var userMembership = new WccMembershipUser(principals[i], this.Name, true, false, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue) { Id = principals[i].Id };
                    retval.Add(userMembership);
                }

                totalRecords = principals.Count;
                return retval;
            }
        }

        public override MembershipUser GetUser(string username, bool userIsOnline)
        {
            // An empty user name is rejected with ArgumentNullException, as null is.
            if (username == null || username.Length == 0)
                throw new ArgumentNullException("username");

            BusinessObjectPrincipal principal = null;
            using ( var eb = new ExpressionBuilder( typeof( BusinessObjectPrincipal ), QueryLocations.DataStore, Transience.Current ) )
            {
                // The web client is created on both branches and its service client is closed in
                // the finally block, even when a lookup throws.
                var webClient = new WebClient(CoreServiceUrl, false);
                try
                {
                    if (principal == null)
                    {
                        // Fall back to code from the old CC.
                        if (this.MultiAdministration != MultiAdministrationType.None)
                        {
                            // In multi-administration mode the administration comes from the
                            // request cookie, and the core service resolves the parties for that
                            // user name within it.
                            var cookieAdministrationId = Common.GetAdministrationIdFromCookie();
                            var partiesData = webClient.CoreService.GetPartiesBasedOnUsername(username, cookieAdministrationId);
                            // Exactly one party is then loaded by its Id through the shared
                            // session. Several parties throw, and none leaves principal null, so
                            // the method returns null.
                            if (partiesData.Length == 1)
                            {
                                principal = WccSession.Fetch<BusinessObjectPrincipal>( eb["Id"].Is(partiesData[0]["Id"]) );
                            }
                            else
                                if (partiesData.Length > 1)
                                {
                                    throw new Exception(string.Format("Multiple parties have been found for user id '{0}', administration '{1}'", username, cookieAdministrationId));
                                }
                        }
                        else
                        {
                            var expression = eb[ "UserPrincipalName" ].Is( username ).Or( eb[ "UserId" ].Is( username ) );
                            // Fetching at most two rows is enough to tell "exactly one" from
                            // "ambiguous"; ambiguity throws instead of picking one.
                            var principals = WccSession.FetchAll<BusinessObjectPrincipal>( expression, 2 );
                            if ( principals.Count == 1 )
                            {
                                principal = principals[ 0 ];
                            }
                            else
                                if ( principals.Count > 1 )
                                {
                                    throw new Exception( string.Format( "Multiple parties have been found for user id '{0}'", username ) );
                                }
                        }
                    }

                }
                finally
                {
                    if (webClient.CoreServiceClient != null)
                    {
                        webClient.CoreServiceClient.Close();
                    }
                }
            }

            MembershipUser user = null;
            if (principal != null)
            {
                // Every user built here is approved and not locked out, and every date is
                // DateTime.MinValue, because the principal record supplies none of these.
                user = new WccMembershipUser(principal, this.Name, true, false, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue) { Id = principal.Id };
            }

            return user;
        }

        /// <summary>
        /// Implementiert een speciale overload voor het ophalen van één gebruiker op basis van een principal sid. Lijkt heel veel op de overload die GetUser implementeert, maar overloading van het 
        /// bestaande GetUser, op principal is niet mogelijk, aangezien providerUserKey ook van het type principal is (en dezelfde gebruiker ophaalt). Hierdoor verwijde de dispatcher de aanroep naar de GetUser 
        /// overload... C'est la vie.
        /// </summary>
        public WccMembershipUser GetUser(string sid)
        {
            if (sid == null)
                throw new ArgumentNullException("sid");

            using (var eb = new ExpressionBuilder())
            {
                // Matches SecurityIdentifier exactly and returns null when no principal has it.
                var expression = eb["SecurityIdentifier"].Is(sid.ToString());
                var principal = WccSession.Fetch<BusinessObjectPrincipal>(expression);
                if (principal == null)
                {
                    return null;
                }

                var user = new WccMembershipUser(principal, this.Name, true, false, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue) { Id = principal.Id };
                return user;
            }
        }

        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
        {
            if (providerUserKey == null)
                throw new ArgumentNullException("providerUserKey");

            // The key must be a boxed Guid; a Guid in string form is rejected with
            // ArgumentException.
            if (!(providerUserKey is Guid))
                throw new ArgumentException(Properties.Resources.WccMembershipProvider_WrongProviderKeyType, "providerUserKey");

            using (var eb = new ExpressionBuilder())
            {
                var expression = eb["Id"].Is(providerUserKey);
                var principal = WccSession.Fetch<BusinessObjectPrincipal>(expression);
                if (principal == null)
                {
                    return null;
                }

                var user = new WccMembershipUser(principal, this.Name, true, false, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue) { Id = principal.Id };
                return user;
            }
        }

        /// <summary>
        /// Implementiert een speciale overload voor het ophalen van één gebruiker op basis van een principal naam. Lijkt heel veel op de overload die GetUser implementeert, maar overloading van het 
        /// bestaande GetUser, op principal is niet mogelijk, aangezien providerUserKey ook van het type principal is (en dezelfde gebruiker ophaalt). Hierdoor verwijde de dispatcher de aanroep naar de GetUser 
        /// overload... C'est la vie.
        /// </summary>
        public WccMembershipUser GetUserByUPN(string userPrincipalName)
        {
            if (userPrincipalName == null)
                throw new ArgumentNullException("sid");

            using (var eb = new ExpressionBuilder())
            {
                // Exact match on UserPrincipalName only; unlike GetUser(string, bool), UserId is
                // not tried and administrations play no part.
                var expression = eb["UserPrincipalName"].Is(userPrincipalName);
                var principal = WccSession.Fetch<BusinessObjectPrincipal>(expression);
                if (principal == null)
                {
                    return null;
                }

                var user = new WccMembershipUser(principal, this.Name, true, false, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue) { Id = principal.Id };
                return user;
            }
        }

        /// <summary>
        /// The policy members below return fixed values: no reset or retrieval, no length or
        /// character minimum, and Int32.MaxValue attempts and window. Hashed matches the hash
        /// comparison that ValidateCredentials performs.
        /// </summary>
        public override bool EnablePasswordReset
        {
            get { return false; }
        }

        public override bool EnablePasswordRetrieval
        {
            get { return false; }
        }

        public override string GetUserNameByEmail(string email)
        {
            // Returns the input unchanged, so the email is used as the user name.
            return email;
        }

        public override int MaxInvalidPasswordAttempts
        {
            get { return Int32.MaxValue; }
        }

        public override int MinRequiredNonAlphanumericCharacters
        {
            get { return 0; }
        }

        public override int MinRequiredPasswordLength
        {
            get { return 0; }
        }

        public override int PasswordAttemptWindow
        {
            get { return Int32.MaxValue; }
        }

        public override MembershipPasswordFormat PasswordFormat
        {
            get { return MembershipPasswordFormat.Hashed; }
        }

        public override string PasswordStrengthRegularExpression
        {
            get { return string.Empty; }
        }

        public override bool RequiresQuestionAndAnswer
        {
            get { return false; }
        }

        public override bool RequiresUniqueEmail
        {
            get { return false; }
        }

        public override bool ChangePassword(string username, string oldPassword, string newPassword)
        {
            // This and the following mutating or password-management members all throw
            // NotSupportedException, so callers must handle that for any create, change, delete,
            // reset, unlock or online-count request.
            throw new NotSupportedException();
        }

        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
        {
            throw new NotSupportedException();
        }

        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
        {
            throw new NotSupportedException();
        }

        public override bool DeleteUser(string username, bool deleteAllRelatedData)
        {
            throw new NotSupportedException();
        }

        public override int GetNumberOfUsersOnline()
        {
            throw new NotSupportedException();
        }

        public override string GetPassword(string username, string answer)
        {
            throw new NotSupportedException();
        }

        public override string ResetPassword(string username, string answer)
        {
            throw new NotSupportedException();
        }

        public override bool UnlockUser(string userName)
        {
            throw new NotSupportedException();
        }

        public override void UpdateUser(MembershipUser user)
        {
            throw new NotSupportedException();
        }

        public override bool ValidateUser(string username, string password)
        {

            string loginMessage = null;
            bool success = false;
            Guid? partyId = default(Guid?);

            // A null user name skips validation entirely; the attempt still reaches the logging
            // step below with no party and no message.
            if (username != null)
            {
                success = ValidateCredentials(username, password, out loginMessage, out partyId);
            }

            if ( success ) 
            {
                WccRoleProvider wccRoleProvider = null;

                try
                {
                    // A ProviderException from the lookup, for example when role management is not
                    // enabled, leaves the variable null, and clearing is then skipped.
                    wccRoleProvider = (WccRoleProvider)Roles.Providers[WccRoleProviderName];
                }
                catch (ProviderException)
                {
                }

                if (wccRoleProvider != null)
                {
                    // Clearing happens only after a successful login, so the next role query for
                    // this user starts from a cleared record.
                    wccRoleProvider.ClearUserRolesRecord(username);
                }
            }

            // Every attempt is logged, successful or not. Any failure in building or running the
            // insert is swallowed, so logging can never change the returned result.
            try
            {
                // save evaluation logdata
                var partyIdSql = partyId == null ? "null" : string.Format("'{0}'", partyId);
                // Invariant culture keeps the timestamp layout fixed, whatever culture the server
                // uses.
                var logdate = DateTime.Now.ToString("yyyyMMdd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                // Doubled quotes from the messages are first turned back into single ones, then
                // every quote is doubled for SQL. For example, user ''bob'' becomes user 'bob' and
                // then user ''bob'', which stores as user 'bob'. A null message formats as an
                // empty string.
                var loginMessageSql = loginMessage == null ? null : loginMessage.Replace("''", "'").Replace("'", "''");
                string sql = @"
						INSERT INTO [dbo].[PartyLogin]
							([Id]
							,[PartyId]
							,[LoginTimestamp]
							,[CreatedById]
							,[CreatedOn]
							,[ModifiedById]
							,[LastModifiedOn]
							,[Successful]
							,[Message])
						 VALUES
							(NEWID()
							,{0}
							,'{1}'
							,'{2}'
							,'{3}'
							,'{4}'
							,'{5}'
							,{6}
							,'{7}')";
                // The party Id, or Guid.Empty when no party was found, fills both the creator and
                // modifier columns; one timestamp fills all three date columns, and Successful is
                // written as 1 or 0.
                var insertSql = string.Format(sql
                                                            , partyIdSql
                                                            , logdate
                                                            , (partyId == null ? Guid.Empty : partyId)
                                                            , logdate
                                                            , (partyId == null ? Guid.Empty : partyId)
                                                            , logdate
                                                            , (success == true ? 1 : 0)
                                                            , loginMessageSql
                    );
                Welrero.CommunicationCentre.Core.EntityCore.Extensions.SqlHelper.ExecuteSqlCommand(insertSql, this.ConnectionStringName);
            }
            catch {}

            return success;
        }

        /// <summary>
        /// Returns whether the password matches. It always sets loginMessage on every return path,
        /// and sets partyId once a single matching party is identified, so ValidateUser can log
        /// failed attempts against that party.
        /// </summary>
        private bool ValidateCredentials(string username, string password, out string loginMessage, out Guid? partyId)
        {
            loginMessage = null;
            partyId = default(Guid?);
            bool success = false;

            // wCC Part 

            var wcClient = new WebClient(CoreServiceUrl, false);
            try
            {
                // Administration retrieval.
                Guid administrationId = Guid.Empty;
                // The administration is only resolved in multi-administration mode with an HTTP
                // request present; otherwise it stays Guid.Empty, and in that mode the row filter
                // below then matches only rows whose AdministrationId is Guid.Empty.
                if (this.MultiAdministration != MultiAdministrationType.None && HttpContext.Current != null)
                {
                    // Tell core-service the URL we're currently in; this to determine what administration we're currently in.
                    Uri currentUri = HttpContext.Current.Request.Url;
                    string webUrl;
                    if (!String.IsNullOrEmpty(HttpContext.Current.Request["ReturnUrl"]))
                    {
                        webUrl = @"https://" + currentUri.Authority + HttpContext.Current.Request["ReturnUrl"];
                    }
                    else
                    {
                        webUrl = currentUri.ToString();
                    }

                    administrationId = wcClient.CoreService.GetAdministrationForWeb(webUrl);
                }


                // A blank or whitespace password is refused before any party lookup, so partyId
                // stays null for these attempts.
                if (string.IsNullOrWhiteSpace(password))
                {
                    loginMessage = "An empty password has been entered for user ''" + username + "''.";
                    return false;
                }
                if (this.MultiAdministration == MultiAdministrationType.None)
                {
                    // A separate session is opened for each validation and disposed right after,
                    // instead of using the shared provider session.
                    using (var session = new Session(false))
                    {
                        using (var eb = new ExpressionBuilder(typeof(BusinessObjectPrincipal), QueryLocations.DataStore, Transience.Current))
                        {
                            var persistenceProvider = PersistenceProviderFactory.GetProvider(session, ConnectionStringName);
                            session.PersistenceProvider = persistenceProvider;

                            var expression = eb["UserPrincipalName"].Is(username).Or(eb["UserId"].Is(username));
                            // At most two rows are fetched, which is enough to tell a unique match
                            // from an ambiguous one.
                            var principals = session.FetchAll<BusinessObjectPrincipal>(expression, 2);
                            if (principals.Count == 1)
                            {
                                var principal = principals[0];
                                // partyId is set before the password checks, so failed attempts
                                // against a known party are still logged with its Id.
                                partyId = principal.Id;
                                if (string.IsNullOrWhiteSpace(principal.Password))
                                {
                                    loginMessage = string.Format("The password for user ''{0}'' ({1}) is empty in the database.", principal, username);
                                    return false;
                                }
                                // The configured Cryptographer hash instance hashes the entered
                                // password and compares it with the stored hash; the plain
                                // password is never stored.
                                if (!Cryptographer.CompareHash(Settings.Default.MembershipCryptographer, password, principal.Password))
                                {
                                    loginMessage = string.Format("The entered password is incorrect for user ''{0}'' ({1}).", principal, username);
                                    return false;
                                }

                                // The lock check runs only after the password matched, so a locked
                                // party with a wrong password is reported as a wrong password.
                                if (PartyIsLocked(wcClient.CoreService, principal.PartyVerifierId)) 
                                {
                                    loginMessage = string.Format("Party ''{0}'' ({1}) is locked by means of party-verifier ''{2}''.", principal, username, principal.PartyVerifierId);
                                    return false;
                                }
                                
                                success = true;
                                loginMessage = string.Format("User ''{0}'' ({1}) has logged on succesfully.", principal, username);
                                return success;
                            }
                            else if (principals.Count > 1)
                            {
                                loginMessage = "Multiple parties have been found for user ''" + username + "''; login aborted.";
                                return false;
                            }
                            else
                            {
                                loginMessage = "No corresponding party has been found for user id ''" + username + "''.";
                                return false; 
                            }
                        }
                    }
                }
                else
                {
                    // The Stored procedure is replaced by a plain SQL statement to avoid the errors that 
                    // occur when when another (older) CheckUsernamePassword Stored procedure exists in the database.

                    string sql = @"
                                SELECT 
	                                Party.Id				AS Id,
	                                Party.Password			As Password,
	                                Party.PartyVerifierId	AS PartyVerifierId,
	                                Administration.Id		AS AdministrationId
                                FROM Party
                                JOIN PartyAdministration	ON PartyAdministration.PartyId = Party.Id
                                JOIN Administration			ON Administration.Id = PartyAdministration.AdministrationId
                                WHERE
	                                Party.UserId = @username
                                AND	(Party.StartDate IS NULL OR Party.StartDate <= GETDATE())
                                AND	(Party.EndDate IS NULL OR Party.EndDate >= GETDATE())";

                    // The user name is passed as a parameter, not pasted into the SQL text; the
                    // query only returns parties whose start and end dates enclose the current
                    // date.
                    var parameters = new Dictionary<string, object> { { "username", username } };
                    var dataset = Welrero.CommunicationCentre.Core.EntityCore.Extensions.SqlHelper.ExecuteSqlStatement(sql, parameters);
                    var rows = dataset.Select();

                    var administrationIdCollection = rows.Select(row => row["AdministrationId"].ToString());
                    // One user in two parties of the same administration aborts the login. For
                    // example, administrations A, A and B give a count of 3 against 2 distinct
                    // values.
                    if (administrationIdCollection.Count() > administrationIdCollection.Distinct().Count())
                    {
                        loginMessage = "Multiple parties have been found for user id ''" + username + "'' within the same administration; login aborted.";
                        return false;
                    }
                    // Rows with a null password are skipped. The first row that passes every check
                    // ends the loop; a failing row leaves its message and the loop goes on.
                    foreach (DataRow row in rows)
                    {
                        var password2 = row["Password"] as string;
                        // Only the party of the web address's administration may log in there.
                        if (password2 != null && (Guid)row["AdministrationId"] == administrationId)
                        {
                            partyId = (Guid)row["Id"];
                            if (!Cryptographer.CompareHash(Settings.Default.MembershipCryptographer, password, password2))
                            {
                                loginMessage = "The entered password is incorrect for user ''" + username + "''.";
                            }
                            else if (PartyIsLocked(wcClient.CoreService, (Guid)row["PartyVerifierId"]))
                            {
                                loginMessage = string.Format("Party ''{0}'' is locked by means of party-verifier ''{1}''", username, (Guid)row["PartyVerifierId"]);
                            }
                            else
                            {
                                success = true;
                                loginMessage = "User ''" + username + "'' has logged on succesfully.";
                                // The cookie holds the administration that was just validated;
                                // GetUser reads it back in multi-administration mode.
                                Common.SetAdministrationCookie(administrationId); // If the user enters his password, he's allowed. The cookie must also be set.
                                break;

                            }
                        }
                    }
                    if ( ! success )
                    {
                        // When no row succeeds, this replaces any message set in the loop, so a
                        // wrong password and an unknown user are logged with the same text.
                        loginMessage = "No corresponding party has been found for user id ''" + username + "''.";
                    }
                }

            }
            finally
            {
                if (wcClient.CoreServiceClient != null)
                {
                    wcClient.CoreServiceClient.Close();
                }
            }

            return success;
        }

        #endregion
  
        #region Implementation of IDisposable

        /// <summary>
        /// Disposes the shared session, then suppresses finalisation; Dispose(false) releases
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool includeManaged)
        {
            if (!includeManaged)
            {
                return;
            }

            if (_wccSession != null)
            {
                _wccSession.Dispose();
            }
        }

        #endregion

        private bool PartyIsLocked(ICoreService csClient, Guid partyVerifierId)
        {
            bool isLocked = false;
            // Guid.Empty means no verifier, and the party counts as unlocked without calling the
            // core service.
            if (!partyVerifierId.Equals(Guid.Empty))
            {
                // The query XML selects the PartyVerifier whose Id equals the given Guid, through
                // the core service.
                List<Dictionary<string, object>> partyObjects = csClient.FetchBusinesObjectData("PartyVerifier", @"<?xml version=""1.0"" encoding=""utf-16""?>
							<Query QueryType=""Welrero.CommunicationCentre.Application.BusinessObjects.PartyVerifier, TalvoLix.Application.BusinessObjects"" QueryLocation=""Both"" Transience=""All"" xmlns=""http://www.welrero.nl/schemas/expression/2007"">
								<CompareRelationExpression Operator=""Is"">
									<LeftHandSide>
										<CriterionExpression Member=""Id"">
										</CriterionExpression>
									</LeftHandSide>
									<RightHandSide>
										<ConstantExpression Type=""System.Guid"" Value=""" + partyVerifierId.ToString() + @""" />
									</RightHandSide>
								</CompareRelationExpression>
						</Query>", true, RetrievalMethod.Optimized).ToList();

                // Only exactly one result is read; zero or several results leave the party
                // unlocked.
                if (partyObjects.Count == 1)
                {
                    isLocked = (bool)partyObjects.First()["LockLogin"];
                }
            }

            return isLocked;
        }

    }

    /// <summary>
    /// Membership user built from a BusinessObjectPrincipal. The provider fills in every flag and
    /// date, because the principal supplies none.
    /// </summary>
    public class WccMembershipUser : MembershipUser
    {
        #region Constructors

        /// <summary>
        /// UserId serves as both the user name and the email, principal.Id as the provider user
        /// key, and the password question and comment are null.
        /// </summary>
        internal WccMembershipUser(BusinessObjectPrincipal principal, string providerName, bool isApproved, bool isLockedOut, DateTime creationDate, DateTime lastLoginDate, DateTime lastActivityDate, DateTime lastPasswordChangedDate, DateTime lastLockoutDate)
            : base(providerName, principal.UserId, principal.Id, principal.UserId, null, null, isApproved, isLockedOut, creationDate, lastLoginDate, lastActivityDate, lastPasswordChangedDate, lastLockoutDate)
        {

        }

        #endregion

        #region Properties

        /// <summary>
        /// Every creating call in the provider sets this to principal.Id, the same value passed as
        /// providerUserKey, but typed as Guid.
        /// </summary>
        public Guid Id { get; set; }

        #endregion

    }
}
