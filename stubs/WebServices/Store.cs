// Stand-in for the product's web services: the in-memory data they answer from. An example or a
// test fills it; the services look their answers up here.
using System;
using System.Collections.Generic;
using System.Configuration;
using Welrero.CommunicationCentre.WebClients.CoreServiceWS;
using Message = Welrero.CommunicationCentre.WebClients.DistributionServiceWS.Message;

namespace WebServicesStandIn
{
    public class Store
    {
        private readonly object sync = new object();
        private readonly List<string> siteCollections = new List<string>();
        private readonly Dictionary<string, Dictionary<string, string>> settings = new Dictionary<string, Dictionary<string, string>>();
        private readonly List<KeyValuePair<Administration, string[]>> administrations = new List<KeyValuePair<Administration, string[]>>();
        private readonly Dictionary<Guid, Message> messages = new Dictionary<Guid, Message>();
        private readonly List<string> loggedErrors = new List<string>();
        private readonly Dictionary<string, string> addresses = new Dictionary<string, string>();
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

        /// <summary>
        /// The back end's database, where CreatePartyDossier records a party's relation dossier.
        /// </summary>
        public ConnectionStringSettings Database { get; set; }

        /// <summary>
        /// The user the server sees when a request carries no login of its own (the Windows user).
        /// </summary>
        public string CurrentUser { get; set; }

        /// <summary>
        /// What the logging service was sent: "source: user error" per call.
        /// </summary>
        public IList<string> LoggedErrors
        {
            get { lock (sync) { return loggedErrors.ToArray(); } }
        }

        internal void AddSiteCollection(string siteCollectionUrl)
        {
            lock (sync) { siteCollections.Add(siteCollectionUrl.TrimEnd('/')); }
        }

        public void SetSetting(string nameSpace, string name, string value)
        {
            lock (sync)
            {
                if (!settings.TryGetValue(nameSpace, out Dictionary<string, string> values))
                {
                    settings[nameSpace] = values = new Dictionary<string, string>();
                }
                values[name] = value;
            }
        }

        public void AddAdministration(Administration administration, params string[] userNames)
        {
            lock (sync) { administrations.Add(new KeyValuePair<Administration, string[]>(administration, userNames)); }
        }

        public void AddAddress(string postalCode, string streetNumber, string street, string place)
        {
            lock (sync) { addresses[postalCode + " " + streetNumber] = street + ";#" + postalCode + ";#" + place; }
        }

        /// <summary>
        /// The files uploaded to document libraries: their content by "{upload path}/{file name}".
        /// </summary>
        public IDictionary<string, byte[]> Files
        {
            get { lock (sync) { return new Dictionary<string, byte[]>(files); } }
        }

        public void AddMessage(Guid messageId, Message message)
        {
            lock (sync) { messages[messageId] = message; }
        }

        /// <summary>
        /// The site collection the url lies in (the longest one that holds it), or "" when none does.
        /// </summary>
        internal string FindSiteCollection(string url)
        {
            string asked = (url ?? string.Empty).TrimEnd('/') + "/";
            string found = string.Empty;
            lock (sync)
            {
                foreach (string siteCollection in siteCollections)
                {
                    if (asked.StartsWith(siteCollection + "/", StringComparison.OrdinalIgnoreCase) && siteCollection.Length > found.Length)
                    {
                        found = siteCollection;
                    }
                }
            }
            return found;
        }

        internal Dictionary<string, string> GetSettings(string nameSpace)
        {
            lock (sync)
            {
                return settings.TryGetValue(nameSpace ?? string.Empty, out Dictionary<string, string> values)
                    ? new Dictionary<string, string>(values)
                    : new Dictionary<string, string>();
            }
        }

        internal Administration[] GetAdministrations(string userName)
        {
            var result = new List<Administration>();
            lock (sync)
            {
                foreach (KeyValuePair<Administration, string[]> administration in administrations)
                {
                    if (Array.Exists(administration.Value, user => string.Equals(user, userName, StringComparison.OrdinalIgnoreCase)))
                    {
                        result.Add(administration.Key);
                    }
                }
            }
            return result.ToArray();
        }

        internal Message GetMessage(Guid messageId)
        {
            lock (sync)
            {
                return messages.TryGetValue(messageId, out Message message) ? message : null;
            }
        }

        /// <summary>
        /// "{street};#{postal code};#{place}" of the address, or null when it is unknown.
        /// </summary>
        internal string FindAddress(string postalCode, string streetNumber)
        {
            lock (sync)
            {
                return addresses.TryGetValue(postalCode + " " + streetNumber, out string address) ? address : null;
            }
        }

        internal void AddFile(string uploadPath, string fileName, byte[] content)
        {
            lock (sync) { files[uploadPath.TrimEnd('/') + "/" + fileName] = content; }
        }

        internal void LogError(string source, string user, string error)
        {
            lock (sync) { loggedErrors.Add(source + ": " + user + " " + error); }
        }
    }
}
