/*
 * The settings both add-ins share, kept per user in one XML file under the user's application-data
 * folder (Welrero\CommunicationCentre\CommonSettings.xml): named values (RecentPortal,
 * SelectedAdministrationId, ...), the known portals (most recent first, lower case) and a
 * credential per site collection (password protected for the current user). Each call reads the
 * file again, so a change saved by another window or add-in is not overwritten by a stale copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace BelreLor
{
    public class ManageCommonSettings
    {
        private XDocument document;

        public ManageCommonSettings()
        {
            Load();
        }

        private static string SettingsFile
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Welrero", "CommunicationCentre", "CommonSettings.xml");
            }
        }

        /// <summary>
        /// The value stored under name, or null when there is none.
        /// </summary>
        public string GetSettingValue(string name)
        {
            Load();
            XElement setting = FindElement("Settings", "Setting", "Name", name);
            return setting == null ? null : (string)setting.Attribute("Value");
        }

        public void UpdateSettingValue(string name, string value, bool save)
        {
            Load();
            XElement setting = FindElement("Settings", "Setting", "Name", name);
            if (setting == null)
            {
                setting = new XElement("Setting", new XAttribute("Name", name));
                document.Root.Element("Settings").Add(setting);
            }
            setting.SetAttributeValue("Value", value ?? string.Empty);
            SaveIf(save);
        }

        /// <summary>
        /// The known portals, most recently chosen first.
        /// </summary>
        public List<string> GetKnownPortals()
        {
            Load();
            return document.Root.Element("Portals").Elements("Portal").Select(p => (string)p.Attribute("Url")).ToList();
        }

        public void AddPortalSetting(string url, bool save)
        {
            Load();
            if (FindElement("Portals", "Portal", "Url", url) == null)
            {
                document.Root.Element("Portals").AddFirst(new XElement("Portal", new XAttribute("Url", NormalizeUrl(url))));
            }
            SaveIf(save);
        }

        public void RemovePortalSetting(string url, bool save)
        {
            Load();
            XElement portal = FindElement("Portals", "Portal", "Url", url);
            if (portal != null)
            {
                portal.Remove();
            }
            SaveIf(save);
        }

        public void MakePortalSettingFirst(string url, bool save)
        {
            Load();
            XElement portal = FindElement("Portals", "Portal", "Url", url);
            if (portal != null)
            {
                portal.Remove();
                document.Root.Element("Portals").AddFirst(portal);
            }
            SaveIf(save);
        }

        /// <summary>
        /// The stored credential element (attributes Url, UserName, Password) for portal. With
        /// includeSiteCollection a credential stored for the site collection that holds the portal
        /// is found as well. Removing the element and calling SaveSettings forgets the credential.
        /// </summary>
        public XElement FindCredentialSetting(string portal, bool includeSiteCollection)
        {
            Load();
            if (string.IsNullOrEmpty(portal))
            {
                return null;
            }
            string url = NormalizeUrl(portal);
            return document.Root.Element("Credentials").Elements("Credential")
                .Where(c => url == (string)c.Attribute("Url") || (includeSiteCollection && url.StartsWith((string)c.Attribute("Url") + "/")))
                .OrderByDescending(c => ((string)c.Attribute("Url")).Length)
                .FirstOrDefault();
        }

        /// <summary>
        /// The credential stored for url (or its site collection), or null.
        /// </summary>
        public NetworkCredential GetCredentialFromCache(string url)
        {
            XElement credential = FindCredentialSetting(url, true);
            if (credential == null)
            {
                return null;
            }
            byte[] password = ProtectedData.Unprotect(Convert.FromBase64String((string)credential.Attribute("Password")), null, DataProtectionScope.CurrentUser);
            return new NetworkCredential((string)credential.Attribute("UserName"), Encoding.UTF8.GetString(password));
        }

        public void UpdateCredentialSetting(string url, string userName, string password, bool save)
        {
            XElement credential = FindCredentialSetting(url, false);
            if (credential == null)
            {
                credential = new XElement("Credential", new XAttribute("Url", NormalizeUrl(url)));
                document.Root.Element("Credentials").Add(credential);
            }
            credential.SetAttributeValue("UserName", userName);
            credential.SetAttributeValue("Password", Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password ?? string.Empty), null, DataProtectionScope.CurrentUser)));
            SaveIf(save);
        }

        public void SaveSettings()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            document.Save(SettingsFile);
        }

        private void SaveIf(bool save)
        {
            if (save)
            {
                SaveSettings();
            }
        }

        private void Load()
        {
            document = File.Exists(SettingsFile) ? XDocument.Load(SettingsFile) : new XDocument(new XElement("CommonSettings"));
            foreach (string section in new[] { "Settings", "Portals", "Credentials" })
            {
                if (document.Root.Element(section) == null)
                {
                    document.Root.Add(new XElement(section));
                }
            }
        }

        private XElement FindElement(string section, string element, string attribute, string value)
        {
            if (attribute == "Url")
            {
                value = NormalizeUrl(value);
            }
            return document.Root.Element(section).Elements(element).FirstOrDefault(e => (string)e.Attribute(attribute) == value);
        }

        /// <summary>
        /// Urls are kept in lower case without a closing slash, so one portal is stored once.
        /// </summary>
        private static string NormalizeUrl(string url)
        {
            return (url ?? string.Empty).Trim().TrimEnd('/').ToLowerInvariant();
        }
    }
}
