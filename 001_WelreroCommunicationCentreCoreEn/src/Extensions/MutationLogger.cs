/*
 * Records audit entries for changes to business objects and reads them back, using a LINQ to SQL
 * context built from HelperMethods.RetrieveMutationConnection(). Callers fill an IMutationHolder's
 * PropertyMutations and CollectionMutations lists. ProcessMutationsForLogging turns those lists
 * into a "Properties" XML element, clears them, and passes the XML to LogMutation, which inserts
 * one LogMutation row. The Load methods query those rows by object, session, type or delete
 * operation. PersistPropertiesToMonitor syncs the stored MonitoredProperty rows with a given list.
 */
using Newtonsoft.Json;
using Microsoft.Practices.EnterpriseLibrary.Security.Cryptography;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Welrero.CommunicationCentre.Core.EntityCore.Properties;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Globalization;

namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
    [Serializable()]
    [IgnoreInCodeCoverage]
    public class MutationLogger
    {
        public MutationLogger() { }

        [XmlIgnore()]
        public List<MonitoredProperty> PropertiesToMonitor { get { return GlobalExtensions.MutationLogging.PropertiesToMonitor.GetMonitoredProperties(); } }
        public bool TemporarilyDisabled { get; set; }

        /// <summary>
        /// Returns true only when the row was saved. It returns false when the connection string is
        /// empty, when the database is not found, or when any exception occurs during building or
        /// submitting, because the catch block swallows it.
        /// </summary>
        public bool LogMutation(DateTime datetime, string customer, HttpContext httpContext, string operation, Guid businessObjectId, Type businessObjectType, string displayName,
            XElement mutationDetails, Guid sessionId, Guid? currentUserId)
        {
            string type = "";
            bool success = false;
            if (!String.IsNullOrEmpty(HelperMethods.RetrieveMutationConnection()))
            {
                using (MutationLoggingDataContext con = new MutationLoggingDataContext(HelperMethods.RetrieveMutationConnection()))
                {
                    if (con.DatabaseExists())
                    {
                        try
                        {
                            LogMutation logMutation = new LogMutation();
                            logMutation.Id = Guid.NewGuid();
                            logMutation.TimeStamp = datetime;
                            logMutation.Customer = customer;
                            // httpContext may be null, as it is outside a web request, so Url and
                            // User are left unset.
                            if (httpContext != null)
                            {
                                logMutation.Url = httpContext.Request.Url.ToString();
                                logMutation.User = httpContext.User.Identity.Name;
                            }
                            logMutation.Operation = operation;
                            // A type whose full name contains "DynamicProxies" is treated as a
                            // runtime subclass of the entity, so the entity's own name is taken
                            // from its base type. This keeps Type consistent for queries such as
                            // LoadDeleteTypes.
                            if (businessObjectType.FullName.Contains("DynamicProxies"))
                            {
                                type = businessObjectType.BaseType.Name;
                            }
                            else
                            {
                                type = businessObjectType.Name;
                            }
                            logMutation.Type = type;
                            // The type name is used as the resource key for a localized label;
                            // ResourceManager.GetString yields null when no such key exists.
                            logMutation.TypeName = EntityCore.Properties.Resources.ResourceManager.GetString(type, CultureInfo.CurrentCulture);
                            logMutation.BusinessObjectId = businessObjectId;
                            logMutation.DisplayName = displayName;
                            logMutation.MutationDetails = mutationDetails;
                            logMutation.SessionId = sessionId;
                            if (currentUserId.HasValue)
                                logMutation.CurrentUserId = currentUserId.Value;
                            con.LogMutations.InsertOnSubmit(logMutation);
                            con.SubmitChanges();
                            success = true;
                        }
                        // Don't throw exceptions if this does not work, since it just means that we probably don't have access to the logging database (e.g. setup-wizard).
                        catch { }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Returns null, not an empty list, when the database does not exist. The connection string
        /// is not checked and nothing is caught, so any exception reaches the caller. Both date
        /// bounds are inclusive and results are newest first. The other query methods below follow
        /// the same pattern.
        /// </summary>
        public List<LogMutation> LoadMutationRecords(Guid businessObjectId, DateTime startDate, DateTime endDate)
        {
            List<LogMutation> mutationRecords = null;
            using (MutationLoggingDataContext con = new MutationLoggingDataContext(HelperMethods.RetrieveMutationConnection()))
            {
                if (con.DatabaseExists())
                    mutationRecords = (from lm in con.LogMutations where lm.BusinessObjectId.Equals(businessObjectId) && lm.TimeStamp >= startDate && lm.TimeStamp <= endDate orderby lm.TimeStamp descending select lm).ToList();
            }
            return mutationRecords;
        }

        public List<LogMutation> LoadMutationRecords(Guid businessObjectId, Guid sessionId)
        {
            List<LogMutation> mutationRecords = null;
            using (MutationLoggingDataContext con = new MutationLoggingDataContext(HelperMethods.RetrieveMutationConnection()))
            {
                if (con.DatabaseExists())
                    mutationRecords = (from lm in con.LogMutations where lm.BusinessObjectId.Equals(businessObjectId) && lm.SessionId.Equals(sessionId) orderby lm.TimeStamp descending select lm).ToList();
            }
            return mutationRecords;
        }

        /// <summary>
        /// The type match ignores case because both sides are lowercased.
        /// </summary>
        public List<LogMutation> LoadMutationRecords(string type, Guid sessionId)
        {
            List<LogMutation> mutationRecords = null;
            using (MutationLoggingDataContext con = new MutationLoggingDataContext(HelperMethods.RetrieveMutationConnection()))
            {
                if (con.DatabaseExists())
                    mutationRecords = (from lm in con.LogMutations where lm.Type.ToLower().Equals(type.ToLower()) && lm.SessionId.Equals(sessionId) orderby lm.TimeStamp descending select lm).ToList();
            }
            return mutationRecords;
        }

        /// <summary>
        /// Matches every Operation ending in "Delete", which includes Operation.Delete.ToString()
        /// as stored by ProcessMutationsForLogging. Returns each distinct Type once, sorted
        /// alphabetically, for example ["Contact", "Order"].
        /// </summary>
        public List<string> LoadDeleteTypes(DateTime startDate, DateTime endDate)
        {
            List<string> recordTypes = null;
            using (MutationLoggingDataContext con = new MutationLoggingDataContext(HelperMethods.RetrieveMutationConnection()))
            {
                if (con.DatabaseExists())
                    recordTypes = (from lm in con.LogMutations where lm.Operation.EndsWith("Delete") && lm.TimeStamp >= startDate && lm.TimeStamp <= endDate select lm.Type).Distinct().OrderBy(t => t).ToList();
            }
            return recordTypes;
        }

        /// <summary>
        /// Unlike LoadMutationRecords(string, Guid), objectType must match Type exactly; rows are
        /// ordered by DisplayName rather than time.
        /// </summary>
        public List<LogMutation> LoadDeleteMutationRecords(string objectType, DateTime startDate, DateTime endDate)
        {
            List<LogMutation> mutationRecords = null;
            using (MutationLoggingDataContext con = new MutationLoggingDataContext(HelperMethods.RetrieveMutationConnection()))
            {
                if (con.DatabaseExists())
                    mutationRecords = (from lm in con.LogMutations where lm.Operation.EndsWith("Delete") && lm.Type.Equals(objectType) && lm.TimeStamp >= startDate && lm.TimeStamp <= endDate orderby lm.DisplayName select lm).ToList();
            }
            return mutationRecords;
        }

        /// <summary>
        /// Makes the stored set equal to propertiesToMonitor by inserting what is new and deleting
        /// what is gone. Except uses MonitoredProperty's default equality, so its Equals decides
        /// which entries count as the same.
        /// </summary>
        public void PersistPropertiesToMonitor(List<MonitoredProperty> propertiesToMonitor)
        {
            IEnumerable<MonitoredProperty> storedProperties = GlobalExtensions.MutationLogging.PropertiesToMonitor.GetMonitoredProperties();
            // Both Except results are lazy and are only evaluated inside the loops below.
            IEnumerable<MonitoredProperty> propertiesToAdd = propertiesToMonitor.Except(storedProperties);
            IEnumerable<MonitoredProperty> propertiesToRemove = storedProperties.Except(propertiesToMonitor);
            if (!String.IsNullOrEmpty(HelperMethods.RetrieveMutationConnection()))
            {
                using (MutationLoggingDataContext con = new MutationLoggingDataContext(HelperMethods.RetrieveMutationConnection()))
                {
                    if (con.DatabaseExists())
                    {
                        try
                        {
                            foreach (MonitoredProperty property in propertiesToAdd)
                            {
                                // Each added property gets a fresh Id; this changes the caller's
                                // objects.
                                property.Id = Guid.NewGuid();
                                con.MonitoredProperties.InsertOnSubmit(property);
                            }
                            foreach (MonitoredProperty property in propertiesToRemove)
                            {
                                // The stored instances did not come from this context, so they
                                // must be attached before DeleteOnSubmit accepts them.
                                con.MonitoredProperties.Attach(property);
                                con.MonitoredProperties.DeleteOnSubmit(property);
                            }
                            // Inserts and deletes are sent in a single SubmitChanges; any failure
                            // is swallowed by the catch below.
                            con.SubmitChanges();
                        }
                        // Don't throw exceptions if this does not work, since it just means that we probably don't have access to the logging database (e.g. setup-wizard).
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// One changed scalar property. ProcessMutationsForLogging omits an OldId or NewId equal to
        /// "-" from the XML.
        /// </summary>
        [Serializable()]
        public struct PropertyMutation
        {
            public PropertyMutation(string propertyName, object oldValue, string oldId, object newValue, string newId)
            {
                this.PropertyName = propertyName;
                this.OldValue = oldValue;
                this.OldId = oldId;
                this.NewValue = newValue;
                this.NewId = newId;
            }

            public string PropertyName;
            public object OldValue;
            public object NewValue;
            public string OldId;
            public string NewId;
        }

        /// <summary>
        /// One item added to or removed from a collection property, identified by the item's id and
        /// display name.
        /// </summary>
        [Serializable()]
        public struct CollectionMutation
        {
            public CollectionMutation(string propertyName, NotifyCollectionChangedAction action, Guid businessObjectId, string displayName)
            {
                this.PropertyName = propertyName;
                this.Action = action;
                this.BusinessObjectId = businessObjectId;
                this.DisplayName = displayName;
            }

            public string PropertyName;
            public NotifyCollectionChangedAction Action;
            public Guid BusinessObjectId;
            public string DisplayName;
        }

        /// <summary>
        /// Order matters: the session id is resolved first, then both mutation lists are turned
        /// into XML and cleared, then one row is logged. Exceptions from session conversion or from
        /// the currentUser Guid parse are not caught here.
        /// </summary>
        public void ProcessMutationsForLogging(IMutationHolder obj, Operation operation, string currentUser, Guid objectId, Collection<Guid> notPersistedObjectIds = null, Guid? sessionId = null)
        {
            // Convert ASP.NET Session ID to GUID if none is specified.
            if (!sessionId.HasValue)
            {
                if (HttpContext.Current == null ||
                    HttpContext.Current.Session == null)
                {
                    // Without an HTTP session a default Guid is used, so sessionId always has a
                    // value below.
                    sessionId = new Guid();
                }
                else
                {
                    sessionId = ConvertSessionIdToGuid(HttpContext.Current.Session.SessionID);
                }
            }

            if (Settings.Default.MutationLoggingEnabled && obj != null)
            {
                HttpContext httpContext = HttpContext.Current;
                // Work happens when there are pending mutations, or when a Delete hits a type with
                // at least one monitored property, even with no changes recorded.
                if (obj.PropertyMutations.Count > 0 || obj.CollectionMutations.Count > 0 || (operation == Operation.Delete && PropertiesToMonitor.Any(prop => prop.BusinessObject == obj.GetType().Name)))
                {
                    Collection<XElement> mutations = new Collection<XElement>();
                    if (obj.PropertyMutations.Count > 0)
                    {
                        foreach (MutationLogger.PropertyMutation propertyMutation in obj.PropertyMutations)
                        {
                            Collection<XAttribute> attributes = new Collection<XAttribute>();
                            // A null value becomes "" and an empty attribute is dropped. For
                            // example, OldValue null, NewValue 5, OldId "-", NewId "-" produces
                            // <Property Name="X" NewValue="5"/>.
                            XAttribute oldValueAttribute = new XAttribute("OldValue", (propertyMutation.OldValue) ?? "");
                            if (oldValueAttribute.Value != "")
                                attributes.Add(oldValueAttribute);
                            XAttribute newValueAttribute = new XAttribute("NewValue", (propertyMutation.NewValue) ?? "");
                            if (newValueAttribute.Value != "")
                                attributes.Add(newValueAttribute);
                            // A null OldId is not "-", so it still yields an OldId attribute with
                            // an empty value.
                            if (propertyMutation.OldId != "-")
                            {
                                XAttribute oldIdAttribute = new XAttribute("OldId", (propertyMutation.OldId) ?? "");
                                attributes.Add(oldIdAttribute);
                            }
                            if (propertyMutation.NewId != "-")
                            {
                                XAttribute newIdAttribute = new XAttribute("NewId", (propertyMutation.NewId) ?? "");
                                attributes.Add(newIdAttribute);
                            }

                            // A property whose values and ids were all dropped adds no element.
                            if (attributes.Count > 0)
                            {
                                XElement mutationElement = new XElement("Property");
                                mutationElement.Add(new XAttribute("Name", propertyMutation.PropertyName));
                                mutationElement.Add(attributes);

                                mutations.Add(mutationElement);
                            }
                        }
                        // Clearing stops the same changes from being logged again on the next
                        // call.
                        obj.PropertyMutations.Clear();
                    }

                    if (obj.CollectionMutations.Count > 0)
                    {
                        IEnumerable<CollectionMutation> collectionMutations = obj.CollectionMutations;
                        if (notPersistedObjectIds != null)
                            collectionMutations = collectionMutations.Where(cm => !notPersistedObjectIds.Contains(cm.BusinessObjectId));
                        foreach (MutationLogger.CollectionMutation collectionMutation in collectionMutations)
                        {
                            XElement mutationElement = new XElement("Collection",
                            new XAttribute("Name", collectionMutation.PropertyName),
                            new XAttribute("Action", collectionMutation.Action),
                            new XAttribute("BusinessObjectId", collectionMutation.BusinessObjectId),
                            new XAttribute("DisplayName", collectionMutation.DisplayName));

                            mutations.Add(mutationElement);
                        }

                        obj.CollectionMutations.Clear();
                    }

                    // An Update that produced no XML elements is skipped; other operations are
                    // logged even when the Properties element is empty.
                    if (operation != Operation.Update || mutations.Count != 0)
                    {
                        // Deleting an object that was never persisted is not logged.
                        if (notPersistedObjectIds == null || operation != Operation.Delete || !notPersistedObjectIds.Contains(objectId))
                        {
                            XElement mutationRoot = new XElement("Properties");
                            mutationRoot.Add(mutations);
                            // currentUser must be "UNKNOWN" or a Guid string; anything else makes
                            // new Guid throw.
                            Guid? currentUserId = (currentUser.Equals("UNKNOWN") ? (Guid?)null : new Guid(currentUser));
                            // For CharacteristicValue the display name comes from its Definition
                            // property via reflection, and is null if Definition is null. Every
                            // other type uses ToString().
                            string displayName = obj.GetType().Name == "CharacteristicValue" ? obj.GetType().GetProperty("Definition").GetValue(obj, null)?.ToString() : obj.ToString();
                            this.LogMutation(DateTime.Now, Settings.Default.CurrentCustomerName, httpContext, operation.ToString(), objectId, obj.GetType(), displayName, mutationRoot, sessionId ?? Guid.Empty, currentUserId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The session id must be valid Base64 or Convert.FromBase64String throws. The bytes are
        /// cut or zero-padded to 16, so a 24-character id decoding to 18 bytes keeps only its first
        /// 16 bytes.
        /// </summary>
        private Guid ConvertSessionIdToGuid(string sessionId)
        {
            byte[] bytes = Convert.FromBase64String(sessionId);
            Array.Resize(ref bytes, 16);
            return new Guid(bytes);
        }
    }
}
