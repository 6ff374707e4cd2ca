/*
 * Static Outlook helpers that tag a mail subject with a document number, register distributions
 * with the distribution service, resolve SMTP addresses from Outlook and Exchange objects, and
 * pick out attachments that count as files. The methods are independent of one another.
 * HasFileAttachment and GetAttachments share one filter, IsAttachment, so they agree on which
 * attachments count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using Welrero.CommunicationCentre.WebClients;
using Welrero.CommunicationCentre.WebClients.DistributionServiceWS;
using ExcelInterop = Microsoft.Office.Interop.Excel;
using WordInterop = Microsoft.Office.Interop.Word;
using OutlookInterop = Microsoft.Office.Interop.Outlook;
using Welrero.CommunicationCentre;
using BelreLor.Properties;

namespace BelreLor
{
    public class MailUtils
    {
        /// <summary>
        /// Add part of DocNumber[Campanyname] e.g. 20170907093322
        /// </summary>
        /// <param name="mail">Mail item to set subject on</param>
        /// <param name="docNumber">The document number</param>
        public static void AddDocnumberToMailSubject(OutlookInterop.MailItem mail, string docNumber)
        {
            if (mail != null)
            {
                // Skips a null mail and a subject that already contains the number, so repeated
                // calls add it only once.
                if (mail.Subject == null || !(mail.Subject.Contains(docNumber)))
                {
                    string subject = mail.Subject ?? "";
                    string parsed;

                    // When the subject ends in a bracket whose last entry parses as a long, the
                    // number is added inside it; that entry starts after the later of the last '['
                    // and the last ", ". E.g. "Offer [123]" with "456": '[' at 6 gives start 7, no
                    // comma gives 1, "123" parses, and the result is "Offer [123, 456]". A further
                    // "789" reads "456" after the comma and gives "Offer [123, 456, 789]". Any
                    // other subject, such as "Offer [abc]", gets " [456]" appended.
                    if (subject.EndsWith("]") && subject.LastIndexOf('[') != -1 && long.TryParse((parsed = subject.Substring(Math.Max(subject.LastIndexOf('[') + 1, subject.LastIndexOf(',') + 2), subject.Length - Math.Max(subject.LastIndexOf('[') + 1, subject.LastIndexOf(',') + 2 ) - 1)), out _))
                        subject = subject.Insert(subject.Length - 1, ", " + docNumber);
                    else
                        subject += " [" + docNumber + "]";

                    mail.Subject = subject;
                    mail.Save();
                }
            }
        }

        #region Distribution

        /// <summary>
        /// For each distribution list, builds one IndividualDistribution per party and sends them
        /// to the service in a single call. Each list has its own try, so any failure, including a
        /// missing e-mail channel, is logged and the loop goes on with the next list.
        /// </summary>
        public static void CreateDistribution(string siteCollectionUrl, string portal, List<Guid> distributionListIds, List<SaveResult> saveResults, bool storeInSubjectDossier, bool storeInRelationDossier, Uri subjectLocation, string subject, CredentialsWindow credentialsWindow)
        {
            if (string.IsNullOrEmpty(siteCollectionUrl))
                throw new ArgumentNullException("siteCollectionUrl");

            if (string.IsNullOrEmpty(portal))
                throw new ArgumentNullException("portal");

            if (credentialsWindow == null)
                throw new ArgumentNullException("credentialsWindow");

            Dictionary<string, object> user;

            // Resolved once and used for every list; a null user is sent as Guid.Empty.
            user = Utils.DetermineCurrentWccUser(portal, credentialsWindow);

            if (distributionListIds.Count > 0)
            {
                List<IndividualDistribution> individualDistributions;

                foreach (Guid distributionId in distributionListIds)
                {
                    individualDistributions = new List<IndividualDistribution>();

                    try
                    {

                        using (WebClient webClient = new WebClient(siteCollectionUrl, true))
                        {
                            Utils.LoadPartyIdsFromDistributionList(distributionId, siteCollectionUrl).ForEach(partyId =>
                                {
                                    IndividualDistribution individualDistribution = new IndividualDistribution();
                                    individualDistribution.PartyId = partyId;

                                    // A party is matched to its save result by PartyId; a party
                                    // with no result counts as succeeded, with no error and no
                                    // message file URI.
                                    SaveResult saveResult = saveResults.FirstOrDefault(sr => sr.PartyId.Equals(partyId));

                                    individualDistribution.Succeeded = saveResult != null ? saveResult.SaveSuceeded : true;
                                    individualDistribution.ErrorString = saveResult != null ? saveResult.SaveError : string.Empty;

                                    // The URI joins the dossier path and the file name with '/',
                                    // so path D and file F give D/F.
                                    individualDistribution.MessageFileUri = saveResult != null ? new Uri(saveResult.DossierDetail.Dossierpath + "/" + saveResult.FileName) : null;

                                    individualDistributions.Add(individualDistribution);
                                });

                            string channel = StaticResources.EmailCommunicationChannelName;
                            if (string.IsNullOrEmpty(channel))
                                throw new ApplicationException(Resources.CommunicationChannelerror);

                            // DateTime.Now.ToString uses the current culture, so the date format
                            // in the name depends on the machine.
                            string distributionName = subject + "-" + DateTime.Now.ToString();

                            var userId = (user == null) ? Guid.Empty : (Guid)user["Id"];

                            webClient.DistributionService.CreateDistribution(distributionId, channel, distributionName, storeInSubjectDossier, storeInRelationDossier, subjectLocation, individualDistributions.ToArray(), userId, "Distribution");
                        }
                    }
                    catch (Exception exc)
                    {
                        Utils.LogMessage(siteCollectionUrl, "UNKNOWN", "MailUtils", "CreateDistribution: " + Resources.ErrorCreatingDistribution, exc);
                    }
                }
            }
        }

        #endregion

        #region email address

        /// <summary>
        /// Returns a plain address unchanged. An address containing "/cn=" is resolved through the
        /// sending account or else through a temporary reply. An empty address falls back to the
        /// sending account's SMTP address. An empty string is returned when nothing resolves.
        /// </summary>
        public static string DetermineEmailAddressFromAccount(string address, OutlookInterop.MailItem mailItem)
        {
            var retVal = "";
            if (!string.IsNullOrEmpty(address) )
            {
                if (address.ToLower().Contains("/cn="))
                {
                    try
                    {
                        if (mailItem.SendUsingAccount != null)
                        {
                            retVal = mailItem.SendUsingAccount.SmtpAddress;
                        }
                        else
                        {
                            // The only way we found to gewt the smtpAddress from a ExchangeDistributionList is by repling to
                            // mail item. When we found this workaround, we have to use it for both smtpAddresses.
                            OutlookInterop.MailItem replyMail = mailItem.Reply();
                            // Outlook collections are 1-based, so Recipients[1] is the reply's
                            // first recipient; the reply is deleted once its address is read.
                            OutlookInterop.ExchangeUser exchangeUser = replyMail.Recipients[1].AddressEntry.GetExchangeUser();
                            if (exchangeUser != null)
                            {
                                retVal = exchangeUser.PrimarySmtpAddress;
                            }
                            else
                            {
                                OutlookInterop.ExchangeDistributionList exchangeDistributionList = replyMail.Recipients[1].AddressEntry.GetExchangeDistributionList();
                                if (exchangeDistributionList != null)
                                {
                                    retVal = exchangeDistributionList.PrimarySmtpAddress;
                                }
                            }
                            replyMail.Delete();
                        }
                    }
                    catch
                    {
                        // If any step throws, the address is built from the lowercased text after
                        // the last "/cn=" plus Settings.Default.DefaultDomain, e.g.
                        // "/o=Org/cn=User1" gives "user1@" followed by that domain.
                        retVal = address.Substring(address.ToLower().LastIndexOf("/cn=") + 4).ToLower() + "@" + Settings.Default.DefaultDomain;
                    }
                }
                else
                {
                    retVal = address;
                }
            }
            else if (mailItem.SendUsingAccount != null && !string.IsNullOrEmpty(mailItem.SendUsingAccount.SmtpAddress))
            {
                retVal = mailItem.SendUsingAccount.SmtpAddress;
            }

            return retVal;
        }

        /// <summary>
        /// Tries the entry as an Exchange user, then as an Exchange distribution list, and returns
        /// an empty string when it is neither.
        /// </summary>
        public static string DetermineEmailAddressFromAddressEntry(OutlookInterop.AddressEntry addressEntry)
        {
            if (addressEntry == null)
                throw new ArgumentNullException("addressEntry");

            string retVal = string.Empty;

            OutlookInterop.ExchangeUser exchangeUser = addressEntry.GetExchangeUser();

            if (exchangeUser != null)
            {
                retVal = exchangeUser.PrimarySmtpAddress;
            }
            else
            {
                OutlookInterop.ExchangeDistributionList exchangeDistributionList = addressEntry.GetExchangeDistributionList();

                if (exchangeDistributionList != null)
                    retVal = exchangeDistributionList.PrimarySmtpAddress;
            }
            return retVal;
        }

        #endregion

        #region Attachments

        /// <summary>
        /// Returns at the first attachment that passes IsAttachment; a null item has none.
        /// </summary>
        public static bool HasFileAttachment(OutlookInterop.MailItem mailItem)
        {
            if (mailItem != null)
            {
                foreach (OutlookInterop.Attachment attachment in mailItem.Attachments)
                {
                    if (IsAttachment(attachment))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only by-value attachments qualify. They start as true and become false only when the
        /// MAPI property read below contains '@' and the part before it is neither 32 nor 36
        /// characters long, the lengths of a GUID's text without and with hyphens. Any exception
        /// keeps the value reached so far.
        /// </summary>
        private static bool IsAttachment(OutlookInterop.Attachment attachment)
        {
            bool retVal = true;
            try
            {
                if (attachment.Type == OutlookInterop.OlAttachmentType.olByValue)
                {
                    // The extension runs from the last dot and must be longer than the dot alone;
                    // a name without a dot makes Substring throw, and the catch then returns the
                    // default true.
                    string fileExtention = attachment.FileName.Substring(attachment.FileName.LastIndexOf('.'));
                    if (fileExtention != null && fileExtention.Trim().Length > 1)
                    {
                        var attch = attachment.PropertyAccessor;
                        string MimeOID = attch.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E");
                        if (String.IsNullOrWhiteSpace(MimeOID)) { retVal = true; }
                        else
                        {
                            if (MimeOID.Contains("@"))
                            {
                                string[] temp = MimeOID.Split('@');
                                // E.g. "abc@host" has a 3-character prefix and gives false, while
                                // a 32-character prefix is kept and tested as a GUID.
                                if (temp[0].Length == 32 || temp[0].Length == 36)
                                {
                                    MimeOID = temp[0];
                                }
                                else
                                {
                                    retVal = false;
                                }

                            }
                            Guid msgMimeOID;
                            // A parsed GUID only confirms true; a value without '@' that is no
                            // GUID keeps the default true as well.
                            if (Guid.TryParse(MimeOID, out msgMimeOID))
                            {
                                retVal = true;
                            }
                        }
                    }
                }
                else
                {
                    retVal = false;
                }
            }
            catch
            {
            }

            return retVal;
        }

        /// <summary>
        /// Returns a new list of the attachments that pass IsAttachment, empty for a null item.
        /// </summary>
        public static List<OutlookInterop.Attachment> GetAttachments(OutlookInterop.MailItem mailItem)
        {
            List<OutlookInterop.Attachment> retVal = new List<OutlookInterop.Attachment>();
            if (mailItem != null)
            {
                foreach (OutlookInterop.Attachment attachment in mailItem.Attachments)
                {
                    if (IsAttachment(attachment))
                        retVal.Add(attachment);
                }
            }

            return retVal;
        }
        #endregion
    }
}
