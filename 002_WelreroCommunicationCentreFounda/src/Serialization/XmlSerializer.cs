/*
 * Converts business objects into an XML document under a BusinessObjects root and rebuilds objects
 * from such a document. The public Serialize overloads build the document and hand each starting
 * object to the private recursive Serialize. That method walks the entity's mapped members,
 * writing plain members as text and relational members either as idref elements with the target
 * written as a top-level sibling, or as elements nested inside the member. A visitedIds dictionary
 * shared by the whole walk records the smallest depth at which each object was expanded, so shared
 * objects are written once and expanded again only when reached at a smaller depth. Deserialize
 * reads only the reference form: it starts from the first child of the root, fetches or creates
 * each object in a Session, fills its columns and follows idref paths for every relationship, with
 * a per-type set of ids to stop cycles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Foundation.Persistence;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
using Welrero.CommunicationCentre.Foundation.Properties;
using Welrero.CommunicationCentre.Foundation.Query;
using Expression = Welrero.CommunicationCentre.Foundation.Query.Expression;

namespace Welrero.CommunicationCentre.Foundation.Serialization
{
    /// <summary>
    /// Provides the ability to serialize and deserialize
    /// <see cref="BusinessObject"/> instances and object graphs to and from XML.
    /// </summary>
    public sealed class XmlSerializer
    {
        /// <summary>
        /// The private constructor prevents instances; every member is static.
        /// </summary>
        private XmlSerializer() { }

        /// <summary>
        /// Serializes a <see cref="BusinessObject"/>.
        /// </summary>
        /// <param name="businessObject">The <see cref="BusinessObject"/> instance to serialize.</param>
        /// <param name="useReferences">
        /// A <see cref="Boolean"/> indicating whether references should
        /// be used during serialization or nested elements should be used.
        /// </param>
        /// <param name="maxDepth">
        /// An <see cref="Int32"/> defining the max depth to serialize.
        /// </param>
        /// <returns>
        /// <see cref="IXPathNavigable"/> interface providing the serialized representation of the <see cref="businessObject"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException"><i>businessObject</i> cannot be null.</exception>
        public static IXPathNavigable Serialize(BusinessObject businessObject, bool useReferences, int maxDepth)
        {
            // Delegates with lazyLoadMembers set to true, so relationships held in value holders
            // are loaded while serializing.
            return Serialize(businessObject, useReferences, maxDepth, true);
        }

        /// <summary>
        /// Serializes a <see cref="BusinessObject"/>.
        /// </summary>
        /// <param name="businessObject">The <see cref="BusinessObject"/> instance to serialize.</param>
        /// <param name="useReferences">
        /// A <see cref="Boolean"/> indicating whether references should
        /// be used during serialization or nested elements should be used.
        /// </param>
        /// <param name="maxDepth">
        /// An <see cref="Int32"/> defining the max depth to serialize.
        /// </param>
        /// <param name="lazyLoadMembers">
        /// A <see cref="Boolean"/> indicating whether or not to lazy load members during serialization.
        /// </param>
        /// <returns>
        /// <see cref="IXPathNavigable"/> interface providing the serialized representation of the <see cref="businessObject"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException"><i>businessObject</i> cannot be null.</exception>
        public static IXPathNavigable Serialize(BusinessObject businessObject, bool useReferences, int maxDepth, bool lazyLoadMembers)
        {
            // The argument is checked before any document is built.
            if (businessObject == null)
            {
                throw new ArgumentNullException("businessObject");
            }

            // The declaration becomes ChildNodes[0] and the BusinessObjects root becomes
            // ChildNodes[1]; the recursive helpers reach the root through that index, so nothing
            // may be inserted before it.
            XmlDocument xdoc = new XmlDocument();
            xdoc.AppendChild(xdoc.CreateXmlDeclaration("1.0", "utf-8", null));
            xdoc.AppendChild(xdoc.CreateElement("BusinessObjects"));
            // With maxDepth of zero or less, nothing is written, the lookup below finds no
            // element, and only the empty root with its date attribute is returned.
            if (maxDepth > 0)
            {
                Dictionary<Guid, int> visitedIds = new Dictionary<Guid, int>();
                // The root object is recorded at maxDepth + 1, which is above any depth a
                // reference path can reach. If a cycle leads back to it, it is expanded again into
                // its existing element. For example, with maxDepth 2 it is recorded as 3; when
                // reached at depth 1, 3 > 1, so it is updated to 1 and its relations are walked
                // again.
                visitedIds.Add(businessObject.Id, maxDepth + 1);
                // A new Session is created only to supply the mapping schema. The object goes
                // straight under the root at depth 0, with no existing element.
                Serialize(new Session().Schema, businessObject, xdoc, xdoc.ChildNodes[1], null, visitedIds, useReferences, 0, maxDepth, lazyLoadMembers);
            }

            // In both modes the starting object is written directly under the root, so this path
            // finds it. It is flagged isQueryResult with the text of true.ToString().
            XmlElement resultElement = xdoc.SelectSingleNode(String.Format(CultureInfo.InvariantCulture, "/BusinessObjects/*[@id = '{0}']", businessObject.Id)) as XmlElement;
            if (resultElement != null)
            {
                XmlAttribute xa = xdoc.CreateAttribute("isQueryResult");
                xa.Value = true.ToString();
                resultElement.Attributes.Append(xa);
            }

            //add attribute record when objects were serialized
            XmlElement root = xdoc.SelectSingleNode("/BusinessObjects") as XmlElement;
            if (root != null)
            {
                XmlAttribute xa = xdoc.CreateAttribute("serializationDate");
                // The timestamp is written in UTC as year-month-day hours:minutes in invariant
                // culture, so it does not vary with the machine's locale.
                xa.Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                root.Attributes.Append(xa);
            }

            // XmlDocument implements IXPathNavigable, so the document itself is returned.
            return xdoc;
        }

        /// <summary>
        /// Serializes an <see cref="IEnumerable"/> instance.
        /// </summary>
        /// <param name="businessObjects">The <see cref="IEnumerable"/> instance to serialize.</param>
        /// <param name="useReferences">
        /// A <see cref="Boolean"/> indicating whether references should
        /// be used during serialization or nested elements should be used.
        /// </param>
        /// <param name="maxDepth">
        /// An <see cref="Int32"/> defining the max depth to serialize.
        /// </param>
        /// <returns>
        /// <see cref="IXPathNavigable"/> interface providing the serialized representation of
        /// the <see cref="BusinessObject"/> instances of the <see cref="IEnumerable"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException"><i>businessObjects</i> cannot be null.</exception>
        public static IXPathNavigable Serialize(IEnumerable businessObjects, bool useReferences, int maxDepth)
        {
            // Delegates with lazyLoadMembers set to true, like the single-object overload.
            return Serialize(businessObjects, useReferences, maxDepth, true);
        }

        /// <summary>
        /// Serializes an <see cref="IEnumerable"/> instance.
        /// </summary>
        /// <param name="businessObjects">The <see cref="IEnumerable"/> instance to serialize.</param>
        /// <param name="useReferences">
        /// A <see cref="Boolean"/> indicating whether references should
        /// be used during serialization or nested elements should be used.
        /// </param>
        /// <param name="maxDepth">
        /// An <see cref="Int32"/> defining the max depth to serialize.
        /// </param>
        /// <param name="lazyLoadMembers">
        /// A <see cref="Boolean"/> indicating whether or not to lazy load members during serialization. 
        /// </param>
        /// <returns>
        /// <see cref="IXPathNavigable"/> interface providing the serialized representation of
        /// the <see cref="BusinessObject"/> instances of the <see cref="IEnumerable"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException"><i>businessObjects</i> cannot be null.</exception>
        public static IXPathNavigable Serialize(IEnumerable businessObjects, bool useReferences, int maxDepth, bool lazyLoadMembers)
        {
            if (businessObjects == null)
            {
                throw new ArgumentNullException("businessObjects");
            }

            // The enumeration is walked only once, inside the maxDepth check below.
            IEnumerator iterator = businessObjects.GetEnumerator();
            XmlDocument xdoc = new XmlDocument();
            xdoc.AppendChild(xdoc.CreateXmlDeclaration("1.0", "utf-8", null));
            xdoc.AppendChild(xdoc.CreateElement("BusinessObjects"));
            // One visitedIds dictionary is shared by all items, so an object reached from several
            // items is expanded only once, unless a shallower path re-expands it.
            Dictionary<Guid, int> visitedIds = new Dictionary<Guid, int>();

            // The schema is read once from a fresh Session and reused for every item.
            MappingSchema schema = new Session().Schema;

            if (maxDepth > 0)
            {
                while (iterator.MoveNext())
                {
                    // Null items are skipped. A non-BusinessObject item throws after the earlier
                    // items were already written, so no document is returned.
                    if (iterator.Current != null)
                    {
                        if (!(iterator.Current is BusinessObject))
                        {
                            throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.XmlSerializerNoBusinessObject, iterator.Current.GetType().FullName));
                        }

                        BusinessObject businessObject = iterator.Current as BusinessObject;
                        // On first sight, an item is recorded at depth 0, so later reference
                        // paths, which are always at depth 1 or more, never expand it again.
                        if (!visitedIds.ContainsKey(businessObject.Id))
                        {
                            visitedIds.Add(businessObject.Id, 0);
                            Serialize(schema, businessObject, xdoc, xdoc.ChildNodes[1], null, visitedIds, useReferences, 0, maxDepth, lazyLoadMembers);
                        }
                        else
                        {
                            // The item was already written, for example as a related object of an
                            // earlier item. Resetting it to depth 0 and expanding it into its
                            // top-level element gives its own relations the full depth. If no
                            // top-level element with this id exists, as when it was only nested,
                            // matchingElement is null and a new top-level element is created.
                            visitedIds[businessObject.Id] = 0;
                            XmlElement matchingElement = xdoc.SelectSingleNode("/BusinessObjects/*[@id = '" + businessObject.Id.ToString() + "']") as XmlElement;
                            Serialize(schema, businessObject, xdoc, xdoc.ChildNodes[1], matchingElement, visitedIds, useReferences, 0, maxDepth, lazyLoadMembers);
                        }

                        // The element has its id attribute, so the attribute count is at least
                        // one. In practice, the flag is added only when isQueryResult is missing,
                        // so an item listed twice is flagged once.
                        XmlElement resultElement = xdoc.SelectSingleNode(String.Format(CultureInfo.InvariantCulture, "/BusinessObjects/*[@id = '{0}']", businessObject.Id)) as XmlElement;
                        if ((resultElement != null && resultElement.Attributes.Count == 0) || resultElement.Attributes["isQueryResult"] == null)
                        {
                            XmlAttribute xa = xdoc.CreateAttribute("isQueryResult");
                            xa.Value = true.ToString();
                            resultElement.Attributes.Append(xa);
                        }
                    }
                }
            }

            //add attribute record when objects were serialized
            XmlElement root = xdoc.SelectSingleNode("/BusinessObjects") as XmlElement;
            if (root != null)
            {
                XmlAttribute xa = xdoc.CreateAttribute("serializationDate");
                // The timestamp uses the same invariant UTC minute format as the other overloads.
                xa.Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                root.Attributes.Append(xa);
            }

            return xdoc;
        }

        /// <summary>
        /// Serializes an <see cref="Expression"/> instance.
        /// </summary>
        /// <param name="expression">The <see cref="Expression"/> instance to serialize.</param>
        /// <param name="useReferences">
        /// A <see cref="Boolean"/> indicating whether references should
        /// be used during serialization or nested elements should be used.
        /// </param>
        /// <param name="maxDepth">
        /// An <see cref="Int32"/> defining the max depth to serialize.
        /// </param>
        /// <returns>
        /// <see cref="IXPathNavigable"/> interface providing the serialized representation of
        /// the <see cref="Expression"/> passed as parameter.
        /// </returns>
        /// <exception cref="ArgumentNullException"><i>expression</i> cannot be null.</exception>
        /// <exception cref="ArgumentException">The passed <see cref="Expression"/> is unbound to a <see cref="Session"/>.</exception>
        public static IXPathNavigable Serialize(Expression expression, bool useReferences, int maxDepth)
        {
            // The expression must be bound to a session and a query type through its builder,
            // because both the fetch and the schema come from there.
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            if (expression.Builder.Session == null)
            {
                throw new ArgumentException(Resources.XmlSerializerExpressionInvalid, "expression");
            }

            if (expression.Builder.QueryType == null)
            {
                throw new ArgumentException(Resources.XmlSerializerExpressionInvalid, "expression");
            }

            // The query runs before maxDepth is checked, so it executes even when nothing will be
            // written.
            Collection<BusinessObject> collection = expression.Builder.Session.FetchAll(expression.Builder.QueryType, expression);
            XmlDocument xdoc = new XmlDocument();
            xdoc.AppendChild(xdoc.CreateXmlDeclaration("1.0", "utf-8", null));
            xdoc.AppendChild(xdoc.CreateElement("BusinessObjects"));
            Dictionary<Guid, int> visitedIds = new Dictionary<Guid, int>();

            if (maxDepth > 0)
            {
                // The same first-sight versus re-expand logic as in the enumerable overload
                // applies, but the schema comes from the expression's session and lazy loading is
                // always on.
                foreach (BusinessObject obj in collection)
                {
                    if (obj != null)
                    {
                        if (!visitedIds.ContainsKey(obj.Id))
                        {
                            visitedIds.Add(obj.Id, 0);
                            Serialize(expression.Builder.Session.Schema, obj, xdoc, xdoc.ChildNodes[1], null, visitedIds, useReferences, 0, maxDepth, true);
                        }
                        else
                        {
                            // This item was already written through a relationship of an earlier
                            // result, so it is reset to depth 0 and expanded into its top-level
                            // element if one exists.
                            visitedIds[obj.Id] = 0;
                            XmlElement matchingElement = xdoc.SelectSingleNode("/BusinessObjects/*[@id = '" + obj.Id.ToString() + "']") as XmlElement;
                            Serialize(expression.Builder.Session.Schema, obj, xdoc, xdoc.ChildNodes[1], matchingElement, visitedIds, useReferences, 0, maxDepth, true);
                        }

                        XmlElement resultElement = xdoc.SelectSingleNode(String.Format(CultureInfo.InvariantCulture, "/BusinessObjects/*[@id = '{0}']", obj.Id)) as XmlElement;
                        if (resultElement != null)
                        {
                            XmlAttribute xa = xdoc.CreateAttribute("isQueryResult");
                            xa.Value = true.ToString();
                            // Append on XmlAttributeCollection replaces an attribute of the same
                            // name, so an object returned twice still carries a single
                            // isQueryResult.
                            resultElement.Attributes.Append(xa);
                        }
                    }
                }
            }

            //add attribute record when objects were serialized
            XmlElement root = xdoc.SelectSingleNode("/BusinessObjects") as XmlElement;
            if (root != null)
            {
                XmlAttribute xa = xdoc.CreateAttribute("serializationDate");
                xa.Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                root.Attributes.Append(xa);
            }

            return xdoc;
        }

        /// <summary>
        /// Writes one object as an element named after its runtime type, either appended under
        /// parentNode or filled into existingElement when it is expanded again. For each mapped
        /// member it writes text or related objects, passing depth, visitedIds and the mode down to
        /// the helpers, which recurse back into this method.
        /// </summary>
        private static void Serialize(MappingSchema schema, BusinessObject businessObject, XmlDocument xdoc, XmlNode parentNode, XmlElement existingElement, Dictionary<Guid, int> visitedIds, bool useReferences, int depth, int maxDepth, bool lazyLoadMembers)
        {
            // The mapping is looked up by the runtime type, so proxies or subclasses must be
            // mapped themselves; an unmapped type throws NotSupportedException.
            var entity = schema.EntitySchema.GetEntityForType(businessObject.GetType());
            if (entity == null)
            {
                throw new NotSupportedException(String.Format(CultureInfo.CurrentCulture, Resources.NoEntityForType, businessObject.GetType().FullName));
            }

            // The element name is the short CLR type name. Deserialization resolves it back
            // through FindEntity on the element's local name.
            XmlElement objectElement = existingElement ?? xdoc.CreateElement(businessObject.GetType().Name);
            // Only a new element gets an id attribute; a reused element already carries one.
            if (existingElement == null)
            {
                parentNode.AppendChild(objectElement);

                //set the id attribute to this node
                XmlAttribute xa = xdoc.CreateAttribute("id");
                xa.Value = businessObject.Id.ToString();
                objectElement.Attributes.Append(xa);
            }

            foreach (Member member in entity.AllMembers)
            {
                // Hidden members are never written. The member aliased Id is skipped because the
                // identity travels in the id attribute.
                if (member.IsHidden || member.Alias == "Id")
                {
                    continue;
                }

                bool newNode = false;

                //check whether this element exists or not
                XmlElement memberElement = objectElement.SelectSingleNode(member.Alias ?? member.Name) as XmlElement;
                if (memberElement == null)
                {
                    memberElement = xdoc.CreateElement(member.Alias ?? member.Name);
                    objectElement.AppendChild(memberElement);
                    newNode = true;
                }

                object value = member.MemberInfo.GetValue(businessObject);
                if (!member.IsRelational)
                {
                    // Plain values are written only into a freshly created member element, so
                    // re-expanding an object never writes them twice. A null value leaves an empty
                    // element, which DeserializePropertyValues skips.
                    if (newNode && value != null)
                    {
                        SerializePropertyValue(value, xdoc, memberElement, schema, member, depth, maxDepth, visitedIds, lazyLoadMembers, useReferences);
                    }

                    continue;
                }

                // Value holders are unwrapped through Value when lazyLoadMembers is set, otherwise
                // through UnderlyingValue. If the result is null, the member element stays empty.
                IValueHolder valueHolder = value as IValueHolder;
                if (valueHolder != null)
                {
                    value = lazyLoadMembers ? valueHolder.Value : valueHolder.UnderlyingValue;
                }

                if (value != null)
                {
                    BusinessObject relatedObject = value as BusinessObject;
                    // A member is treated as a collection when it is many-to-many, the parent side
                    // of one-to-many, or the non-parent side of many-to-one. Such a value must be
                    // IEnumerable, or XmlSerializationException is thrown.
                    if (member.EntityRelationship.EntityRelationshipType == EntityRelationshipType.ManyToMany ||
                        (member.IsParentSide && member.EntityRelationship.EntityRelationshipType == EntityRelationshipType.OneToMany) || (!member.IsParentSide && member.EntityRelationship.EntityRelationshipType == EntityRelationshipType.ManyToOne))
                    {
                        IEnumerable values = value as IEnumerable;
                        if (!(value is IEnumerable))
                        {
                            throw new XmlSerializationException(String.Format(CultureInfo.CurrentCulture, Resources.XmlSerializerValueNotEnumerable, value, entity.EntityType.FullName, member.Name));
                        }

                        IEnumerator iterator = values.GetEnumerator();
                        while (iterator.MoveNext())
                        {
                            // Items that are not BusinessObject become null, and both helpers
                            // ignore null.
                            relatedObject = iterator.Current as BusinessObject;
                            if (useReferences)
                            {
                                SerializeRelatedObjectUsingXPointer(memberElement, schema, relatedObject, xdoc, visitedIds, depth, maxDepth, lazyLoadMembers);
                            }
                            else
                            {
                                SerializeRelatedObjectNested(memberElement, schema, relatedObject, xdoc, visitedIds, depth, maxDepth, lazyLoadMembers);
                            }
                        }
                    }
                    else
                    {
                        // This is a single-valued relation. relatedObject is null when the value
                        // is not a BusinessObject, and then nothing is written under the member
                        // element.
                        if (useReferences)
                        {
                            SerializeRelatedObjectUsingXPointer(memberElement, schema, relatedObject, xdoc, visitedIds, depth, maxDepth, lazyLoadMembers);
                        }
                        else
                        {
                            SerializeRelatedObjectNested(memberElement, schema, relatedObject, xdoc, visitedIds, depth, maxDepth, lazyLoadMembers);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks a text form for a non-relational value, in this order: embedded XmlDocument,
        /// non-minimum DateTime, then TypeConverter-based conversions, with BinaryFormatter Base64
        /// or ToString when no converter is returned. A value that fits no branch leaves the member
        /// element empty.
        /// </summary>
        private static void SerializePropertyValue(object value, XmlDocument xdoc, XmlElement memberElement, MappingSchema schema, Member member, int depth, int maxDepth, Dictionary<Guid, int> visitedIds, bool lazyLoadMembers, bool useReferences)
        {
            XmlDocument innerXmlDoc = value as XmlDocument;
            if (innerXmlDoc != null)
            {
                // A member is an XML document. Append its first child (not the declaration)
                if (innerXmlDoc.FirstChild != null)
                {
                    // The declaration cannot be imported as element content, so the node after it,
                    // usually the document element, is imported instead.
                    XmlNode nodeToImport = innerXmlDoc.FirstChild;
                    if (nodeToImport.NodeType == XmlNodeType.XmlDeclaration)
                    {
                        nodeToImport = nodeToImport.NextSibling;
                    }

                    if (nodeToImport != null)
                    {
                        // The node belongs to another document, so it must be imported into xdoc
                        // before it can be appended.
                        nodeToImport = xdoc.ImportNode(nodeToImport, true);
                        memberElement.AppendChild(nodeToImport);
                    }
                }
            }
            else if (value is DateTime && ((DateTime)value) != DateTime.MinValue)
            {
                // Add the datetime. If the value in the member is set to convert to local time, we need
                // To convert the xml back to UTC.
                memberElement.AppendChild(xdoc.CreateTextNode((member.ConvertToLocalTime ? ((DateTime)value).ToUniversalTime() : ((DateTime)value)).ToString(@"u", CultureInfo.InvariantCulture)));
            }
            else
            {
                // The converter is chosen for the runtime instance, so a value's own TypeConverter
                // attribute decides its text form.
                TypeConverter converter = TypeDescriptor.GetConverter(value);
                if (converter == null)
                {
                    if (value.GetType().IsSerializable)
                    {
                        // The value's serializable graph is written through BinaryFormatter and
                        // stored as Base64 text.
                        BinaryFormatter formatter = new BinaryFormatter();

                        using (MemoryStream memory = new MemoryStream())
                        {
                            formatter.Serialize(memory, value);
                            string serializedValue = Convert.ToBase64String(memory.ToArray());
                            memberElement.AppendChild(xdoc.CreateTextNode(serializedValue));
                        }
                    }
                    else
                    {
                        //string or other primitive datatype
                        memberElement.AppendChild(xdoc.CreateTextNode(value.ToString()));
                    }
                }
                else if (converter.CanConvertTo(typeof(string)) && converter.CanConvertFrom(typeof(string)))
                {
                    //convert to a string using the converter
                    memberElement.AppendChild(xdoc.CreateTextNode(converter.ConvertToInvariantString(value)));
                }
                else if (converter.CanConvertTo(typeof(byte[])) && converter.CanConvertFrom(typeof(byte[])))
                {
                    // A converter that can round-trip byte arrays has its bytes stored as Base64
                    // text.
                    string base64 = Convert.ToBase64String((byte[])converter.ConvertTo(value, typeof(byte[])));
                    memberElement.AppendChild(xdoc.CreateTextNode(base64));
                }
                else if (typeof(IEnumerable).IsAssignableFrom(value.GetType()))
                {
                    // A collection without a suitable converter is treated as a set of related
                    // business objects.
                    SerializeIEnumerableValue(value, xdoc, memberElement, schema, depth, maxDepth, visitedIds, lazyLoadMembers, useReferences);
                }
            }
        }

        /// <summary>
        /// Finds each IEnumerable&lt;T&gt; interface on the value where T derives from
        /// BusinessObject, and enumerates through the method that implements that interface's
        /// GetEnumerator. This works even for explicit implementations. One idsProcessed list spans
        /// all matching interfaces, so an object exposed by two of them is written once.
        /// </summary>
        private static void SerializeIEnumerableValue(object value, XmlDocument xdoc, XmlElement memberElement, MappingSchema schema, int depth, int maxDepth, Dictionary<Guid, int> visitedIds, bool lazyLoadMembers, bool useReferences)
        {
            // A member is some sort of IEnumerable<BusinessObject> collection, or some derivative.
            Collection<Guid> idsProcessed = new Collection<Guid>();
            // This yields the open generic IEnumerable<> definition used to match the closed
            // interfaces below.
            Type enumerableType = typeof(IEnumerable<BusinessObject>).GetGenericTypeDefinition();
            foreach (Type t in value.GetType().GetInterfaces())
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == enumerableType)
                {
                    Type[] genericArguments = t.GetGenericArguments();
                    if (genericArguments.Length == 1 && typeof(BusinessObject).IsAssignableFrom(genericArguments[0]))
                    {
                        InterfaceMapping interfaceMapping = value.GetType().GetInterfaceMap(t);
                        // The InterfaceMethods and TargetMethods arrays of an interface map are
                        // parallel, so this index selects the implementing method.
                        int methodIndex = Array.FindIndex<MethodInfo>(interfaceMapping.InterfaceMethods, candidate => string.Equals(candidate.Name, @"GetEnumerator", StringComparison.OrdinalIgnoreCase));

                        IEnumerator iterator = (IEnumerator)interfaceMapping.TargetMethods[methodIndex].Invoke(value, null);
                        while (iterator.MoveNext())
                        {
                            BusinessObject relatedObject = iterator.Current as BusinessObject;
                            if (relatedObject != null)
                            {
                                // Duplicates inside the same collection are dropped by id before
                                // any element is written.
                                if (!idsProcessed.Contains(relatedObject.Id))
                                {
                                    idsProcessed.Add(relatedObject.Id);
                                    if (useReferences)
                                    {
                                        SerializeRelatedObjectUsingXPointer(memberElement, schema, relatedObject, xdoc, visitedIds, depth, maxDepth, lazyLoadMembers);
                                    }
                                    else
                                    {
                                        SerializeRelatedObjectNested(memberElement, schema, relatedObject, xdoc, visitedIds, depth, maxDepth, lazyLoadMembers);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The post-increment compares the incoming depth, then uses depth + 1 for the related
        /// object. With maxDepth 2, depth 0 and 1 write a reference, while depth 2 writes nothing,
        /// not even the idref.
        /// </summary>
        private static void SerializeRelatedObjectUsingXPointer(XmlElement memberElement, MappingSchema schema, BusinessObject relatedObject, XmlDocument xdoc, Dictionary<Guid, int> visitedIds, int depth, int maxDepth, bool lazyLoadMembers)
        {
            if (relatedObject != null && depth++ < maxDepth)
            {
                // Only one idref per related id is kept under a given member element, even when
                // the member is walked again during re-expansion.
                if (memberElement.SelectSingleNode("*[@idref = '" + relatedObject.Id.ToString() + "']") == null)
                {
                    string objectType = relatedObject.GetType().Name;
                    XmlElement relatedObjectRef = xdoc.CreateElement(objectType);
                    XmlAttribute reference = xdoc.CreateAttribute("idref");
                    reference.Value = relatedObject.Id.ToString();
                    relatedObjectRef.Attributes.Append(reference);
                    memberElement.AppendChild(relatedObjectRef);
                }

                // detect shared objects
                if (!visitedIds.ContainsKey(relatedObject.Id))
                {
                    visitedIds.Add(relatedObject.Id, depth);
                    Serialize(schema, relatedObject, xdoc, xdoc.ChildNodes[1], null, visitedIds, true, depth, maxDepth, lazyLoadMembers);
                }
                else if (visitedIds[relatedObject.Id] > depth)
                {
                    //visit this object, so we can replace an existing reference by nested objects: removing redundancy and clarifying diff process
                    visitedIds[relatedObject.Id] = depth;
                    // The whole document is searched by id to find the element written on the
                    // earlier, deeper visit.
                    XmlElement matchingElement = xdoc.SelectSingleNode("//*[@id = '" + relatedObject.Id.ToString() + "']") as XmlElement;
                    Serialize(schema, relatedObject, xdoc, xdoc.ChildNodes[1], matchingElement, visitedIds, true, depth, maxDepth, lazyLoadMembers);
                }
            }
        }

        /// <summary>
        /// Writes the related object as a child of the member element with references off.
        /// visitedIds is passed along but not consulted on this path, so an object reached by
        /// several paths is written once per path and cycles end only at maxDepth.
        /// </summary>
        private static void SerializeRelatedObjectNested(XmlElement memberElement, MappingSchema schema, BusinessObject relatedObject, XmlDocument xdoc, Dictionary<Guid, int> visitedIds, int depth, int maxDepth, bool lazyLoadMembers)
        {
            if (relatedObject != null)
            {
                // The same post-increment rule as the reference path applies: nothing is written
                // once the incoming depth reaches maxDepth.
                if (depth++ < maxDepth)
                {
                    Serialize(schema, relatedObject, xdoc, memberElement, null, visitedIds, false, depth, maxDepth, lazyLoadMembers);
                }
            }
        }

        /// <summary>
        /// Deserializes an object.
        /// </summary>
        /// <returns>A deserialized <see cref="BusinessObject"/>.</returns>
        /// <param name="serializedObject">A serialized object..</param>
        /// <param name="useReferences">True to use reference (XPointer), else False.</param>
        /// <exception cref="ArgumentNullException"><i>serializedObject</i> cannot be null.</exception>
        public static BusinessObject Deserialize(IXPathNavigable serializedObject, bool useReferences)
        {
            // A null session makes the main overload create a new Session.
            return Deserialize(null, serializedObject, useReferences);
        }

        /// <summary>
        /// Deserializes an object.
        /// </summary>
        /// <param name="session">A session.</param>
        /// <param name="serializedObjects">A serialized object.</param>
        /// <param name="useReferences">True to use reference (XPointer), else False.</param>
        /// <returns>A deserialized <see cref="BusinessObject"/>.</returns>
        /// <exception cref="ArgumentNullException"><i>serializedObjects</i> cannot be null.</exception>
        public static BusinessObject Deserialize(Session session, IXPathNavigable serializedObjects, bool useReferences)
        {
            // A missing session is replaced by a new one before the argument checks, so every
            // object is created or fetched in that session.
            if (session == null)
            {
                session = new Session();
            }

            if (serializedObjects == null)
            {
                throw new ArgumentNullException("serializedObjects");
            }

            // Only the reference form can be read; documents serialized with nested elements are
            // rejected.
            if (!useReferences)
            {
                throw new NotSupportedException("Must use XPointer");
            }

            XPathNavigator rootNavigator = serializedObjects.CreateNavigator();
            // The first child node of the root is taken as the object to return. Other top-level
            // objects are read only when a relationship points to them, and the isQueryResult flag
            // is not consulted.
            XPathNodeIterator firstObjectIterator = rootNavigator.Select("/BusinessObjects/node()");
            if (!firstObjectIterator.MoveNext())
            {
                return null; // empty serialization
            }

            // A fresh visited map is created per call, so repeated calls do not share cycle
            // tracking.
            BusinessObject businessObject = Deserialize(session, rootNavigator, firstObjectIterator.Current, useReferences, new Dictionary<Type, Collection<Guid>>()); //root
            return businessObject;
        }

        /// <summary>
        /// Rebuilds one object from its element, recursing through DeserializeToMany and
        /// DeserializeToOne for its relationships. The visited map, keyed by type and then id, is
        /// shared by the whole call.
        /// </summary>
        private static BusinessObject Deserialize(Session session, XPathNavigator rootNavigator, XPathNavigator businessObjectNavigator, bool useReferences, Dictionary<Type, Collection<Guid>> visited)
        {
            // The element's local name must match an entity in the schema, and that entity must
            // have a map, or MappingSchemaException is thrown.
            Entity entity = session.Schema.EntitySchema.FindEntity(businessObjectNavigator.LocalName);
            if (entity == null)
            {
                throw new MappingSchemaException(Resources.SqlGeneratorClassNotFound, businessObjectNavigator.LocalName);
            }

            Map map = session.Schema.FindMap(entity);
            if (map == null)
            {
                throw new MappingSchemaException(Resources.SqlGeneratorMapNotFound, entity.EntityType.FullName);
            }

            BusinessObject target;
            XPathNavigator idAttribute = businessObjectNavigator.SelectSingleNode("@id");
            // An element without an id attribute always becomes a new object created by the
            // session.
            if (idAttribute == null)
            {
                target = session.Create(entity.EntityType);
            }
            else
            {
                Guid id = new Guid(idAttribute.Value);
                if (!visited.ContainsKey(entity.EntityType))
                {
                    visited.Add(entity.EntityType, new Collection<Guid>());
                }

                using (ExpressionBuilder builder = new ExpressionBuilder())
                {
                    // Only the first visit of a type and id reads properties and relationships. A
                    // later visit, for example a cycle from A to B and back to A, returns the
                    // result of session.Fetch for that id without recursing further.
                    if (!visited[entity.EntityType].Contains(id))
                    {
                        visited[entity.EntityType].Add(id);
                    }
                    else
                    {
                        // We've already run through this object, so get it from the database (or from the context)
                        return session.Fetch(entity.EntityType, builder["Id"].Is(id));
                    }

                    // On the first visit an existing object is fetched, so the XML values
                    // overwrite its state.
                    target = session.Fetch(entity.EntityType, builder["Id"].Is(id));
                }

                if (target == null)
                {
                    // No stored object has this id, so a new one is created. Its Id is changed
                    // only while it is out of the context, then it is added back under the
                    // serialized id.
                    target = session.Create(entity.EntityType);
                    session.Context.Remove(target);
                    target.Id = id;
                    session.Context.Add(target);
                }
            }

            //deserialize property values of this object
            DeserializePropertyValues(businessObjectNavigator, target, session, entity, map);

            //add into session's context
            ObjectInfo info = session.Context.IdentityMap[target];
            // If the target is still not tracked, it is added, so that its key managers exist for
            // the relationship loop.
            if (info == null)
            {
                info = session.Context.Add(target);
            }

            //deserialize relationships
            foreach (ObjectKeyManager manager in info.Managers)
            {
                // Hidden relational members are skipped, matching the serializer, which never
                // writes them.
                if (manager.RelationalMember.IsHidden)
                {
                    continue;
                }

                // Each key manager says whether its member holds a collection or a single
                // reference, which decides the reading path.
                if (manager.IsToMany)
                {
                    DeserializeToMany(businessObjectNavigator, rootNavigator, manager, session, target, useReferences, visited);
                }
                else
                {
                    DeserializeToOne(businessObjectNavigator, rootNavigator, manager, session, target, useReferences, visited);
                }
            }

            return target;
        }

        /// <summary>
        /// Sets each mapped column member from its child element, taking the maps from the
        /// inheritance stack until it is empty, so inherited members are filled as well.
        /// </summary>
        private static void DeserializePropertyValues(XPathNavigator businessObjectNavigator, BusinessObject target, Session session, Entity entity, Map map)
        {
            //for each ColumnMap (member) in this map, and each base map
            Stack<Map> inheritanceStack = session.Schema.GetInheritanceStack(map);
            while (inheritanceStack.Count != 0)
            {
                List<ColumnMap> columnMaps = inheritanceStack.Pop().ColumnMaps as List<ColumnMap>;
                columnMaps.ForEach(columnMap =>
                {
                    Member member = columnMap.Member;
                    // The key member was already set from the id attribute or by the fetch.
                    if (member.Equals(entity.KeyMember))
                    {
                        return; //don't need to set PK here, has been already done
                    }

                    XPathNavigator objectMemberNavigator = businessObjectNavigator.SelectSingleNode(member.Alias ?? member.Name);
                    // A missing or empty element leaves the member's current value unchanged.
                    // Nulls and DateTime.MinValue are written as empty elements, so they are not
                    // applied.
                    if (objectMemberNavigator == null || objectMemberNavigator.IsEmptyElement)
                    {
                        return; //just skip it, no data for it
                    }

                    //get actual member type from serialized type
                    Type serializedMemberType = member.MemberInfo.GetMemberType();
                    // Members typed as XmlNode take the element's inner markup, which restores an
                    // embedded document; other members take the text value.
                    string serializedValue = typeof(XmlNode).IsAssignableFrom(serializedMemberType) ? objectMemberNavigator.InnerXml : objectMemberNavigator.Value;
                    // TransformValue turns the text into the member type. AssumeLocalTime for
                    // ConvertToLocalTime members mirrors the UTC conversion done on write.
                    object structuralValue = serializedMemberType.TransformValue(serializedValue, member.ConvertToLocalTime ? ConversionOptions.AssumeLocalTime : ConversionOptions.NoConversion);
                    member.MemberInfo.SetValue(target, structuralValue, member.ConvertToLocalTime ? ConversionOptions.AssumeLocalTime : ConversionOptions.NoConversion);
                });
            }
        }

        private static void DeserializeToMany(XPathNavigator businessObjectNavigator, XPathNavigator rootNavigator, ObjectKeyManager manager, Session session, BusinessObject target, bool useReferences, Dictionary<Type, Collection<Guid>> visited)
        {
            // Every child node of the member element is expected to be an idref element; an empty
            // or missing member leaves the relationship untouched.
            XPathNodeIterator foreignKeysIterator = businessObjectNavigator.Select((manager.RelationalMember.Alias ?? manager.RelationalMember.Name) + "/node()");
            if (foreignKeysIterator == null || foreignKeysIterator.Count == 0)
            {
                return; //no relationship here
            }

            // Existing foreign keys are cleared only when the XML lists at least one related
            // object, and are then rebuilt from the XML.
            manager.ForeignKeys.Clear();
            object collection = manager.RelationalMember.MemberInfo.GetValue(target);
            // For each reference, its foreign key is recorded, the referenced top-level element is
            // found and rebuilt, and the result is added to the collection.
            while (foreignKeysIterator.MoveNext())
            {
                string foreignKeyPath = DeserializeForeignKey(foreignKeysIterator.Current, session, businessObjectNavigator, manager, target);

                XPathNavigator elementToFollow = rootNavigator.SelectSingleNode(foreignKeyPath);
                if (elementToFollow == null)
                {
                    // A reference whose target element is absent from the document throws, for
                    // example when serialization stopped at maxDepth.
                    throw new XmlSerializationException(String.Format(CultureInfo.CurrentCulture, Resources.XmlSerializeerXPointerNoData, foreignKeyPath));
                }

                BusinessObject relatedObject = Deserialize(session, rootNavigator, elementToFollow, useReferences, visited);
                // A value holder around the collection is replaced by its loaded Value on the
                // first pass; later passes see the collection itself.
                IValueHolder iValueHolder = collection as IValueHolder;
                if (iValueHolder != null)
                {
                    collection = iValueHolder.Value;
                }

                IList listCollection = collection as IList;
                // Objects are added only to an IList that does not already contain them. Other
                // collection types still get the foreign keys but no objects.
                if (listCollection != null && !listCollection.Contains(relatedObject))
                {
                    listCollection.Add(relatedObject);
                }
            }
        }

        private static void DeserializeToOne(XPathNavigator businessObjectNavigator, XPathNavigator rootNavigator, ObjectKeyManager manager, Session session, BusinessObject target, bool useReferences, Dictionary<Type, Collection<Guid>> visited)
        {
            // Only the first child node is read, since the relation holds one object; no child
            // means a null relationship and the member is left as it is.
            XPathNavigator foreignKeyNavigator = businessObjectNavigator.SelectSingleNode((manager.RelationalMember.Alias ?? manager.RelationalMember.Name) + "/node()");
            if (foreignKeyNavigator == null)
            {
                return; //this is a null relationship
            }

            // The foreign key is recorded on the manager, and the XPath to the referenced element
            // is returned.
            string foreignKeyPath = DeserializeForeignKey(foreignKeyNavigator, session, businessObjectNavigator, manager, target);
            XPathNavigator elementToFollow = rootNavigator.SelectSingleNode(foreignKeyPath);
            if (elementToFollow == null)
            {
                throw new XmlSerializationException(String.Format(CultureInfo.CurrentCulture, Resources.XmlSerializeerXPointerNoData, foreignKeyPath));
            }

            // The referenced element is rebuilt with the shared visited map before it is assigned
            // to the member.
            BusinessObject relatedObject = Deserialize(session, rootNavigator, elementToFollow, useReferences, visited);
            // A value holder receives the object through its Value; otherwise the member is set
            // directly.
            IValueHolder valueHolder = manager.RelationalMember.MemberInfo.GetValue(target) as IValueHolder;
            if (valueHolder != null)
            {
                valueHolder.Value = relatedObject;
            }
            else
            {
                manager.RelationalMember.MemberInfo.SetValue(target, relatedObject, manager.RelationalMember.ConvertToLocalTime ? ConversionOptions.AssumeLocalTime : ConversionOptions.NoConversion);
            }
        }

        /// <summary>
        /// Resolves the related entity from the reference element's name, takes a GUID from its
        /// idref, and records it as a foreign key on the manager. Returns an XPath to the element
        /// with that id.
        /// </summary>
        private static string DeserializeForeignKey(XPathNavigator foreignKeyNavigator, Session session, XPathNavigator businessObjectNavigator, ObjectKeyManager manager, BusinessObject target)
        {
            Entity relatedEntity = session.Schema.EntitySchema.FindEntity(foreignKeyNavigator.LocalName);
            if (relatedEntity == null)
            {
                throw new MappingSchemaException(Resources.SqlGeneratorClassNotFound, new object[] { foreignKeyNavigator.LocalName });
            }

            XPathNavigator refIdNavigator = foreignKeyNavigator.SelectSingleNode("@idref");
            // Because the leading .* is greedy, the last GUID-shaped substring in the idref is
            // captured. A missing attribute gives Match.Empty, and a failed Regex.Match also
            // returns Match.Empty, so one test covers both cases.
            Match match = refIdNavigator == null ? Match.Empty : Regex.Match(refIdNavigator.Value, @"^.*(?<guid>[A-Fa-f0-9]{8}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{4}-[A-Fa-f0-9]{12}).*$");

            if (ReferenceEquals(match, Match.Empty))
            {
                throw new XmlSerializationException(String.Format(CultureInfo.CurrentCulture, "Cannot deserialize object: missing or invalid idref '{0}'. Object: {1} {2}", refIdNavigator, businessObjectNavigator.LocalName, target.Id));
            }

            ObjectKey foreignKey = new ObjectKey(relatedEntity);
            // A to-many manager collects every key, while a to-one manager keeps only the latest.
            foreignKey.KeyValue = new Guid(match.Groups["guid"].Value);
            if (manager.IsToMany)
            {
                manager.ForeignKeys.Add(foreignKey);
            }
            else
            {
                manager.ForeignKey = foreignKey;
            }

            // The lookup uses the full idref text, not just the captured GUID. For example, a
            // Customer reference with idref abc yields //Customer[@id='abc'].
            return string.Format(CultureInfo.InvariantCulture, "//{0}[@id={1}]", foreignKeyNavigator.LocalName, ToXPathLiteral(refIdNavigator.Value));
        }

        /// <summary>
        /// XPath 1.0 string literals have no escape character, so a quote is chosen that the value
        /// does not contain. For example, ab gives 'ab', and it's gives "it's".
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (value.IndexOf('\'') < 0)
            {
                return "'" + value + "'";
            }

            if (value.IndexOf('"') < 0)
            {
                return "\"" + value + "\"";
            }

            // A value containing both quote kinds is split at each apostrophe and rejoined with
            // concat. For example, it's "x" becomes concat('it',"'",'s "x"').
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
    }
}
