/*
 * Provides the shared base for persisted records, covering identity, audit fields, change
 * tracking, mutation logging, deletion marking, reflection-based serialization and XML schema
 * lookup. Property setters call OnPropertyChanged, which moves the state from Unchanged to
 * Updated, stamps LastModifiedOn, registers the object in the session's changed list and, when
 * logging is enabled, records a PropertyMutation against the values in OriginalValueRecord.
 * Collection changes are recorded separately by OnCollectionChanged. While IsMaterializing is set,
 * all of this tracking is skipped. GetObjectData and the protected deserialization constructor
 * must agree on the "TypeName#FieldName" keys they use for every field in the inheritance chain.
 */
using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Security.Principal;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Windows;
using System.Text.RegularExpressions;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using static Welrero.CommunicationCentre.Core.EntityCore.Extensions.MutationLogger;
using System.Data;
using Welrero.CommunicationCentre.Foundation.Persistence;
using IMutationHolder = Welrero.CommunicationCentre.Core.EntityCore.Extensions.IMutationHolder;
using System.Collections.Generic;
using System.Reflection;

namespace Welrero.CommunicationCentre.Foundation
{
    /// <summary>
    /// Serves as a base class for all business entities.
    /// </summary>
    [Serializable]
    public abstract class BusinessObject : INotifyPropertyChanged, ISerializable, IEquatable<BusinessObject>, IMutationHolder
    {
        /// <summary>
        /// Holds at most one entry per property name, because OnPropertyChanged replaces an
        /// existing entry for the same property instead of adding a second one.
        /// </summary>
        private List<PropertyMutation> _propertyMutations = new List<PropertyMutation>();
        /// <summary>
        /// Only ever appended to, so one collection can collect several entries, including repeated
        /// ones for the same item.
        /// </summary>
        private List<CollectionMutation> _collectionMutations = new List<CollectionMutation>();
        private Guid _id;
        private string _description;
        private string _modifiedBy;
        private DateTime _lastModifiedOn;
        private string _createdBy;
        private DateTime _createdOn;
        private string _objectName;
        private Session _session;
        private bool _changed;
        private DateTime _updatedOn;
        private string _updatedBy;
        /// <summary>
        /// Holds the loaded values keyed by property name, which OnPropertyChanged reads as the old
        /// value of a monitored property.
        /// </summary>
        private BusinessObjectRecord _originalValueRecord;
        /// <summary>
        /// Each tuple holds a property name, a display text and a referenced object's Guid, so a
        /// Guid old value can be logged as readable text together with its id.
        /// </summary>
        private Collection<Tuple<string, string, Guid>> _originalPropertyValues = new Collection<Tuple<string, string, Guid>>();

        /// <summary>
        /// Starts as Unknown, and MarkForDeletion refuses objects that are still in this state.
        /// </summary>
        private BusinessObjectState _state = BusinessObjectState.Unknown;

        protected BusinessObject()
        {
            // A fresh random Guid makes each new instance unequal to every other under Equals,
            // because equality compares only ids.
            _id = Guid.NewGuid();
        }

        public List<PropertyMutation> PropertyMutations { get { return _propertyMutations; } }
        public List<CollectionMutation> CollectionMutations { get { return _collectionMutations; } }

        /// <summary>
        /// Filled from outside this class, and only read here while property mutations are being
        /// logged.
        /// </summary>
        internal Collection<Tuple<string, string, Guid>> OriginalPropertyValues { get { return _originalPropertyValues; } }

        #region Common properties

        /// <summary>
        /// Get or sets the unique identifier.
        /// </summary>
        public virtual Guid Id
        {
            get { return _id; }
            // GetHashCode is derived from _id, so changing Id after the object has been placed in
            // a hashed collection leaves it filed under its old hash.
            set { _id = value; }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                // The comparison uses the current culture, so only a real text change marks the
                // object as changed.
                if (!string.Equals(_description, value, StringComparison.CurrentCulture))
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Gets or sets the User Name of the user who last modified this instance.
        /// </summary>
        public string ModifiedBy
        {
            get { return _modifiedBy; }
            set
            {
                if (!Equals(_modifiedBy, value))
                {
                    _modifiedBy = value;
                    // Do not use the OnPropertyChanged function here to avoid reset of LastModifiedOn date.
                }
            }
        }

        /// <summary>
        /// Gets or sets the date when this instance was last modified.
        /// </summary>
        public DateTime LastModifiedOn
        {
            get { return _lastModifiedOn; }
            set
            {
                if (!DateTime.Equals(_lastModifiedOn, value))
                {
                    _lastModifiedOn = value;
                    OnPropertyChanged("LastModifiedOn");
                }
            }
        }

        /// <summary>
        /// Gets or sets the User Name of the user who created this instance.
        /// </summary>
        public string CreatedBy
        {
            // A null creator is reported as "UNKNOWN" and never as null, although the field itself
            // can stay null.
            get { return _createdBy ?? "UNKNOWN"; }
            set
            {
                if (!Equals(_createdBy, value))
                {
                    _createdBy = value;
                    // Do not use the OnPropertyChanged function here to avoid reset of LastModifiedOn date.
                }
            }
        }

        /// <summary>
        /// Gets or sets the date when this instance was created.
        /// </summary>
        public DateTime CreatedOn
        {
            get { return _createdOn; }
            set
            {
                if (!DateTime.Equals(_createdOn, value))
                {
                    _createdOn = value;
                    // "CreatedOn" is not in the exclusion list in OnPropertyChanged, so setting it
                    // also resets LastModifiedOn to the current local time.
                    OnPropertyChanged("CreatedOn");
                }
            }
        }

        /// <summary>
        /// Gets or sets the name to be used in audit trails.
        /// </summary>
        public string ObjectName
        {
            get { return _objectName; }
            set
            {
                if (!string.Equals(_objectName, value, StringComparison.CurrentCulture))
                {
                    _objectName = value;
                    OnPropertyChanged("ObjectName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the calling session context.
        /// </summary>
        public Session Session
        {
            get { return _session; }
            internal set { _session = value; }
        }

        /// <summary>
        /// Gets or sets the changed.
        /// </summary>
        /// <value>The changed.</value>
        public bool Changed
        {
            get { return _changed; }
            set { _changed = value; }
        }

        public DateTime UpdatedOn
        {
            get { return _updatedOn; }
            set
            {
                if (!DateTime.Equals(_updatedOn, value))
                {
                    _updatedOn = value;
                    OnPropertyChanged("UpdatedOn");
                }
            }
        }

        public string UpdatedBy
        {
            get { return _updatedBy; }
            set
            {
                if (!string.Equals(_updatedBy, value, StringComparison.CurrentCulture))
                {
                    _updatedBy = value;
                    OnPropertyChanged("UpdatedBy");
                }
            }
        }
        #endregion

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to the current <see cref="Object"/>.
        /// </summary>
        public override bool Equals(object obj)
        {
            // A null or non-BusinessObject argument becomes null after the cast, and the typed
            // overload returns false for it.
            return Equals(obj as BusinessObject);
        }

        /// <summary>
        /// Determines whether the specified <see cref="BusinessObject"/> is equal to the current <see cref="BusinessObject"/>.
        /// </summary>
        public bool Equals(BusinessObject other)
        {
            // Two instances are equal whenever their ids match, whatever values their other fields
            // hold.
            return (other != null) && (_id == other._id);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        /// <summary>
        /// Runs at the end of the deserialization constructor, so derived types can rebuild state
        /// that was not restored from the stream.
        /// </summary>
        protected internal virtual void Initialize()
        {
        }

        /// <summary>
        /// Excluded from XML serialization, but the reflection-based GetObjectData still writes the
        /// _state field.
        /// </summary>
        [XmlIgnore]
        public BusinessObjectState State { get { return _state; } set { _state = value; } }

        internal BusinessObjectRecord OriginalValueRecord { get { return _originalValueRecord; } set { _originalValueRecord = value; } }

        /// <summary>
        /// Marks the business object for deletion. If the object is new, it is not physically persisted.
        /// </summary>
        /// <exception cref="NotSupportedException">An instance of <see cref="BusinessObject"/> in an unknown state can not be marked for deletion.</exception>
        public virtual void MarkForDeletion()
        {
            // An Unknown object has never been loaded or inserted, so it cannot be marked.
            if (_state == BusinessObjectState.Unknown)
            {
                throw new NotSupportedException(Properties.Resources.CannotMarkForDeletion);
            }

            // For an object inserted in this session, pending property mutations are dropped and
            // its id is recorded as never persisted, so no change history is kept for a record
            // that never reached storage.
            if (Settings.Default.MutationLoggingEnabled && _state == BusinessObjectState.Inserted)
            {
                _propertyMutations.Clear();

                if (this.Session != null && !this.Session.NotPersistedObjectIds.Contains(this.Id))
                {
                    this.Session.NotPersistedObjectIds.Add(this.Id);
                }
            }

            // The state becomes Deleted from any other state, including Inserted.
            _state = BusinessObjectState.Deleted;
            if (this.Session != null && !this.Session.ChangedObjects.Contains(this))
            {
                this.Session.ChangedObjects.Add(this);
            }
        }

        /// <summary>
        /// Keeping the subscriber list out of the field-by-field serialization in GetObjectData
        /// means listeners are never written to the stream.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// While true, OnPropertyChanged and OnCollectionChanged return at once, so loading values
        /// does not count as a change.
        /// </summary>
        protected internal bool IsMaterializing { get; set; }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Materialization must not change the state, timestamps or mutation logs.
            if (IsMaterializing)
            {
                return;
            }

            // Inserted and Deleted are kept, so only an unchanged loaded object becomes Updated.
            if (_state == BusinessObjectState.Unchanged)
            {
                _state = BusinessObjectState.Updated;
            }

            // Changed is set for every tracked change, even when the state was Inserted or
            // Unknown.
            _changed = true;

            // These properties only need to be set at the end the actual persistence, hence, don't change last modified independently.
            if (!new[] { "LastModifiedOn", "ModifiedBy", "ObjectName", "UpdatedOn", "UpdatedBy" }.Contains(propertyName))
            {
                // The timestamp is skipped for the audit and timestamp properties themselves, so
                // setting LastModifiedOn does not overwrite the value just assigned.
                _lastModifiedOn = DateTime.Now;
            }

            // Registers the object once per session so the session knows to persist it; a
            // duplicate entry is prevented by the Contains check.
            if (this.Session != null && !this.Session.ChangedObjects.Contains(this))
            {
                this.Session.ChangedObjects.Add(this);
            }
            
            // Listeners are notified before the mutation is logged, so a handler runs even when
            // logging later finds nothing to record.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            
            // Logging needs the global setting, a session whose logger is not temporarily
            // disabled, an Inserted or Updated state and a monitored entry matching both the
            // runtime type name and the property name.
            if (Settings.Default.MutationLoggingEnabled)
            {
                if (this.Session != null && !this.Session.MutationLogger.TemporarilyDisabled)
                {
                    if (_state == BusinessObjectState.Inserted || _state == BusinessObjectState.Updated)
                    {
                        if (this.Session.MutationLogger.PropertiesToMonitor.Where(prop => prop.BusinessObject == GetType().Name).Where(prop => prop.Property == propertyName).Any())
                        {
                            var oldObjectIdStr = "-";
                            object oldValue = DBNull.Value;

                            // With no original record or a null original, the old value stays
                            // DBNull.Value and the old id stays "-".
                            if (OriginalValueRecord != null && OriginalValueRecord.ContainsKey(propertyName) && OriginalValueRecord[propertyName] != null)
                            {
                                oldValue = OriginalValueRecord[propertyName];

                                // A Guid original is treated as a reference to another object and
                                // is swapped for its display text when a tuple matches the
                                // property name and that Guid.
                                if (oldValue is Guid)
                                {
                                    var oldObjectId = (Guid)oldValue;
                                    // Example: the original is Guid g for "Owner" and the tuple
                                    // ("Owner", "Team A", g) exists, so the old value becomes
                                    // "Team A" and the old id string becomes g's text.
                                    var originalPropertyValueTuple = OriginalPropertyValues.FirstOrDefault(opv => opv.First.Equals(propertyName) && opv.Third.Equals(oldObjectId));
                                    if (originalPropertyValueTuple != null)
                                    {
                                        oldValue = originalPropertyValueTuple.Second;
                                        oldObjectIdStr = originalPropertyValueTuple.Third.ToString();
                                    }
                                }
                            }

                            var newObjectIdStr = "-"; object newValue;
                            // For this type and property, the whole object's ToString() is logged
                            // instead of the property value read by reflection.
                            if (GetType().Name == "CharacteristicValue" && propertyName == "ActualValue")
                            {
                                newValue = ToString();
                            }
                            else
                            {
                                // Reads the property by name through reflection, so the name
                                // passed to OnPropertyChanged must match a public property of the
                                // runtime type.
                                newValue = GetType().GetProperty(propertyName).GetValue(this, null);
                            }

                            // A referenced object is logged as its ToString() text with its Id
                            // kept separately, and an XmlDocument is logged as its OuterXml
                            // string, which keeps it comparable with the stored original.
                            if (newValue is BusinessObject)
                            {
                                newObjectIdStr = (newValue as BusinessObject).Id.ToString();
                                newValue = (newValue as BusinessObject).ToString();
                            }
                            else if (newValue is XmlDocument)
                            {
                                newValue = (newValue as XmlDocument).OuterXml;
                            }

                            // Values are compared with object.Equals, so an unchanged value or a
                            // change back to the original adds nothing, although an earlier entry
                            // for the property stays in place.
                            if (!oldValue.Equals(newValue))
                            {
                                // Any earlier entry for this property is removed before the new
                                // one is added, and the old value always comes from the original
                                // record, not from the earlier entry.
                                var propMutation = _propertyMutations.FirstOrDefault(pm => pm.PropertyName.Equals(propertyName));
                                if (propMutation.PropertyName != null)
                                {
                                    _propertyMutations.Remove(propMutation);
                                }

                                propMutation = new PropertyMutation(propertyName, oldValue, oldObjectIdStr, newValue, newObjectIdStr);

                                _propertyMutations.Add(propMutation);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records one CollectionMutation per notification whenever not materializing, independent
        /// of the logging setting, the session and the state.
        /// </summary>
        protected internal virtual void OnCollectionChanged(string propertyName, NotifyCollectionChangedEventArgs e)
        {
            if (IsMaterializing)
            {
                return;
            }

            // A notification without old or new items, such as a Reset, is ignored.
            if (e.OldItems == null && e.NewItems == null)
            {
                return;
            }

            BusinessObject item = null;
            // A set old index means Remove, Replace or Move, and then the first removed item is
            // logged; for Add (old index -1) the first new item is logged. Only the first item is
            // used when several change at once.
            if (e.OldStartingIndex != -1)
            {
                if (e.OldItems != null && e.OldItems.Count > 0)
                {
                    item = e.OldItems[0] as BusinessObject;
                }
            }
            else if (e.NewItems != null && e.NewItems.Count > 0)
            {
                item = e.NewItems[0] as BusinessObject;
            }

            
            // An item that is not a BusinessObject is logged with Guid.Empty and the text "-".
            var itemId = (item == null ? Guid.Empty : item.Id);

            string itemAsString = "-";
            if (item != null)
            {
                // Items of this type are described by the text of their Definition property, and a
                // null definition leaves "-".
                if (item.GetType().Name == "CharacteristicValue")
                {
                    var definition = item.GetType().GetProperty("Definition").GetValue(item, null);
                    if (definition != null)
                    {
                        itemAsString = definition.ToString();
                    }
                }
                else
                {
                    itemAsString = item.ToString();
                }
            }

            _collectionMutations.Add(new CollectionMutation(propertyName, e.Action, itemId, itemAsString));
        }

        /// <summary>
        /// Each field is written under "DeclaringTypeName#FieldName", for example
        /// "BusinessObject#_id", so fields of the same name declared at different levels do not
        /// collide.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            Type type = GetType();

            // Walks from the runtime type up through its base types and stops before object;
            // fields carrying NotSerialized are skipped.
            do
            {
                // Current types fields
                Array.ForEach(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), field =>
                {
                    // show only not marked as non serialized fields
                    if ((field.Attributes | FieldAttributes.NotSerialized) != field.Attributes)
                    {
                        // XML fields are stored as their OuterXml string and security identifiers
                        // as their SDDL string; both are stored as an empty string when null, and
                        // the constructor below treats an empty string as "leave unset".
                        if (typeof(IXPathNavigable).IsAssignableFrom(field.FieldType))
                        {
                            try
                            {
                                IXPathNavigable navigable = field.GetValue(this) as IXPathNavigable;
                                info.AddValue(string.Format(CultureInfo.InvariantCulture, "{0}#{1}", type.Name, field.Name), navigable == null ? String.Empty : navigable.CreateNavigator().OuterXml);
                            }
                            catch (TargetInvocationException ex)
                            {
                                // Errors from reading a field are rethrown as their inner
                                // exception when there is one, otherwise they are wrapped with the
                                // field name.
                                if (ex.InnerException != null)
                                {
                                    throw ex.InnerException;
                                }
                                else
                                {
                                    throw new BusinessObjectException(ex, Properties.Resources.CannotReadFieldValue, field.Name);
                                }
                            }
                        }
                        else if (typeof(SecurityIdentifier).IsAssignableFrom(field.FieldType))
                        {
                            try
                            {
                                SecurityIdentifier securityId = field.GetValue(this) as SecurityIdentifier;
                                info.AddValue(string.Format(CultureInfo.InvariantCulture, "{0}#{1}", type.Name, field.Name), securityId == null ? String.Empty : securityId.Value);
                            }
                            catch (TargetInvocationException ex)
                            {
                                if (ex.InnerException != null)
                                {
                                    throw ex.InnerException;
                                }
                                else
                                {
                                    throw new BusinessObjectException(ex, Properties.Resources.CannotReadFieldValue, field.Name);
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                // All other fields are stored as-is, so their own types must be
                                // serializable.
                                info.AddValue(string.Format(CultureInfo.InvariantCulture, "{0}#{1}", type.Name, field.Name), field.GetValue(this));
                            }
                            catch (TargetInvocationException ex)
                            {
                                if (ex.InnerException != null)
                                {
                                    throw ex.InnerException;
                                }
                                else
                                {
                                    throw new BusinessObjectException(ex, Properties.Resources.CannotReadFieldValue, field.Name);
                                }
                            }
                        }
                    }
                });

                // Move one level up in inheritance
                type = type.BaseType;
            }
            while (type != typeof(object));
        }

        /// <summary>
        /// Mirrors GetObjectData key for key, rebuilding XML fields from their text and SIDs from
        /// their SDDL strings. Field initializers have already run, so fields that are not restored
        /// keep those values.
        /// </summary>
        protected BusinessObject(SerializationInfo info, StreamingContext context)
        {
            Type type = GetType();

            do
            {
                // Current types fields
                Array.ForEach(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), field =>
                {
                    // A SerializationException, for example from a key missing in the stream, is
                    // swallowed, so that field keeps its initial value and the loop goes on.
                    try
                    {
                        if ((field.Attributes & FieldAttributes.NotSerialized) != FieldAttributes.NotSerialized)
                        {
                            if (typeof(IXPathNavigable).IsAssignableFrom(field.FieldType))
                            {
                                string xml = info.GetString(string.Format(CultureInfo.InvariantCulture, "{0}#{1}", type.Name, field.Name));

                                if (!String.IsNullOrEmpty(xml))
                                {
                                    // An existing XML instance in the field is reused, and the
                                    // stored text is appended to it through its navigator;
                                    // otherwise a new XmlDocument receives it.
                                    IXPathNavigable navigable = field.GetValue(this) as IXPathNavigable;

                                    if (navigable == null)
                                    {
                                        navigable = new XmlDocument();
                                    }

                                    // After trimming, whitespace-only text appends nothing, but
                                    // the empty document is still assigned.
                                    xml = xml.Trim();
                                    if (xml.Length > 0)
                                    {
                                        navigable.CreateNavigator().AppendChild(xml);
                                    }

                                    SetValue(field, navigable);
                                }
                            }
                            else if (typeof(SecurityIdentifier).IsAssignableFrom(field.FieldType))
                            {
                                // An empty string leaves the field null, which matches how
                                // GetObjectData writes a null identifier.
                                string securityId = info.GetString(string.Format(CultureInfo.InvariantCulture, "{0}#{1}", type.Name, field.Name));

                                if (!String.IsNullOrEmpty(securityId))
                                {
                                    SecurityIdentifier navigable = new SecurityIdentifier(securityId);
                                    SetValue(field, navigable);
                                }
                            }
                            else
                            {
                                SetValue(field, info.GetValue(string.Format(CultureInfo.InvariantCulture, "{0}#{1}", type.Name, field.Name), field.FieldType));
                            }
                        }
                    }
                    catch (SerializationException)
                    {
                    }
                });

                // Move one level up in inheritance
                type = type.BaseType;
            }
            while (type != typeof(object));

            // Called only after every level of fields has been restored.
            Initialize();
        }

        /// <summary>
        /// Swallows SerializationException, unwraps TargetInvocationException, and wraps every
        /// other failure with the field name.
        /// </summary>
        private void SetValue(FieldInfo field, object value)
        {
            try
            {
                field.SetValue(this, value);
            }
            catch (SerializationException)
            {
            }
            catch (TargetInvocationException ex)
            {
                throw new BusinessObjectException(ex.InnerException ?? ex, Welrero.CommunicationCentre.Foundation.Properties.Resources.CannotWriteFieldValue, field.Name);
            }
            catch (Exception ex)
            {
                throw new BusinessObjectException(ex, Welrero.CommunicationCentre.Foundation.Properties.Resources.CannotWriteFieldValue, field.Name);
            }
        }

        /// <summary>
        /// Gets the most actual schema for xml document restricted to specifying property.
        /// </summary>
        /// <param name="propertyName">Property which defines the search context.</param>
        public virtual XmlSchema GetActiveSchemaFor(string propertyName)
        {
            // Throws for a null name, an unknown member or a member whose type is not XmlNode, and
            // returns null when the member's value is null or no schema matches.
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }

            // Read member info
            MemberInfo memberInfo = TypeHelper.GetMemberInfo(GetType(), propertyName, false);
            if (memberInfo == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Welrero.CommunicationCentre.Foundation.Properties.Resources.NoSuchProperty, propertyName, GetType().FullName));
            }

            // Check if property is an XmlNode
            if (!typeof(XmlNode).IsAssignableFrom(TypeHelper.GetMemberType(memberInfo)))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Welrero.CommunicationCentre.Foundation.Properties.Resources.PropertyNotXmlNode, propertyName));
            }

            // Read value and ensure it is an XmlNode
            XmlNode node = TypeHelper.GetValue(memberInfo, this) as XmlNode;
            if (node == null)
            {
                return null;
            }

            // Read schemas for the property
            XmlSchemaSet schemas = Session.GetSchemasFor(GetType(), propertyName);

            // Pick first schema that is referenced in xmlns attribute
            foreach (Match match in Regex.Matches(node.InnerXml, "xmlns.*?=\"(?<namespace>.*?)\""))
            {
                // The regex takes every quoted xmlns value from the node's inner XML, for example
                // "urn:a" from xmlns:p="urn:a", in text order. The first namespace that has a
                // schema in the session's set returns that set's first schema for it.
                foreach (Capture capture in match.Groups["namespace"].Captures)
                {
                    foreach (XmlSchema schema in schemas.Schemas(capture.Value))
                    {
                        return schema;
                    }
                }
            }

            // Reached when the XML declares no namespace or none of its namespaces has a schema in
            // the set.
            return null;
        }

        /// <summary>
        /// Equal objects therefore produce the same text, which is also used as the logged text of
        /// referenced objects.
        /// </summary>
        public override string ToString()
        {
            return Id.ToString();
        }

        /// <summary>
        /// Lifecycle hooks with empty bodies for derived types; the Cancel property of the passed
        /// arguments lets a derived type signal cancellation.
        /// </summary>
        protected internal virtual void OnMaterializing(CancelEventArgs args) { }
        protected internal virtual void OnMaterialized() { }

        protected internal virtual void OnInserting(CancelEventArgs args) { }
        protected internal virtual void OnInserted() { }

        protected internal virtual void OnDeleting(CancelEventArgs args) { }
        protected internal virtual void OnDeleted() { }

        protected internal virtual void OnUpdating(CancelEventArgs args) { }
        protected internal virtual void OnUpdated() { }

        public delegate void DeletingEventHandler(object sender, DeletingEventArgs e);

        [field: NonSerialized]
        public virtual event DeletingEventHandler Deleted;

        public bool HasDeletingEventHandler()
        {
            return Deleted != null;
        }

        /// <summary>
        /// Exposes the subscribed delegate so code outside this class can invoke it, and returns
        /// null when nothing is subscribed.
        /// </summary>
        public DeletingEventHandler GetDeletingEventHandler()
        {
            if (HasDeletingEventHandler())
            {
                return Deleted;
            }
            return null;
        }

        public void Delete(bool persistObject)
        {
            // Forwards to the DeleteOptions overload, persisting the object only when asked to.
            DeleteOptions deleteOptions = new DeleteOptions(persistObject, 0, Guid.Empty, false);

            this.Delete(deleteOptions);
        }

        public virtual void Delete(DeleteOptions deleteOptions)
        {
            // Marking runs first, so an Unknown object throws before anything is persisted; with
            // PersistObject set, the session then writes the object at once.
            MarkForDeletion();

            if (deleteOptions.PersistObject)
                Session.UpdateObjectOnly(this);
        }
        public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);

        [field: NonSerialized]
        public event ProgressEventHandler Progressed;

        public bool HasProgressEventhandler()
        {
            return Progressed != null;
        }

        /// <summary>
        /// Returns null when nothing is subscribed, so callers must check before invoking.
        /// </summary>
        public ProgressEventHandler GetProgressEventhandler()
        {
            if (HasProgressEventhandler())
            {
                return Progressed;
            }
            return null;
        }
    }
}
