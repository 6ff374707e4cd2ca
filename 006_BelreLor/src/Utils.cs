/*
 * Helpers the windows and both add-ins share: the site collection of a portal, the portal and
 * administration choice, the add-in's server settings, business objects fetched by query, files
 * saved to dossiers, data for Word and Excel, the default view per view type, and error logging to
 * the logging web service. Members that need no dialog take no WPF type, so they also run where
 * WPF is absent; the dialogs are opened in separate private methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using BelreLor.Properties;
using Welrero.CommunicationCentre;
using Welrero.CommunicationCentre.WebClients.CoreServiceWS;
using Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS;
using Cookie = Welrero.CommunicationCentre.WebClients.DocumentManagementServiceWS.Cookie;
using Expression = Welrero.CommunicationCentre.Foundation.Query.Expression;
using ExpressionBuilder = Welrero.CommunicationCentre.Foundation.Query.ExpressionBuilder;
using ExpressionBuilderHelper = Welrero.CommunicationCentre.Foundation.Query.ExpressionBuilderHelper;
using WebClient = Welrero.CommunicationCentre.WebClients.WebClient;
using Excel = Microsoft.Office.Interop.Excel;
using Outlook = Microsoft.Office.Interop.Outlook;
using Word = Microsoft.Office.Interop.Word;

namespace BelreLor
{
    public static class Utils
    {
        /// <summary>
        /// Characters a file name in a dossier may not hold: IllegalCharacterValidationRule's, held here
        /// too so that naming a file loads no WPF type.
        /// </summary>
        private static readonly char[] invalidFileNameCharacters = { '#', '%', '*', ':', ';', '<', '>', '?', '\\', '/', '{', '}', '|', '"', '&', '[', ']', '\t', '~', '+' };

        #region logging

        /// <summary>
        /// Sends the message and its exception to the logging web service of the site collection. A
        /// failure to log is swallowed, so it never hides the error being reported.
        /// </summary>
        public static void LogMessage(string siteCollectionUrl, string user, string source, string message, Exception exception)
        {
            Welrero.CommunicationCentre.Foundation.Presentation.WpfControls.Utils.LogMessage(siteCollectionUrl, user, source, message, exception);
        }

        #endregion

        #region portal and site collection

        /// <summary>
        /// The site collection that holds portal (a portal, site or document address), as its server
        /// names it. siteCollectionUrlIsUnknown is true when there is none: portal is no web address
        /// (e.g. a local document path), the server knows no site collection for it, or, when the
        /// server asks for a login and a dispatcher is given to show it on, the user cancelled it.
        /// </summary>
        public static string DetermineSiteCollectionUrl(string portal, out bool siteCollectionUrlIsUnknown, Dispatcher dispatcher = null)
        {
            siteCollectionUrlIsUnknown = true;
            if (string.IsNullOrEmpty(portal))
            {
                return string.Empty;
            }
            string url = (portal.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? portal : "https://" + portal).TrimEnd('/');
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp) || url.Contains("\\"))
            {
                return string.Empty;
            }

            string siteCollectionUrl;
            using (var client = new WebClient(uri.Scheme + "://" + uri.Authority, true))
            {
                try
                {
                    siteCollectionUrl = client.CoreService.GetSiteCollection(url);
                }
                catch (MessageSecurityException) when (dispatcher != null)
                {
                    // The server wants to know who asks: log in and ask again with the login's cookie.
                    bool userCancelled;
                    string cookie = LogIn(url, dispatcher, out userCancelled);
                    if (userCancelled)
                    {
                        return string.Empty;
                    }
                    using (var authenticatedClient = new WebClient(uri.Scheme + "://" + uri.Authority, false))
                    {
                        var proxy = authenticatedClient.CoreService;
                        using (new OperationContextScope(authenticatedClient.CoreServiceClient.InnerChannel))
                        {
                            OperationContext.Current.SetOutgoingCookies(cookie);
                            siteCollectionUrl = authenticatedClient.CoreService.GetSiteCollection(url);
                        }
                    }
                }
            }

            siteCollectionUrlIsUnknown = string.IsNullOrEmpty(siteCollectionUrl);
            return siteCollectionUrlIsUnknown ? string.Empty : siteCollectionUrl.TrimEnd('/');
        }

        private static string LogIn(string url, Dispatcher dispatcher, out bool userCancelled)
        {
            CredentialsWindow credentialsWindow = null;
            dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { credentialsWindow = new CredentialsWindow(); }));
            string cookie, user;
            CredentialsWindow.ShowCredentialWindow(url, url, credentialsWindow, out userCancelled, out cookie, out user);
            return cookie;
        }

        /// <summary>
        /// Whether the site answers at all (a request for a login counts as an answer).
        /// </summary>
        public static bool IsSiteAlive(Uri site)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(site);
                request.Method = "HEAD";
                request.UseDefaultCredentials = true;
                request.Timeout = 15000;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                {
                    return false;
                }
                ex.Response.Close();
                return true;
            }
        }

        /// <summary>
        /// Finds the site collection of the stored recent portal and hands it to setSiteCollectionUrl.
        /// Only when no portal is stored and showPortalSelectionWindow allows it, the portal dialog
        /// is shown first; a portal chosen there clears the administration (setSelectedAdministrationId
        /// with Guid.Empty) before the url is set. Returns whether the dialog was shown.
        /// </summary>
        public static bool OptionallyShowPortalSelection(bool showPortalSelectionWindow, bool showErrorMessage, ManageCommonSettings manageCommonSettings, Action<Guid> setSelectedAdministrationId, Action<string> setSiteCollectionUrl)
        {
            bool portalWindowIsDisplayed = false;
            string portal = manageCommonSettings.GetSettingValue("RecentPortal");
            if (string.IsNullOrEmpty(portal) && showPortalSelectionWindow)
            {
                portalWindowIsDisplayed = true;
                portal = ShowPortalSelection();
                if (string.IsNullOrEmpty(portal))
                {
                    return portalWindowIsDisplayed;
                }
                setSelectedAdministrationId(Guid.Empty);
            }
            if (string.IsNullOrEmpty(portal))
            {
                return portalWindowIsDisplayed;
            }

            Exception error = null;
            bool siteCollectionUrlIsUnknown;
            string siteCollectionUrl = string.Empty;
            try
            {
                siteCollectionUrl = DetermineSiteCollectionUrl(portal, out siteCollectionUrlIsUnknown);
            }
            catch (Exception ex)
            {
                siteCollectionUrlIsUnknown = true;
                error = ex;
                LogMessage(portal, string.Empty, "Utils", "OptionallyShowPortalSelection: " + Resources.PortalUnknownError, ex);
            }

            if (!siteCollectionUrlIsUnknown)
            {
                setSiteCollectionUrl(siteCollectionUrl);
            }
            else if (showErrorMessage)
            {
                ShowError(Resources.PortalUnknownError, error);
            }
            return portalWindowIsDisplayed;
        }

        private static string ShowPortalSelection()
        {
            var selectPortalWindow = new SelectPortalWindow();
            bool? result = selectPortalWindow.ShowDialog();
            return result == true ? selectPortalWindow.SelectedPortal : null;
        }

        private static void ShowError(string message, Exception exception)
        {
            if (exception == null)
            {
                ExceptionWindow.ShowMessage(message);
            }
            else
            {
                ExceptionWindow.ShowException(message, exception);
            }
        }

        #endregion

        #region add-in settings and administration

        /// <summary>
        /// Loads the server's settings for the add-in (CoreService.GetSettingsForNameSpace with the
        /// namespace of the settings class) into the settings of that name, then calls onLoaded:
        /// in a thread of its own and back on dispatcher when loadInThread, else right away.
        /// </summary>
        public static void LoadAddInSettings(string siteCollectionUrl, bool loadInThread, Action onLoaded, Dispatcher dispatcher, ApplicationSettingsBase settings)
        {
            ThreadStart load = () =>
            {
                try
                {
                    using (var client = new WebClient(siteCollectionUrl, true))
                    {
                        foreach (KeyValuePair<string, string> setting in client.CoreService.GetSettingsForNameSpace(settings.GetType().Namespace))
                        {
                            SettingsProperty property = settings.Properties[setting.Key];
                            TypeConverter converter = property == null ? null : TypeDescriptor.GetConverter(property.PropertyType);
                            if (converter != null && converter.CanConvertFrom(typeof(string)))
                            {
                                settings[setting.Key] = converter.ConvertFromInvariantString(setting.Value);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogMessage(siteCollectionUrl, string.Empty, "Utils", "LoadAddInSettings: " + Resources.ErrorLoadingAddinSettings, ex);
                }

                if (loadInThread && dispatcher != null)
                {
                    dispatcher.Invoke(DispatcherPriority.Normal, onLoaded);
                }
                else
                {
                    onLoaded();
                }
            };

            if (loadInThread)
            {
                new Thread(load).Start();
            }
            else
            {
                load();
            }
        }

        /// <summary>
        /// Restores a stored administration: sets the site collection of the recent portal when none
        /// is known yet, then looks the administration up among the user's administrations and hands
        /// its id, name and subject dossier uri to the setters (Guid.Empty when it is no longer there).
        /// </summary>
        public static void LoadAdministrationDetails(Guid administrationId, ManageCommonSettings manageCommonSettings, string siteCollectionUrl, Action<string> setSiteCollectionUrl, Action<Guid> setAdministrationId, Action<string> setAdministrationName, Action<string> setAdministrationSubjectDossierUri)
        {
            try
            {
                if (string.IsNullOrEmpty(siteCollectionUrl))
                {
                    bool siteCollectionUrlIsUnknown;
                    siteCollectionUrl = DetermineSiteCollectionUrl(manageCommonSettings.GetSettingValue("RecentPortal"), out siteCollectionUrlIsUnknown);
                    if (siteCollectionUrlIsUnknown)
                    {
                        return;
                    }
                    setSiteCollectionUrl(siteCollectionUrl);
                }

                NetworkCredential credential = manageCommonSettings.GetCredentialFromCache(siteCollectionUrl);
                using (var client = new WebClient(siteCollectionUrl, true))
                {
                    Administration[] administrations = credential != null ?
                        client.CoreService.GetAdministrationsFromUsername(credential.UserName) :
                        client.CoreService.GetAdministrationsFromCurrentUser();
                    Administration administration = administrations.FirstOrDefault(a => a.Id.Equals(administrationId));
                    if (administration == null)
                    {
                        setAdministrationId(Guid.Empty);
                    }
                    else
                    {
                        setAdministrationId(administration.Id);
                        setAdministrationName(administration.Name);
                        setAdministrationSubjectDossierUri(administration.SubjectDossierUri);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessage(siteCollectionUrl, string.Empty, "Utils", "LoadAdministrationDetails: " + Resources.ErrorLoadingAdministration, ex);
            }
        }

        /// <summary>
        /// Whether the caller may go on: always without administration filtering or with an
        /// administration chosen; otherwise after the user chose one in the administration dialog,
        /// whose choice goes to the setters.
        /// </summary>
        public static bool OptionallyShowAdminSelection(bool administrationFiltering, Guid selectedAdministrationId, Action<Guid> setAdministrationId, Action<string> setAdministrationName, Action<string> setAdministrationSubjectDossierUri, string siteCollectionUrl)
        {
            if (!administrationFiltering || !selectedAdministrationId.Equals(Guid.Empty))
            {
                return true;
            }
            return ShowAdminSelection(setAdministrationId, setAdministrationName, setAdministrationSubjectDossierUri, siteCollectionUrl);
        }

        private static bool ShowAdminSelection(Action<Guid> setAdministrationId, Action<string> setAdministrationName, Action<string> setAdministrationSubjectDossierUri, string siteCollectionUrl)
        {
            var administrationWindow = new AdministrationWindow();
            administrationWindow.SiteCollectionUrl = siteCollectionUrl;
            if (administrationWindow.ShowDialog() != true)
            {
                return false;
            }
            setAdministrationId(administrationWindow.SelectedAdministrationId);
            setAdministrationName(administrationWindow.SelectedAdministrationName);
            setAdministrationSubjectDossierUri(administrationWindow.SelectedAdministrationSubjectDossierUri);
            return true;
        }

        #endregion

        #region business objects and parties

        /// <summary>
        /// The business objects of type that the query selects, each as its values by name (the
        /// names of the query's view).
        /// </summary>
        public static Dictionary<string, object>[] FetchBusinessObjects(string siteCollectionUrl, string businessObjectType, Expression query)
        {
            using (var client = new WebClient(siteCollectionUrl, true))
            {
                return client.CoreService.FetchBusinesObjectData(businessObjectType, ToXml(query), true, RetrievalMethod.DataStore);
            }
        }

        /// <summary>
        /// The first business object of type that the query selects, or null.
        /// </summary>
        public static Dictionary<string, object> FetchBusinessObject(string siteCollectionUrl, string businessObjectType, Expression query)
        {
            using (var client = new WebClient(siteCollectionUrl, true))
            {
                return client.CoreService.FetchBusinesObjectData(businessObjectType, ToXml(query), false, RetrievalMethod.DataStore).FirstOrDefault();
            }
        }

        private static string ToXml(Expression query)
        {
            return TypeDescriptor.GetConverter(typeof(Expression)).ConvertToInvariantString(query);
        }

        /// <summary>
        /// The party (Id, Number, Name) with the given id, or null.
        /// </summary>
        public static Dictionary<string, object> LoadParty(Guid partyId, string siteCollectionUrl)
        {
            using (var builder = new ExpressionBuilder())
            {
                ExpressionBuilderHelper.Add(builder.View, builder["Id"]);
                ExpressionBuilderHelper.Add(builder.View, builder["Number"]);
                ExpressionBuilderHelper.Add(builder.View, builder["Name"]);
                builder.View[0].Expression.Name = "Id";
                builder.View[1].Expression.Name = "Number";
                builder.View[2].Expression.Name = "Name";
                return FetchBusinessObject(siteCollectionUrl, "Party", builder["Id"].Is(partyId));
            }
        }

        /// <summary>
        /// The party the dossier belongs to (Guid.Empty for a subject dossier).
        /// </summary>
        public static Guid LoadPartyIdFromDossier(Guid dossierId, string siteCollectionUrl)
        {
            using (var client = new WebClient(siteCollectionUrl, true))
            {
                Dossier dossier = client.DocumentManagementService.GetDossierById(dossierId);
                return dossier == null ? Guid.Empty : dossier.AssociatedPartyId;
            }
        }

        /// <summary>
        /// The members of the distribution list that have a dossier, for e-mail.
        /// </summary>
        public static List<Guid> LoadPartyIdsFromDistributionList(Guid distributionListId, string siteCollectionUrl)
        {
            using (var client = new WebClient(siteCollectionUrl, true))
            {
                return client.DistributionService.GetPartyIdsFromDistributionlistWithDossier(distributionListId, StaticResources.EmailCommunicationChannelName, Guid.Empty).ToList();
            }
        }

        /// <summary>
        /// The party with the e-mail address; when several have it the user chooses one in a dialog
        /// on dispatcher. Null when there is none or none was chosen.
        /// </summary>
        public static Dictionary<string, object> GetWccPartyBasedOnEmailAdress(string emailAddress, Guid administrationId, string siteCollectionUrl, Dispatcher dispatcher)
        {
            List<Dictionary<string, object>> parties;
            using (var client = new WebClient(siteCollectionUrl, true))
            {
                parties = client.CoreService.GetPartiesBasedOnEmailAddress(emailAddress, administrationId).ToList();
            }
            if (parties.Count <= 1)
            {
                return parties.FirstOrDefault();
            }
            return SelectParty(parties, emailAddress, siteCollectionUrl, dispatcher);
        }

        private static Dictionary<string, object> SelectParty(List<Dictionary<string, object>> parties, string emailAddress, string siteCollectionUrl, Dispatcher dispatcher)
        {
            return SelectPartyBasedOnEmail.ShowWindow(parties, emailAddress, siteCollectionUrl, dispatcher);
        }

        /// <summary>
        /// A party as the user knows it: its name and, when it has one, its number.
        /// </summary>
        public static string GetStringRepresentationForParty(Dictionary<string, object> party)
        {
            object number;
            party.TryGetValue("Number", out number);
            return number == null ? Convert.ToString(party["Name"]) : string.Format("{0} ({1})", party["Name"], number);
        }

        /// <summary>
        /// The party of the user logged on to portal (logging on when needed), or null.
        /// </summary>
        public static Dictionary<string, object> DetermineCurrentWccUser(string portal, CredentialsWindow credentialsWindow)
        {
            bool siteCollectionUrlIsUnknown;
            string siteCollectionUrl = DetermineSiteCollectionUrl(portal, out siteCollectionUrlIsUnknown);
            if (siteCollectionUrlIsUnknown)
            {
                return null;
            }
            bool userCancelled;
            NetworkCredential credential = CredentialsWindow.GetCredentials(portal, siteCollectionUrl, credentialsWindow, out userCancelled);
            if (userCancelled || credential == null)
            {
                return null;
            }
            using (var client = new WebClient(siteCollectionUrl, true))
            {
                return client.CoreService.GetPartiesBasedOnUsername(credential.UserName, Guid.Empty).FirstOrDefault();
            }
        }

        #endregion

        #region documents in dossiers

        public static void SaveFile(string siteCollectionUrl, string dossierUri, string fileName, string base64File, Guid documentLibraryId, NetworkCredential credential, Cookie authCookie)
        {
            SaveFile(siteCollectionUrl, dossierUri, fileName, base64File, documentLibraryId, credential, authCookie, DateTime.Now);
        }

        /// <summary>
        /// Uploads the file into the dossier as the user (with the site's cookie when there is one)
        /// and checks it in where the library requires check-out, so others see it.
        /// </summary>
        public static void SaveFile(string siteCollectionUrl, string dossierUri, string fileName, string base64File, Guid documentLibraryId, NetworkCredential credential, Cookie authCookie, DateTime created)
        {
            using (var client = new WebClient(siteCollectionUrl, true))
            {
                var proxy = client.DocumentManagementService;
                using (new OperationContextScope(client.DocumentManagementServiceClient.InnerChannel))
                {
                    if (authCookie != null)
                    {
                        OperationContext.Current.SetOutgoingCookies(authCookie.Name + "=" + authCookie.Value);
                    }
                    if (!client.DocumentManagementService.AddFileToDocumentLibraryWithCredentials(dossierUri, fileName, base64File, credential.UserName, created))
                    {
                        throw new ApplicationException(Resources.SaveMail_ErrorSavingMasterFile);
                    }
                    if (client.DocumentManagementService.CheckCheckoutRequiredItemFromList(dossierUri, documentLibraryId))
                    {
                        client.DocumentManagementService.CheckInFile(siteCollectionUrl, dossierUri.TrimEnd('/') + "/" + fileName, string.Empty, "MajorCheckIn", credential.UserName);
                    }
                }
            }
        }

        /// <summary>
        /// The file's content in base 64 (the file may be open in Word or Excel).
        /// </summary>
        public static string ConvertFileToBase64(string path)
        {
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var content = new byte[stream.Length];
                stream.Read(content, 0, content.Length);
                return Convert.ToBase64String(content);
            }
        }

        public static bool CheckItemExistInListById(string siteCollectionUrl, string dossierUri, Guid documentLibraryId, string fileName)
        {
            using (var client = new WebClient(siteCollectionUrl, true))
            {
                return client.DocumentManagementService.CheckItemsExistInListById(dossierUri, documentLibraryId, new[] { fileName })[0];
            }
        }

        /// <summary>
        /// The name a mail is saved under: its subject without the characters a file name may not
        /// hold, with the extension .msg.
        /// </summary>
        public static string GetFileName(Outlook.MailItem mailItem)
        {
            string subject = new string((mailItem.Subject ?? string.Empty).Where(c => !invalidFileNameCharacters.Contains(c)).ToArray()).Trim();
            return (subject.Length > 0 ? subject : Resources.UnknownStr) + ".msg";
        }

        /// <summary>
        /// The document's name without its extension.
        /// </summary>
        public static string GetFileName(Word.Document document)
        {
            return Path.GetFileNameWithoutExtension(document.Name);
        }

        /// <summary>
        /// The workbook's name without its extension.
        /// </summary>
        public static string GetFileName(Excel.Workbook workbook)
        {
            return Path.GetFileNameWithoutExtension(workbook.Name);
        }

        public static string UrlEncodeSpecialCharacters(string value)
        {
            return Uri.EscapeDataString(value);
        }

        #endregion

        #region mail texts

        /// <summary>
        /// The fields ({Name}) in a mail text that the server replaces per member.
        /// </summary>
        public static List<string> ExtractFields(string text)
        {
            return Regex.Matches(text ?? string.Empty, @"\{([^{}]+)\}").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }

        /// <summary>
        /// The subject without the characters a saved mail's file name may not hold; the braces of
        /// fields stay.
        /// </summary>
        public static string RemoveInvalidCharactersFromSubject(string subject)
        {
            return new string((subject ?? string.Empty).Where(c => c == '{' || c == '}' || !invalidFileNameCharacters.Contains(c)).ToArray());
        }

        /// <summary>
        /// The HTML body without its span tags (their content stays).
        /// </summary>
        public static string RemoveSpanFromHTMLBody(string htmlBody)
        {
            return Regex.Replace(htmlBody ?? string.Empty, @"</?span(\s[^>]*)?>", string.Empty, RegexOptions.IgnoreCase);
        }

        #endregion

        #region data for Word and Excel

        /// <summary>
        /// Writes the data into the worksheet: the column names in the first row, then a row per record.
        /// </summary>
        public static void AddDataExcel(Dispatcher dispatcher, Action<string> setText, DataTable data, Excel.Worksheet worksheet, string name, string text)
        {
            dispatcher.Invoke(DispatcherPriority.Normal, setText, text + " " + name + ": " + Resources.DownloadingData_Step2);
            for (int column = 0; column < data.Columns.Count; column++)
            {
                worksheet.Cells[1, column + 1] = data.Columns[column].ColumnName;
            }
            dispatcher.Invoke(DispatcherPriority.Normal, setText, text + " " + name + ": " + Resources.DownloadingData_Step3);
            for (int row = 0; row < data.Rows.Count; row++)
            {
                for (int column = 0; column < data.Columns.Count; column++)
                {
                    worksheet.Cells[row + 2, column + 1] = data.Rows[row][column];
                }
            }
        }

        /// <summary>
        /// Writes the data to a workbook in the temp folder, named after name, as the sheet MergeData
        /// that Word's mail merge reads ("select * from [MergeData$]"); returns its path.
        /// </summary>
        public static string AddDataWord(Dispatcher dispatcher, Action<string> setText, DataTable data, string name, string text)
        {
            string fileName = new string(name.Where(c => !Path.GetInvalidFileNameChars().Contains(c) && !invalidFileNameCharacters.Contains(c)).ToArray());
            string path = Path.Combine(Path.GetTempPath(), fileName + ".xlsx");
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            string[] columns = data.Columns.Cast<DataColumn>().Select(c => "[" + c.ColumnName.Replace("]", "") + "]").ToArray();
            using (var connection = new OleDbConnection("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + path + ";Extended Properties=\"Excel 12.0 Xml;HDR=YES\""))
            {
                connection.Open();
                dispatcher.Invoke(DispatcherPriority.Normal, setText, text + " " + name + ": " + Resources.DownloadingData_Step2);
                using (var create = new OleDbCommand("CREATE TABLE [MergeData] (" + string.Join(", ", columns.Select(c => c + " LongText")) + ")", connection))
                {
                    create.ExecuteNonQuery();
                }

                dispatcher.Invoke(DispatcherPriority.Normal, setText, text + " " + name + ": " + Resources.DownloadingData_Step3);
                using (var insert = new OleDbCommand("INSERT INTO [MergeData] (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", columns.Select(c => "?")) + ")", connection))
                {
                    foreach (DataColumn column in data.Columns)
                    {
                        insert.Parameters.Add(new OleDbParameter { OleDbType = OleDbType.LongVarWChar });
                    }
                    foreach (DataRow row in data.Rows)
                    {
                        for (int column = 0; column < data.Columns.Count; column++)
                        {
                            insert.Parameters[column].Value = row.IsNull(column) ? (object)DBNull.Value : Convert.ToString(row[column]);
                        }
                        insert.ExecuteNonQuery();
                    }
                }
            }
            return path;
        }

        #endregion

        #region default view

        /// <summary>
        /// Selects the view stored as default for viewType, when the combo box offers it.
        /// </summary>
        public static void LoadDefaultSelectedView(ManageCommonSettings manageCommonSettings, ComboBox viewComboBox, string viewType)
        {
            string view = manageCommonSettings.GetSettingValue("DefaultSelectedView" + viewType);
            ViewDetail viewDetail = viewComboBox.Items.OfType<ViewDetail>().FirstOrDefault(v => v.View == view);
            if (viewDetail != null)
            {
                viewComboBox.SelectedItem = viewDetail;
            }
        }

        /// <summary>
        /// Stores the selected view as the default for viewType.
        /// </summary>
        public static void SaveDefaultSelectedView(ManageCommonSettings manageCommonSettings, ComboBox viewComboBox, string viewType)
        {
            ViewDetail viewDetail = viewComboBox.SelectedItem as ViewDetail;
            if (viewDetail != null)
            {
                manageCommonSettings.UpdateSettingValue("DefaultSelectedView" + viewType, viewDetail.View, true);
            }
        }

        #endregion
    }
}
