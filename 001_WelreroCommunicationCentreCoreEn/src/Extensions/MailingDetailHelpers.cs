/*
 * Sends HTML e-mail built from a MailingDetail record. The two async SendMail overloads check
 * their arguments and load the detail from a Repository, one by administration, kind and type and
 * the other by id. Both then run the synchronous SendMail on a thread-pool task. That method
 * builds the recipients and can call the detail's SQL view for the business object to fill
 * {column} placeholders, including the %7bcolumn%7d form, in sender, subject and body. It then
 * fills caller or query-string parameters, sends through an SmtpClient built from application
 * settings and records the mail through a stored procedure. Each stage writes progress rows to
 * tbl_log and rethrows failures wrapped in an exception whose message names the stage.
 */
#region Uising Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Repository;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

#endregion

namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
	/// <summary>
	/// Helper class containing methods for dealing with MailingDetail
	/// </summary>
	[ExcludeFromCodeCoverage]
    public static class MailingDetailHelpers
    {
        /// <summary>
        /// Builds the client from the application settings. Credentials are attached only when both
        /// user name and password are non-empty. The port is overridden only when the setting is
        /// above zero, so a setting of 0 keeps the SmtpClient default port.
        /// </summary>
        public static SmtpClient ConfigureSmtpClient(Guid administrationId)
        {
            string smtpServer = Properties.Settings.Default.SmtpServer;
            int smtpServerPort = Properties.Settings.Default.SmtpServer_Port;
            string smtpServerUserName = Properties.Settings.Default.SmtpServer_UserName;
            string smtpServerPassWord = Properties.Settings.Default.SmtpServer_PassWord;
            bool smtpServerEnableSsl = Properties.Settings.Default.SmtpServer_EnableSsl;

            SmtpClient smtpClient = new SmtpClient(smtpServer);
            if ((!string.IsNullOrEmpty(smtpServerUserName)) && !string.IsNullOrEmpty(smtpServerPassWord))
            smtpClient.Credentials = new System.Net.NetworkCredential(smtpServerUserName, smtpServerPassWord);
            if (smtpServerPort > 0) smtpClient.Port = smtpServerPort;

            smtpClient.EnableSsl = smtpServerEnableSsl;

            return smtpClient;
        }

        /// <summary>
        /// Sends an email
        /// </summary>
        /// <param name="administrationId">The administration of the mail item</param>
        /// <param name="mailingCaseKind">The description (i.e. set in MailingCaseKind) of the mail item</param>
        /// <param name="mailingCaseType">The name of the type (i.e. set in MailingCaseType) of the mail item</param>
        /// <param name="businessObjectId">The business object data</param>
        /// <param name="mailToAddress">The address where to send the mail to</param>
        /// <param name="parameterValues">Parameters for the mail item</param>
        /// <param name="viewRequiresAdministration">Explicitly mark the item as needing the administration id (for those that don't have anything in the detail)</param>
        public static async Task SendMail(Guid administrationId, string mailingCaseKind, string mailingCaseType, Guid businessObjectId, string mailToAddress, Dictionary<string, string> parameterValues = null, bool? viewRequiresAdministration = null)
        {
            // Empty GUIDs and null or empty strings are rejected before any database access, so
            // these exceptions reach the caller unwrapped.
            if (administrationId == Guid.Empty)
                throw new ArgumentException("administrationId");
            if (String.IsNullOrEmpty(mailingCaseKind))
                throw new ArgumentNullException("mailingCaseKind");
            if (String.IsNullOrEmpty(mailingCaseType))
                throw new ArgumentNullException("mailingCaseType");
            if (businessObjectId == Guid.Empty)
                throw new ArgumentException("businessObjectId");
            if (String.IsNullOrEmpty(mailToAddress))
                throw new ArgumentException("mailToAddress");

            try
            {
                Repository<MailingDetail> repository = new Repository<MailingDetail>();
                // FirstOrDefault yields null when no detail matches. The synchronous SendMail then
                // throws ArgumentException for the null detail, and the catch below wraps it in an
                // InvalidOperationException.
                MailingDetail detail = await repository.FirstOrDefault(md => md.AdministrationId == administrationId &&
                                                                             md.MailingCaseKind == mailingCaseKind &&
                                                                             md.MailingCaseType == mailingCaseType);
                // Runs the blocking SMTP send on the thread pool. Awaiting it carries any
                // exception from the send into the catch below.
                await Task.Run(() => SendMail(administrationId, detail, businessObjectId, mailToAddress, parameterValues, viewRequiresAdministration));
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Something went wrong while sending mail for the requested mailing case", ex);
            }
        }

        /// <summary>
        /// Sends an e-mail to the given address using the settings of the mailing detail with the given id
        /// </summary>
        /// <param name="mailingDetailId">The id of the detail to send</param>
        /// <param name="businessObjectId">the Id of the businessObject</param>
        /// <param name="mailToAddress">The address to send to</param>
        /// <param name="parameterValues">Parameters for the mail item</param>
        /// <param name="viewRequiresAdministration">Explicitly mark the item as needing the administration id (for those that don't have anything in the detail)</param>
        public static async Task SendMail(Guid administrationId, Guid mailingDetailId, Guid businessObjectId, string mailToAddress, Dictionary<string, string> parameterValues = null, bool? viewRequiresAdministration = null)
        {
            // Unlike the kind/type overload, this overload does not check administrationId for
            // Guid.Empty.
            if (mailingDetailId == Guid.Empty)
                throw new ArgumentException("mailingDetailId");
            if (businessObjectId == Guid.Empty)
                throw new ArgumentException("businessObjectId");
            if (String.IsNullOrEmpty(mailToAddress))
                throw new ArgumentException("mailToAddress");

            try
            {
                // Parameters are taken from the current HTTP request only when the caller passes
                // null. A caller-supplied dictionary is used as is, even an empty one. Outside a
                // request HttpContext.Current is null and the dictionary stays empty.
                if (parameterValues == null)
                {
                    parameterValues = new Dictionary<string, string>();
                    var qs = HttpContext.Current?.Request?.QueryString;
                    if (qs != null)
                    {
                        // For an AJAX call (X-Requested-With=XMLHttpRequest in the query string)
                        // or a request with no query keys, the referring page's query string is
                        // parsed instead. For example, a referrer query of ?orderId=5 yields the
                        // parameter orderId with value 5.
                        if (qs["X-Requested-With"] == "XMLHttpRequest" || qs.Keys.Count == 0)
                        {
                            var queryString = HttpContext.Current?.Request?.UrlReferrer?.Query;
                            if (!string.IsNullOrEmpty(queryString))
                                qs = HttpUtility.ParseQueryString(queryString);
                        }
                    }
                    if (qs != null)
                    {
                        foreach (var key in qs.Keys)
                        {
                            // Query values without a name have a null key and are skipped.
                            if (key != null)
                                parameterValues.Add(key as string, qs[key as string]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("Could not parse parameter values for the requested mailing detail", e);
            }

            MailingDetail detail = null;
            
            try
            {
                Repository<MailingDetail> repository = new Repository<MailingDetail>();
                // Loads the detail without change tracking. A missing detail throws here, and the
                // catch below rewraps it with the id in the message.
                detail = await repository.GetByIdNoTracking(md => md.Id == mailingDetailId);

                if (detail == null) throw new InvalidOperationException("Detail is null...");
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Something went wrong while fetching the requested mailing detail: " + mailingDetailId, ex);
            }

            try
            {
                // Parameter parsing, detail lookup and sending each have their own catch, so the
                // outer message tells which stage failed.
                await Task.Run(() => SendMail(administrationId, detail, businessObjectId, mailToAddress, parameterValues, viewRequiresAdministration));
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Something went wrong while sending mail to the requested mailing detail", ex);
            }
        }

        /// <summary>
        /// Does the actual work and can be called directly with an already loaded detail. When the
        /// detail has no Text, nothing is sent. Nothing is sent either when no recipient address
        /// parses. In both cases the method returns without an error.
        /// </summary>
        public static void SendMail(Guid administrationId, MailingDetail detail, Guid businessObjectId, string mailToAddress, Dictionary<string, string> parameterValues = null, bool? viewRequiresAdministration = null)
        {
            // Asserts
            if (detail == null)
                throw new ArgumentException("detail");
            if (businessObjectId == Guid.Empty)
                throw new ArgumentException("businessObjectId");
            if (String.IsNullOrEmpty(mailToAddress))
                throw new ArgumentException("mailToAddress");

            try
            {
                // The first tbl_log row is written before any check on the detail's content.
                SqlHelper.ExecuteSqlCommand("insert into tbl_log(omschrijving) values ('MailingDetailHelper - SendMail')");

                if (detail != null &&
                    !String.IsNullOrEmpty(detail.Text))
                {
                    // Log workflow..
                    SqlHelper.ExecuteSqlCommand("insert into tbl_log(omschrijving) values ('MailingDetailHelper - mailing detail exists')");

                    // Validation..
                    if (String.IsNullOrEmpty(detail.SenderAddress))
                        throw new NullReferenceException("SenderAddress was not specified");

                    // Create smtp client
                    SmtpClient smtpClient;
                    try
                    {
                        // A configuration failure is rethrown with its message prefixed, and the
                        // outer catch wraps it again.
                        smtpClient = ConfigureSmtpClient(administrationId);
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Error while configuring SmptClient | " + e.Message, e);
                    }

                    // Verzend het email..
                    using (smtpClient)
                    using (MailMessage mail = new MailMessage())
                    {
                        SqlHelper.ExecuteSqlCommand("insert into tbl_log(omschrijving) values ('MailingDetailHelper - craete new MailMessage')");

                        try
                        {
                            // To
                            if (!mailToAddress.Contains(";"))
                            {
                                // A single address that MailAddress rejects is dropped silently.
                                // That leaves To empty, so no mail is sent.
                                try { mail.To.Add(new MailAddress(mailToAddress)); }
                                catch { /* Skip this one */ }
                            }
                            else
                            {
                                // With semicolons, each part is trimmed, blank parts are ignored
                                // and malformed ones are skipped. For example, three parts where
                                // one is blank and one is malformed add exactly one recipient.
                                foreach (var address in mailToAddress.Split(';'))
                                {
                                    var trimmedAddr = address.Trim();
                                    if (trimmedAddr.Length > 0)
                                    {
                                        try { mail.To.Add(new MailAddress(trimmedAddr)); }
                                        catch { /* Skip this one */ }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Error while determining To-addresses | " + e.Message, e);
                        }

                        // Everything below runs only when at least one recipient was added.
                        if (mail.To.Count > 0)
                        {
                            // Log workflow..
                            SqlHelper.ExecuteSqlCommand("insert into tbl_log(omschrijving) values ('MailingDetailHelper - one or more mails to send')");

                            // Sender
                            string senderAddress = detail.SenderAddress;

                            // Subject
                            string subject = detail.Subject;

                            // Email body
                            string body = detail.Text;

                            // View substitution happens only when the detail names a SQL view. Its
                            // column list limits replacement to placeholders that match real
                            // columns.
                            if (!string.IsNullOrEmpty(detail.SqlView))
                            {
                                // Replace all PageContent fields + business object fields, take view into account..
                                try
                                {
                                    // Log workflow..
                                    SqlHelper.ExecuteSqlCommand("insert into tbl_log(omschrijving) values ('MailingDetailHelper - SQL view found')");

                                    // Find all property names for the specified business object..
                                    List<string> viewColums = GetSqlViewColumns(detail.SqlView);

                                    // Sender, subject and body are scanned separately, so each
                                    // later replacement touches only the fields present in that
                                    // text.
                                    var fieldsToReplaceInSenderAddress = DetermineFieldsToReplace(detail.SenderAddress, viewColums);
                                    var fieldsToReplaceInSubject = DetermineFieldsToReplace(detail.Subject, viewColums);
                                    var fieldsToReplaceInBody = DetermineFieldsToReplace(detail.Text, viewColums);

                                    // Check if current view requires an administration id..
                                    bool viewRequiresAdministrationValue = viewRequiresAdministration ?? SqlHelper.ExecuteSqlCommand($@"
SELECT
	PARAMETER_NAME
FROM
	INFORMATION_SCHEMA.PARAMETERS
where
	SPECIFIC_NAME = '{detail.SqlView.Replace("'", "''")}'
and	PARAMETER_NAME = '@administrationId'").Rows.Count > 0;

                                    //---------------------------------------------------------
                                    //184 - removing dependency on hardcoded guids
                                    //---------------------------------------------------------
                                    if (viewRequiresAdministrationValue && detail.Administration != null)
                                    {
                                        // When the view takes @administrationId and the detail
                                        // carries its own Administration, that id replaces the
                                        // argument. It is used in the query and for the rest of
                                        // this call.
                                        administrationId = detail.Administration.Id;
                                    }

                                    // Log workflow..
                                    SqlHelper.ExecuteSqlCommand("insert into tbl_log(omschrijving) values ('MailingDetailHelper - AdministrationId has been set')");

                                    // Generic query
                                    string query;

                                    // The flag comes from the caller's viewRequiresAdministration.
                                    // When that is null, it comes from whether
                                    // INFORMATION_SCHEMA.PARAMETERS lists @administrationId for
                                    // the view. It selects the one- or two-argument call.
                                    if (viewRequiresAdministrationValue)
                                    {
                                        // The view is called as a table-valued function with the
                                        // GUIDs as string literals. Its name is bracket-quoted
                                        // with ] doubled, so a view named a]b becomes [a]]b].
                                        query = $"SELECT * from [{detail.SqlView.Replace("]", "]]")}]('{businessObjectId}', '{administrationId}')";
                                    }
                                    else
                                    {
										query = $"SELECT * from [{detail.SqlView.Replace("]", "]]")}]('{businessObjectId}')";
                                    }

                                    // Execute query
                                    var values = SqlHelper.ExecuteSqlCommand(query);

                                    // Perform actual replacements..
                                    if (fieldsToReplaceInSenderAddress.Count > 0) ReplaceWccFields(ref senderAddress, fieldsToReplaceInSenderAddress, values);
                                    // Values come from the first row of the view result. With no
                                    // rows, the texts keep their placeholders.
                                    if (fieldsToReplaceInSubject.Count > 0) ReplaceWccFields(ref subject, fieldsToReplaceInSubject, values);
                                    if (fieldsToReplaceInBody.Count > 0) ReplaceWccFields(ref body, fieldsToReplaceInBody, values);

                                    // Log workflow..
                                    SqlHelper.ExecuteSqlCommand("insert into tbl_log(omschrijving) values ('MailingDetailHelper - Fields replaced')");
                                }
                                catch (Exception e)
                                {
                                    throw new Exception("Error while replacing fields in e-mail from sql-view | " + e.Message, e);
                                }
                            }

                            try
                            {
                                // Replace all other parameters passed in..
                                if (parameterValues != null && parameterValues.Count > 0)
                                {
                                    // Each {key} in the subject gets the raw value. In the body it
                                    // gets the HTML-encoded value, because the body is sent as
                                    // HTML; for example, "A & B" becomes "A &amp; B". The sender
                                    // is not touched. Matching is case-sensitive here. This runs
                                    // after view substitution, so view columns win over same-named
                                    // parameters.
                                    foreach (var currentParam in parameterValues)
                                    {
                                        var paramName = "{" + currentParam.Key + "}";

                                        if (subject.Contains(paramName)) subject = subject.Replace(paramName, currentParam.Value);
                                        if (body.Contains(paramName)) body = body.Replace(paramName, HttpUtility.HtmlEncode(currentParam.Value));
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                throw new Exception("Error while replacing parameter values in e-mail | " + e.Message, e);
                            }

                            // Log workflow..
                            SqlHelper.ExecuteSqlCommand("insert into tbl_log(omschrijving) values ('MailingDetailHelper - Sending email')");

                            // Uses the sender after substitution. A value that is not a valid
                            // address throws FormatException, which the outer catch wraps.
                            mail.From = new MailAddress(senderAddress);
                            SetBccAddresses(detail, mail);
                            mail.Subject = subject;
                            mail.Body = body;
                            // The body is always sent as HTML, matching the HTML encoding of
                            // parameter values above.
                            mail.IsBodyHtml = true;

                            // Send mail
                            smtpClient.Send(mail);

                            // Workflow..
                            SqlHelper.ExecuteSqlCommand("insert into tbl_log(omschrijving) values ('Update MailUsage table')");

                            // Add mail to mail useage overview...
                            string tableName = "MAILID_" + detail.Id;

                            // Records the sent mail by running AddRecordMailUsage_CODE through
                            // Exec with table name MAILID_<detail id>. Single quotes in the
                            // subject and body are turned into ’ so the doubled-quote literals
                            // stay balanced.
                            SqlHelper.ExecuteSqlCommand("Exec('\r\n\t\t\t\t\t\t\t\t\tAddRecordMailUsage_CODE \r\n\t\t\t\t\t\t\t\t\t@TableName = ''" + tableName + "'', \r\n\t\t\t\t\t\t\t\t\t@Subject= ''" + subject.Replace('\'','’') + "'' , \r\n\t\t\t\t\t\t\t\t\t@Body=''" + body.Replace('\'', '’') + "''')");
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Something went wrong..
                throw new Exception("Error while sending mail | " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Splits BccAddress on semicolons and spaces and drops empty entries, so "x; y z" gives
        /// three entries. A null BccAddress adds nothing. A malformed entry makes Bcc.Add throw,
        /// and the whole call fails with the wrapped exception.
        /// </summary>
        public static void SetBccAddresses(MailingDetail detail, MailMessage mail)
        {
            try
            {
                if (detail.BccAddress != null)
                {
                    var bccAddresses = detail.BccAddress.Split(new char[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var bcc in bccAddresses)
                    {
                        mail.Bcc.Add(bcc);
                    }
                }
            }
            catch (Exception ex)
            {
                // Something went wrong..
                throw new Exception("Error while setting Bcc Addresses | " + ex.Message, ex);
            }
        }

        #region Implementation

        /// <summary>
        /// Reads the column names of the named object from syscolumns joined to sysobjects, passing
        /// the name as a parameter, over a new connection from
        /// HelperMethods.RetrieveDefaultConnection.
        /// </summary>
        private static List<string> GetSqlViewColumns(string viewName)
        {
            if (string.IsNullOrEmpty(viewName))
                throw new ArgumentNullException(@"viewName");

            List<string> relevantFields = new List<string>();

            using (var conn = new System.Data.SqlClient.SqlConnection(HelperMethods.RetrieveDefaultConnection()))
            {
                System.Data.SqlClient.SqlCommand cmd = conn.CreateCommand();
                conn.Open();
                cmd.CommandType = CommandType.Text;
                var commandText =
                    @"select * from syscolumns join sysobjects on sysobjects.id=syscolumns.id where sysobjects.name=@viewName";
                cmd.CommandText = commandText;
                cmd.Parameters.AddWithValue("@viewName", viewName);
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        // Names starting with @ are the function's parameters rather than result
                        // columns, so they are left out. The list is sorted alphabetically, and an
                        // unknown name gives an empty list.
                        var fieldName = r[0] as string;

                        if (!fieldName.StartsWith(@"@"))
                            relevantFields.Add(fieldName);
                    }

                    r.Close();
                }
                relevantFields = relevantFields.OrderBy(str => str).ToList();
                return relevantFields;
            }
        }

        /// <summary>
        /// Returns the view columns that appear in the text as {column} or as %7bcolumn%7d. For
        /// example, with columns City and Name and the text "Dear {Name}", the result is [Name].
        /// Contains is case-sensitive, while the later regex replacement ignores case.
        /// </summary>
        private static List<string> DetermineFieldsToReplace(string mailItemString, List<string> viewColums)
        {
            // Collect all fields in the document & replace where needed..
            List<string> foundFields = new List<string>();

            viewColums.ForEach(field =>
            {
                if ((!foundFields.Contains(field) && mailItemString.Contains("{" + field + "}"))
                    || mailItemString.Contains("%7b" + field + "%7d")
                )
                {
                    foundFields.Add(field);
                }
            });

            return foundFields;
        }

        /// <summary>
        /// Only the first row of the view result is used. An empty result leaves the text
        /// unchanged.
        /// </summary>
        private static void ReplaceWccFields(ref string stringToReplaceFieldsIn, List<string> fieldsToReplace, DataTable viewFieldValues)
        {
            if (viewFieldValues.Rows.Count > 0)
                ReplaceWccFields(ref stringToReplaceFieldsIn, fieldsToReplace, viewFieldValues.Rows[0]);
        }

        private static void ReplaceWccFields(ref string stringToReplaceFieldsIn, List<string> fieldsToReplace, DataRow viewFieldValues)
        {
            if (viewFieldValues != null)
            {
                foreach (string currentField in fieldsToReplace)
                {
                    // A column the row does not have keeps the fallback "-", because the indexer
                    // throws and the exception is swallowed.
                    var valueToReplaceWith = "-";
                    try
                    {
                        // A NULL database value becomes an empty string through DBNull.ToString.
                        valueToReplaceWith = viewFieldValues[currentField].ToString();
                    }
                    catch { }

                    // Both patterns ignore case, so {name}, {NAME} and %7Bname%7D are all replaced
                    // with the same value.
                    Regex fieldPattern = new System.Text.RegularExpressions.Regex("{" + currentField + "}", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    Regex encodedFieldPattern = new System.Text.RegularExpressions.Regex("%7b" + currentField + "%7d", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                    string tempResult = fieldPattern.Replace(stringToReplaceFieldsIn, valueToReplaceWith);
                    tempResult = encodedFieldPattern.Replace(tempResult, valueToReplaceWith);

                    // The result is written back through ref, so each field builds on the previous
                    // field's replacements.
                    stringToReplaceFieldsIn = tempResult;
                }
            }
        }

        #endregion
    }
}
