/*
 * Collects and checks login details for a portal in a WPF dialog, and offers static helpers that
 * try cached credentials before asking the user. GetCredentials normalizes the portal address,
 * reads the cached credential for the site collection, and checks it first through a
 * cookie-issuing authentication service and then through an Azure AD token request. Only if both
 * checks fail does ShowCredentialWindow open the dialog, on the window's dispatcher thread.
 * OkButton_Click runs the same two checks, caches the accepted login and closes with a true
 * result, read back through Credential, AuthenticationCookie and AuthenticatedUser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Welrero.CommunicationCentre.Foundation.Query;
using Welrero.CommunicationCentre.WebClients;

namespace BelreLor
{
    /// <summary>
    /// Interaction logic for CredentialsWindow.xaml
    /// </summary>
    public partial class CredentialsWindow : WccWindow
    {
        #region Private values

        /// <summary>
        /// Reads the cached user name in FillUserName and stores the accepted user name and
        /// password after a successful OK.
        /// </summary>
        private ManageCommonSettings manageCommonSettings;
        private string _selectedPortal;
        /// <summary>
        /// Set only when OkButton_Click accepts the login, so Credential stays null after a cancel
        /// or a failed attempt.
        /// </summary>
        private NetworkCredential _credential;

        #endregion //Private values

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public CredentialsWindow()
        {
            // The culture is set before any resource string is read, so Title and the labels set
            // later in InitGui come out in the configured language.
            InitializeComponent();
            //select the used language
            Properties.Resources.Culture = new System.Globalization.CultureInfo(Properties.Settings.Default.UsedCulture);
            //reset buttons
            okButton.IsEnabled = false;

            //register event handlers
            this.usernameTextBox.TextChanged += new TextChangedEventHandler(TextBox_TextChanged);
            // PasswordChanged is a routed event, so the shared handler takes EventArgs to serve
            // both this event and TextChanged.
            this.passwordTextBox.PasswordChanged += new RoutedEventHandler(TextBox_TextChanged);

            //fill controls with strings
            Title = Properties.Resources.CredentialsWindow_SubTitle;

            // An empty portal runs the setter's else branch and hides both portal labels until a
            // caller assigns a real address.
            SelectedPortal = "";

            manageCommonSettings = new ManageCommonSettings();
        }

        #endregion //Constructors

        #region Properties
        public string SelectedPortal
        {
            get => _selectedPortal;
            set
            {
                if (!string.IsNullOrEmpty(value) && !value.StartsWith("http")) { value = "https://" + value; }
                if (value.EndsWith("/")) { value = value.TrimEnd('/'); }
                _selectedPortal = value;
                if (!string.IsNullOrEmpty(value))
                {
                    // The label shows at most 30 characters, so a 45-character address appears as
                    // its first 30 characters plus "..."; the tooltip carries the full address.
                    portalValueLabel.Content = SelectedPortal.Length > 30 ? SelectedPortal.Substring(0, 30) + "..." : SelectedPortal;
                    portalValueLabel.Visibility = Visibility.Visible;
                    portalValueLabel.ToolTip = SelectedPortal;
                    portalLabel.Visibility = Visibility.Visible;
                }
                else
                {
                    portalValueLabel.Visibility = Visibility.Hidden; portalLabel.Visibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// Set by ShowCredentialWindow before ShowDialog; OkButton_Click checks the login against
        /// this address, not against SelectedPortal.
        /// </summary>
        public string SiteCollectionUrl { get; set; }
        public NetworkCredential Credential => _credential;
        /// <summary>
        /// Contains the authentication cookie if pass-thru authentication was used to confirm the credentials.
        /// </summary>
        public string AuthenticationCookie { get; private set; }
        /// <summary>
        /// Contains the name of the authenticated user.
        /// </summary>
        public string AuthenticatedUser { get; private set; }
        #endregion //Properties
        #region Private methods

        /// <summary>
        /// Initialize GUI
        /// </summary>
        private void InitGui()
        {
            //fill controls with strings
            Title = Properties.Resources.CredentialsWindow_Title;
            // Title is replaced here on Loaded, overwriting the subtitle text the constructor
            // assigned.
            getcredTitleLabel.Content = Properties.Resources.CredentialsWindow_SubTitle;
            descriptionTextBlock.Text = Properties.Resources.CredentialsWindow_Description;

            portalLabel.Content = Properties.Resources.CredentialsWindow_Portal;

            usernameLabel.Content = Properties.Resources.CredentialsWindow_UserName;
            passwordLabel.Content = Properties.Resources.CredentialsWindow_Password;
            cancelButton.Content = Properties.Resources.CancelButton;
            okButton.Content = Properties.Resources.OkButton;
            loginIncorrectTextBlock.Text = Properties.Resources.CredentialsWindow_LoginIncorrect;

            //sorting of tab indexes of controls
            this.usernameTextBox.TabIndex = 1;
            // Fixes the order as user name, password, OK, then Cancel, whatever order the controls
            // are declared in.
            this.passwordTextBox.TabIndex = 2;
            this.okButton.TabIndex = 3;
            this.cancelButton.TabIndex = 4;

            // Focus starts on the user name; FillUserName, which runs after this in Window_Loaded,
            // moves it to the password box when a cached name was filled in.
            this.usernameTextBox.Focus();
        }

        /// <summary>
        /// Fill the username text box with user name from cache if available
        /// </summary>
        private void FillUserName()
        {
            if (!string.IsNullOrEmpty(this.SelectedPortal))
            {
                // The cache is keyed by the portal address here, while GetCredentials and
                // OkButton_Click use the site collection address; a cached name only appears when
                // the two match.
                var credential = this.manageCommonSettings.GetCredentialFromCache(this.SelectedPortal);
                usernameTextBox.Text = credential != null ? credential.UserName : "";
                //if textbox for username already filled, set cursor to password
                if (!string.IsNullOrEmpty(usernameTextBox.Text))
                    this.passwordTextBox.Focus();
            }
        }
        #endregion //Private methods

        #region Event handler
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitGui();
            // InitGui must run first so that FillUserName's focus change wins over the default
            // focus on the user name box.
            FillUserName();
        }

        /// <summary>
        /// enables OK button if all relevant textboxes are filled
        /// </summary>
        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            // Only ever turns the button on; OkButton_Click turns it off again after a rejected
            // login.
            if (this.usernameTextBox.Text != "" && this.passwordTextBox.Password != "")
                this.okButton.IsEnabled = true;

            // Any edit hides the "login incorrect" message shown by the last failed attempt.
            this.loginIncorrectTextBlock.Visibility = Visibility.Hidden;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var username = usernameTextBox.Text;
            var password = passwordTextBox.Password;
            var isValidCredential = false;

            string authCookie;
            // The cookie-based service check runs first; when it accepts, its cookie is kept and
            // the token check is skipped.
            isValidCredential = (VerifyLogin(SiteCollectionUrl, username, password, out authCookie));
            if (isValidCredential == true)
                AuthenticationCookie = authCookie;

            if (isValidCredential == false)
            {
                // Reached only when the cookie check fails; a success here records the user name
                // instead of a cookie, so at most one of the two properties is set.
                isValidCredential = VerifyLogin(SiteCollectionUrl, username, password);
                if (isValidCredential == true)
                    AuthenticatedUser = username;
            }



            if (isValidCredential == true)
            {
                _credential = new NetworkCredential(username, password);
                // Caches the accepted login under the site collection address, which lets later
                // GetCredentials calls skip the dialog.
                manageCommonSettings.UpdateCredentialSetting(SiteCollectionUrl, username, password, true);
                // Setting DialogResult is what makes ShowDialog return true, which
                // ShowCredentialWindow takes as acceptance.
                DialogResult = true;
                this.Close();
            }
            else
            {
                // After a rejection, the password is cleared and OK stays disabled until both
                // fields are filled again.
                this.okButton.IsEnabled = false;
                passwordTextBox.Password = "";
                this.loginIncorrectTextBlock.Visibility = Visibility.Visible;
            }
        }
        #endregion //Event handler
        #region Public methods


        /// <summary>
        /// Authenticates against siteUrl
        /// </summary>
        public static bool VerifyLogin(string siteUrl, string username, string password, out string authCookie)
        {
            //SharePoint Online siteurls are in the format https://tenant.sharepoint.com/sites/xxx
            //We need to split this into https://tenant.sharepoint.com for the WebClient (webUrl)
            //the web url
            bool result = false;
            authCookie = string.Empty; ;
            var siteCollectionUri = new Uri(siteUrl);
            var webUrl = "https://" + siteCollectionUri.Authority;
            using (var webClient = new Welrero.CommunicationCentre.WebClients.WebClient(webUrl, true))
            {
                // reading the service creates the client that is opened below
                var proxy = webClient.AuthenticationService;

                // The client is opened before the scope is created, so the scope wraps a live
                // channel and the calls below share one operation context.
                webClient.AuthenticationServiceClient.Open();
                using (new System.ServiceModel.OperationContextScope(webClient.AuthenticationServiceClient.InnerChannel))
                {
                    webClient.AuthenticationService.ValidateUser(username, password, null);
                    // Login issues the cookie; only on success are the outgoing cookies read from
                    // the current operation context, otherwise the cookie stays empty.
                    result = webClient.AuthenticationService.Login(username, password, null, true);
                    authCookie = result ? System.ServiceModel.OperationContext.Current.GetOutgoingCookies() : string.Empty;
                }
            }
            return result;
        }
        /// <summary>
        /// Confirms the login by requesting an Azure AD token with the client and tenant IDs stored
        /// among the application settings at siteUrl.
        /// </summary>
        public static bool VerifyLogin(string siteUrl, string username, string password)
        {
            string cliendId = null;
            string tenantId = null;
            try
            {
                using (var expressionBuilder = new Welrero.CommunicationCentre.Foundation.Query.ExpressionBuilder())
                {
                    var settingList = new List<Dictionary<string, object>>();
                    // Selects the three GraphIntegration settings by name and sorts them by name;
                    // only the client ID and tenant ID are read back below.
                    Welrero.CommunicationCentre.Foundation.Query.Expression expression = expressionBuilder["Name"].Is("GraphIntegration_ClientId")
                        .Or(expressionBuilder["Name"].Is("GraphIntegration_ClientSecret")
                        .Or(expressionBuilder["Name"].Is("GraphIntegration_TenantId")));

                    expression = ((expression as Welrero.CommunicationCentre.Foundation.Query.IOrderExpressionBase).OrderBy(expressionBuilder["Name"]));

                    expressionBuilder.View.Add(expressionBuilder["Id"]);
                    expressionBuilder.View.Add(expressionBuilder["Name"]);
                    expressionBuilder.View.Add(expressionBuilder["Value"]);

                    expressionBuilder.View[0].Expression.Name = "Id";
                    expressionBuilder.View[1].Expression.Name = "Name";
                    expressionBuilder.View[2].Expression.Name = "Value";
                    var items = Utils.FetchBusinessObjects(siteUrl, "ApplicationSetting", expression);
                    // If either setting is absent, FirstOrDefault gives null, the indexer throws,
                    // and the catch turns that into the generic settings error.
                    cliendId = items.FirstOrDefault(setting => setting["Name"].Equals("GraphIntegration_ClientId"))["Value"] as string;
                    tenantId = items.FirstOrDefault(setting => setting["Name"].Equals("GraphIntegration_TenantId"))["Value"] as string;
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading settings surfaces as this exception rather than as a
                // false result, so callers see it as an error, not as a rejected login.
                throw new Exception("Error while retrieving application settings");
            }

            bool isAuthenticated = false;
            try
            {
                // The authority is the Azure AD login endpoint for the tenant read above; the
                // token is requested for siteUrl as the resource.
                var authContext = new Microsoft.IdentityModel.Clients.ActiveDirectory.AuthenticationContext("https://login.microsoftonline.com/" + tenantId);
                var userCredential = new Microsoft.IdentityModel.Clients.ActiveDirectory.UserPasswordCredential(username, password);
                // Reading Result blocks until the request finishes and wraps any failure in an
                // AggregateException, which is why the catch inspects InnerException.
                var authResult = authContext.AcquireTokenAsync(siteUrl, cliendId, userCredential).Result;
                if (authResult != null)
                {
                    isAuthenticated = true;
                }
            }
            catch (Exception ex)
            {
                var claimChallengeException = ex.InnerException as Microsoft.IdentityModel.Clients.ActiveDirectory.AdalClaimChallengeException;
                if (claimChallengeException != null)
                {
                    // A claim challenge asking for interaction is counted as success: the user
                    // name and password got past the password check, and only a further
                    // interactive step was asked for.
                    if (claimChallengeException.ErrorCode == "interaction_required")
                    {
                        isAuthenticated = true;
                    }
                }
                else
                {
                    var adalException = ex.InnerException as Microsoft.IdentityModel.Clients.ActiveDirectory.AdalException;

                    if (adalException != null)
                    {
                        // These codes leave the result false, just like every other exception that
                        // reaches this catch.
                        if (adalException.ErrorCode == "invalid_grant" || adalException.ErrorCode == "parsing_wstrust_response_failed")
                        {
                            isAuthenticated = false;
                        }
                    }
                }
            }
            return isAuthenticated;
        }
        /// <summary>
        /// Retrieve SharePoint credentials from cache or show login window (as modal dialog) if user has not yet stored credentials in this session.
        /// </summary>
        /// <param name="portal">The portal where the user should log in.</param>
        /// <param name="credentialsWindow">A modeless window, used to invoke modal CredentialsWindow.</param>
        /// <param name="userCancelled">Returns if true, if the user has cancelled the login.</param>
        public static NetworkCredential GetCredentials(String portal, CredentialsWindow credentialsWindow, out bool userCancelled, Dispatcher dispatcher)
        {

            NetworkCredential network;
            string authCookie;
            string authUser;
            try
            {
                // Normalized the same way as the SelectedPortal setter, so the address given to
                // the dialog matches what the window stores.
                if (!portal.StartsWith("http")) { portal = "https://" + portal; }
                if (portal.EndsWith("/")) { portal = portal.TrimEnd('/'); }
                // The user can cancel while the site collection is being chosen; the credential
                // lookup is then skipped and null is returned.
                var siteCollectionUrl = Utils.DetermineSiteCollectionUrl(portal, out userCancelled, dispatcher);

                if (userCancelled)
                {
                    network = null;
                }
                else
                {

                    network = CredentialsWindow.GetCredentials(portal, siteCollectionUrl, credentialsWindow, out userCancelled, out authCookie, out authUser);
                }
            }
            catch (Exception)
            {
                // Any exception gives null with userCancelled false, so a caller can tell a
                // failure apart from a cancel.
                network = null;
                userCancelled = false;
            }

            return network;
        }

        /// <summary>
        /// Retrieve SharePoint credentials from cache or show login window (as modal dialog) if user has not yet stored credentials in this session.
        /// </summary>
        /// <param name="portal">The portal where the user should log in.</param>
        /// <param name="siteCollectionUrl">The URL of the site collection. Use when you already know which site collection you access.</param>
        /// <param name="credentialsWindow">A modeless window, used to invoke modal CredentialsWindow.</param>
        /// <param name="userCancelled">Returns if true, if the user has cancelled the login.</param>
        public static NetworkCredential GetCredentials(String portal, String siteCollectionUrl, CredentialsWindow credentialsWindow, out bool userCancelled)
        {
            string authCookie;
            string authUser;
            // Same lookup as the full overload; the cookie and authenticated user are discarded.
            return GetCredentials(portal, siteCollectionUrl, credentialsWindow, out userCancelled, out authCookie, out authUser);
        }
        /// <summary>
        /// Retrieve SharePoint credentials from cache or show login window (as modal dialog) if user has not yet stored credentials in this session.
        /// </summary>
        /// <param name="portal">The portal where the user should log in.</param>
        /// <param name="siteCollectionUrl">The URL of the site collection. Use when you already know which site collection you access.</param>
        /// <param name="credentialsWindow">A modeless window, used to invoke modal CredentialsWindow.</param>
        /// <param name="userCancelled">Returns if true, if the user has cancelled the login.</param>
        /// <param name="authCookie">Returns the pass-thru authentication cookie if pass-thru was used</param>
        public static NetworkCredential GetCredentials(String portal, String siteCollectionUrl, CredentialsWindow credentialsWindow, out bool userCancelled, out string authCookie, out string authenticatedUser)
        {
            userCancelled = false;
            authCookie = null;
            authenticatedUser = null;

            var userName = "";
            var password = "";

            if (!portal.StartsWith("http")) { portal = "https://" + portal; }
            if (portal.EndsWith("/")) { portal = portal.TrimEnd('/'); }

            var manageCommonSettings = new ManageCommonSettings();
            // The cache is keyed by the site collection address, the same key OkButton_Click
            // writes after a successful login.
            var credential = manageCommonSettings.GetCredentialFromCache(siteCollectionUrl);
            bool isValidLogin = false;
            if (credential != null)
            {
                userName = credential.UserName;
                password = credential.Password;
                // A cached credential is checked first with the cookie service; a success leaves
                // authCookie filled and skips both checks below.
                isValidLogin = CredentialsWindow.VerifyLogin(siteCollectionUrl, userName, password, out authCookie);
            }

            if (isValidLogin == false)
            {
                // Also runs when nothing was cached, in which case it tries empty user name and
                // password strings.
                isValidLogin = CredentialsWindow.VerifyLogin(siteCollectionUrl, userName, password);
                if (isValidLogin)
                    authenticatedUser = userName;
            }

            // When either check passes, the cached credential is returned as it is and no window
            // is shown.
            NetworkCredential networkCredential = credential;
            if (isValidLogin == false)
            {
                //get credential from user

                networkCredential = ShowCredentialWindow(siteCollectionUrl, portal, credentialsWindow, out userCancelled, out authCookie, out string authUser);
                authenticatedUser = authUser;

            }
            return networkCredential;
        }

        public static NetworkCredential ShowCredentialWindow(String siteCollectionUrl, string portal, CredentialsWindow credentialsWindow, out bool userCancelled, out string authCookie, out string authenticatedUser)
        {
            NetworkCredential newCredentials = null;

            authCookie = string.Empty;
            authenticatedUser = string.Empty;
            bool? result = null;

            // CheckAccess is true on the window's own thread, so the dialog can be shown directly;
            // other threads must go through the dispatcher.
            if (credentialsWindow.Dispatcher.CheckAccess())
            {
                // Assigned only on change, so the setter does not redo its normalizing and label
                // updates for the same address.
                if (credentialsWindow.SelectedPortal != portal)
                    credentialsWindow.SelectedPortal = portal;

                credentialsWindow.SiteCollectionUrl = siteCollectionUrl;
                result = credentialsWindow.ShowDialog();

                if ((result.HasValue) && (result.Value))
                {
                    newCredentials = credentialsWindow.Credential;
                    authCookie = credentialsWindow.AuthenticationCookie;
                    authenticatedUser = credentialsWindow.AuthenticatedUser;
                }
            }
            else
            {
                string cookie = string.Empty;
                string user = string.Empty;
                // Invoke waits until the dialog closes, so result and newCredentials are filled
                // before the lines after it run.
                credentialsWindow.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        if (credentialsWindow.SelectedPortal != portal)
                            credentialsWindow.SelectedPortal = portal;
                        credentialsWindow.SiteCollectionUrl = siteCollectionUrl;
                        result = credentialsWindow.ShowDialog();
                        if ((result.HasValue) && (result.Value))
                        {
                            newCredentials = credentialsWindow.Credential;
                            cookie = credentialsWindow.AuthenticationCookie;
                            user = credentialsWindow.AuthenticatedUser;
                        }
                    }));
                // Out parameters cannot be used inside a lambda, so the values are collected in
                // locals and copied out here.
                authCookie = cookie;
                authenticatedUser = user;
            }

            // A closed window without an accepted login (false or null) counts as cancelled, and
            // null credentials are returned.
            userCancelled = ((result == false) || (result == null));

            return newCredentials;
        }

        #endregion //Public methods

    }
    /// <summary>
    /// A plain data holder with settable properties and no logic.
    /// </summary>
    public class MessageDetail
    {
        public MessageDetail()
        {

        }
        public Guid Id { get; set; }
        /// <summary>
        /// Nullable, so a message can exist without a sent time.
        /// </summary>
        public DateTime? Sent { get; set; }
        public int Number { get; set; }
        public string Subject { get; set; }
        public DateTime? PlannedDate { get; set; }
        public Guid HelpdeskId { get; set; }
        public string HelpdeskName { get; set; }
    }

}
