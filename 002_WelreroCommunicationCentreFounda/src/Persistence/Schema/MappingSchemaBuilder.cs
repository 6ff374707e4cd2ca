/*
 * Fills a MappingSchema from an XML definition read through XPath. It first checks the declared
 * schema version and binds a prefix to the target namespace of the embedded XSD. It then builds,
 * in this order, entities with their members, entity relationships, table maps with their column
 * maps, and relationship maps. Each stage resolves names against objects made by an earlier stage
 * or already held by target, so entities must exist before entity relationships and maps, and
 * entity relationships before relationship maps. Tables and database relationships are looked up
 * in target.RelationalSchema, which nothing here fills. Any missing or dangling reference ends the
 * build with a MappingSchemaException, and whatever was already added to target stays there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using Welrero.CommunicationCentre.Foundation.Properties;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Foundation.Persistence.Schema
{
    /// <summary>
    /// Builds a mapping schema from an xml file definition.
    /// </summary>
    public sealed class MappingSchemaBuilder
    {
        #region Constants
        /// <summary>
        /// Lists the SchemaVersion values Build accepts. A parsed number not in this array, for
        /// example 3, gives Array.IndexOf a result of -1 and makes Build throw.
        /// </summary>
        private static int[] _supportedSchemaVersions = { 2 };
        private const string _classesPath = "./Classes/Class";
        private const string _classBaseClassPath = "@BaseClass";
        private const string _columnMapColumnPath = "@Column";
        private const string _columnMapMemberPath = "@Member";
        /// <summary>
        /// Format paths take the namespace prefix bound in Build as {0}. XPath 1.0 matches an
        /// unprefixed element name only against elements in no namespace. With prefix ns0, for
        /// example, this becomes /ns0:MappingSchema/ns0:EntitySchema/ns0:Entities/ns0:Entity.
        /// </summary>
        private const string _entitiesPathFormat = "/{0}:MappingSchema/{0}:EntitySchema/{0}:Entities/{0}:Entity";
        private const string _entityBaseEntityPath = "@BaseEntity";
        private const string _entityMemberPath = "Member";
        private const string _entityMemberPathFormat = "{0}:Member";
        /// <summary>
        /// Attribute paths like this one carry no prefix, because unprefixed XML attributes belong
        /// to no namespace. They therefore match whatever prefix the owning elements use.
        /// </summary>
        private const string _entityNamePath = "@Name";
        private const string _entityRelationshipsPathFormat = "/{0}:MappingSchema/{0}:EntitySchema/{0}:EntityRelationships/{0}:EntityRelationship";
        private const string _entityRelationshipChildPath = "@Child";
        private const string _entityRelationshipParentPath = "@Parent";
        private const string _mapBasedOnMapPath = "@BasedOnMap";
        private const string _mapBasedOnRelationshipPath = "@BasedOnRelationship";
        private const string _mapByNamePathFormat = "//Mappings/Map[@Name=\"{0}\"]";
        /// <summary>
        /// {0} is the namespace prefix and {1} is the map name, placed between double quotes.
        /// BuildMap uses this path to confirm that a BasedOnMap target exists somewhere in the
        /// document.
        /// </summary>
        private const string _mapByNamePathFormatNs = "//{0}:Mappings/{0}:Map[@Name=\"{1}\"]";
        private const string _mapClassPath = "@Class";
        private const string _mapColumnMapsPath = "ColumnMap";
        private const string _mapColumnMapsPathFormat = "{0}:ColumnMap";
        private const string _mapEntityPath = "@Entity";
        private const string _mapNamePath = "@Name";
        private const string _mapPath = "/ObjectMappingSchema/Mappings/Map";
        private const string _mapPathFormat = "/{0}:MappingSchema/{0}:Mappings/{0}:Map";
        private const string _mapTablePath = "@Table";
        private const string _memberAliasPath = "@Alias";
        private const string _memberConvertToLocalTimePath = "@ConvertToLocalTime";
        private const string _memberIsLazyLoadablePath = "@IsLazyLoadable";
        private const string _memberKeyPath = "@Key";
        private const string _memberIsKeyPath = "@IsKey";
        private const string _memberNamePath = "@Name";
        private const string _memberValueHolderFieldPath = "@ValueHolderField";
        private const string _objectRelationshipChildClassPath = "@ChildClass";
        private const string _objectRelationshipChildMemberPath = "@ChildMember";
        private const string _objectRelationshipNamePath = "@Name";
        private const string _objectRelationshipParentClassPath = "@ParentClass";
        private const string _objectRelationshipParentMemberPath = "@ParentMember";
        private const string _objectRelationshipsPath = "./EntityRelationships/ObjectRelationship";
        private const string _objectRelationshipTypePath = "@Type";
        private const string _objectSchemaPath = "//ObjectSchema";
        private const string _relationshipMappingsPath = "//Mappings/RelationshipMap";
        private const string _relationshipMappingsPathFormat = "/{0}:MappingSchema/{0}:Mappings/{0}:RelationshipMap";
        private const string _relationshipMapChildRelationshipPath = "@ChildRelationship";
        private const string _relationshipMapObjectRelationshipPath = "@EntityRelationship";
        private const string _relationshipMapParentRelationshipPath = "@ParentRelationship";
        /// <summary>
        /// Relative to a RelationshipMap element. BuildRelationshipMap reads it only for
        /// relationships that are not many-to-many.
        /// </summary>
        private const string _relationshipMapRelationshipPath = "./@Relationship";
        private const string _relationshipMapTargetPath = "@Target";
        /// <summary>
        /// Matches the first SchemaVersion attribute anywhere in the document, whichever element
        /// carries it, with no namespace handling.
        /// </summary>
        private const string _schemaVersionPath = "//@SchemaVersion";
        /// <summary>
        /// Unlike SchemaVersion, this value is copied to target.Version as free text and is never
        /// parsed.
        /// </summary>
        private const string _versionPathFormat = "/{0}:MappingSchema/@Version";
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes the <see cref="MappingSchemaBuilder" /> class.
        /// </summary>
        private MappingSchemaBuilder()
        { }
        #endregion

        #region Public Methods and Operators
        /// <summary>
        /// Builds the mapping schema as defined in the mapping schema definition file.
        /// </summary>
        /// <param name="target">The mapping schema to build.</param>
        /// <param name="mappingSchemaDefinition">The mapping schema definition file.</param>
        /// <exception cref="MappingSchemaException">
        /// Thrown when the mapping schema definition is invalid.
        /// </exception>
        public static void Build(MappingSchema target, IXPathNavigable mappingSchemaDefinition)
        {
            // Create navigator
            XPathNavigator navigator = mappingSchemaDefinition.CreateNavigator();

            // Get version
            XPathNavigator versionNavigator = navigator.SelectSingleNode(_schemaVersionPath);
            // Stays 2 when no SchemaVersion attribute exists, and in that case
            // target.SchemaVersion is not assigned at all.
            int schemaVersion = 2;
            if (versionNavigator != null)
            {
                // A value that fails to parse, such as "two", and a parsed but unsupported number
                // both throw, and the error reports the raw attribute text.
                if (!int.TryParse(versionNavigator.Value, out schemaVersion) || Array.IndexOf(_supportedSchemaVersions, schemaVersion)
                    == -1)
                {
                    throw new MappingSchemaException(Resources.MappingSchema_InvalidSchemaVersion, versionNavigator.Value);
                }

                // Assigned only after the version has passed both the parse and the
                // supported-version check.
                target.SchemaVersion = schemaVersion;
            }

            // Load namespace manager
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(navigator.NameTable);

            // Define schema namespace
            string targetPrefix = null;
            // The embedded XSD is parsed only to learn its target namespace. Its content is not
            // used to validate the definition here.
            using (TextReader textReader = new StringReader(Resources.MappingSchema_Schema))
            {
                // The callback rethrows errors that carry an exception, so a malformed embedded
                // XSD stops Build. Warnings are ignored.
                XmlSchema schema = XmlSchema.Read(
                    textReader,
                    delegate(Object sender, ValidationEventArgs args)
                    { if (args.Severity == XmlSeverityType.Error && args.Exception != null)
                          throw args.Exception;});
                // A newly created namespace manager holds only the xml and xmlns bindings, so for
                // the mapping namespace this normally returns null and a prefix is generated
                // below.
                targetPrefix = namespaceManager.LookupPrefix(schema.TargetNamespace);
                if (targetPrefix == null)
                {
                    int i = 0;
                    // Candidates are tried as ns0, ns1, ns2 and so on until one has no namespace
                    // bound. Because i is incremented after use, ns0 is the first candidate.
                    targetPrefix = "ns"+(i++).ToString();
                    while (namespaceManager.LookupNamespace(targetPrefix) != null)
                        targetPrefix = "ns"+(i++).ToString();
                    // The binding lives only in this local manager. The manager is passed to every
                    // later namespace-qualified select, so all of them share the same prefix.
                    namespaceManager.AddNamespace(targetPrefix, schema.TargetNamespace);
                }
            }

            // Get schema version
            XPathNavigator schemaVersionNavigator = navigator.SelectSingleNode(
                String.Format(CultureInfo.InvariantCulture, _versionPathFormat, targetPrefix),
                namespaceManager);
            // When there is no Version attribute, target.Version keeps whatever value it already
            // had.
            if (schemaVersionNavigator != null)
            {
                target.Version = schemaVersionNavigator.Value;
            }

            // Create entity schema
            BuildEntitySchema(target.EntitySchema, navigator, target, targetPrefix, namespaceManager);

            // Add mappings for entities
            foreach (XPathNavigator mappingNavigator in schemaVersion == 1 ? navigator.Select(_mapPath) :
                navigator.Select(String.Format(CultureInfo.InvariantCulture, _mapPathFormat, targetPrefix),
                                                       namespaceManager))
            {
                // BuildMap can return a Map already held in target.Mappings, for example a
                // placeholder created when an earlier map named this one as its BasedOnMap. The
                // Contains check skips adding it again in that case.
                Map map = BuildMap(mappingNavigator, target, navigator, targetPrefix, namespaceManager);
                if (!target.Mappings.Contains(map))
                {
                    target.Mappings.Add(map);
                }
            }

            // Add mappings for relationships
            foreach (XPathNavigator relationshipMappingNavigator in schemaVersion == 1 ? navigator.Select(_relationshipMappingsPath) :
                    navigator.Select(String.Format(CultureInfo.InvariantCulture, _relationshipMappingsPathFormat, targetPrefix),
                                                   namespaceManager))
            {
                // Relationship maps are built last because they resolve entity relationships
                // created by BuildEntitySchema and relationships held in the relational schema.
                RelationshipMap relationshipMap = BuildRelationshipMap(relationshipMappingNavigator, target);
                // A relationship map is added only when the list does not already hold it.
                if (!target.RelationshipMappings.Contains(relationshipMap))
                {
                    target.RelationshipMappings.Add(relationshipMap);
                }
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Builds the entity schema from mapping schema definition.
        /// </summary>
        /// <param name="entitySchema">The entity schema.</param>
        /// <param name="navigator">The navigator.</param>
        /// <param name="target">The mapping schema being built.</param>
        private static void BuildEntitySchema(
            EntitySchema entitySchema,
            XPathNavigator navigator,
            MappingSchema target,
            string prefix,
            XmlNamespaceManager namespaceManager)
        {
            // All Entity elements are built before any entity relationship, because
            // BuildEntityRelationship resolves parent and child names through FindEntity on this
            // same schema. As a result, the order of Entity elements in the document does not
            // matter.
            foreach (XPathNavigator classNavigator in navigator.Select(
                                            String.Format(CultureInfo.InvariantCulture, _entitiesPathFormat, prefix),
                                            namespaceManager))
            {
                Entity entity = BuildEntity(classNavigator, target, prefix, namespaceManager);
                // Duplicates are detected by the resolved type, not by the raw Name text. A second
                // element for a type already present throws with the type's full name.
                if (entitySchema.FindEntity(entity.EntityType) != null)
                {
                    throw new MappingSchemaException(Resources.MappingSchemaDuplicateClass, entity.EntityType.FullName);
                }

                entitySchema.Entities.Add(entity);
            }


            // Runs only after every entity is in entitySchema.Entities, so a relationship may
            // refer to any entity in the document.
            foreach (XPathNavigator objectRelationshipNavigator in navigator.Select(
                                String.Format(
                                    CultureInfo.InvariantCulture,
                                    _entityRelationshipsPathFormat,
                                    prefix),
                                namespaceManager))
            {
                EntityRelationship entityRelationship = BuildEntityRelationship(objectRelationshipNavigator, target);
                // Entity relationship names must be unique within the schema. A repeated name
                // throws before the second relationship is added.
                if (entitySchema.FindObjectRelationship(entityRelationship.Name) != null)
                {
                    throw new MappingSchemaException(Resources.MappingSchemaDuplicateEntityRelationship, entityRelationship.Name);
                }

                entitySchema.EntityRelationships.Add(entityRelationship);
            }
        }

        /// <summary>
        /// Builds the entity from mapping schema definition.
        /// </summary>
        /// <param name="entityNavigator">The class navigator.</param>
        /// <param name="target">The mapping schema being built.</param>
        /// <returns>Returns an instance of <see cref="Entity" />.</returns>
        private static Entity BuildEntity(
            XPathNavigator entityNavigator,
            MappingSchema target,
            string prefix,
            XmlNamespaceManager namespaceManager)
        {
            // Name holds a type name that is resolved through TypeHelper. A missing Name throws
            // before any lookup takes place.
            XPathNavigator nameNavigator = entityNavigator.SelectSingleNode(_entityNamePath);
            if (nameNavigator == null) throw new MappingSchemaException(Resources.MappingSchemaClassWithoutName);
            string name = nameNavigator.Value;

            Type entityType = TypeHelper.FindTypeInCurrentDomain(name);
            if (entityType == null)
            {
                throw new MappingSchemaException(Resources.MappingSchemaClassTypeNotFound, name);
            }

            // IsAssignableFrom is also true when the type is BusinessObject itself, so the check
            // accepts BusinessObject and anything derived from it.
            if (!typeof(BusinessObject).IsAssignableFrom(entityType))
            {
                throw new MappingSchemaException(Resources.MappingSchemaClassTypeNotBusinessObject, entityType.FullName);
            }

            Entity entity = new Entity(target, entityType);

            // BaseEntity is optional. When it is present, it must resolve to a BusinessObject type
            // that is the entity's direct base class.
            XPathNavigator baseClassNavigator = entityNavigator.SelectSingleNode(_entityBaseEntityPath);
            if (baseClassNavigator != null)
            {
                string baseClassName = baseClassNavigator.Value;
                Type baseClassType = TypeHelper.FindTypeInCurrentDomain(baseClassName);
                if (baseClassType == null)
                {
                    throw new MappingSchemaException(Resources.MappingSchemaClassTypeNotFound, baseClassName);
                }

                if (!typeof(BusinessObject).IsAssignableFrom(baseClassType))
                {
                    throw new MappingSchemaException(
                        Resources.MappingSchemaClassTypeNotBusinessObject,
                        baseClassType.FullName);
                }

                // Only the immediate base class passes. For types C : B : BusinessObject,
                // BaseEntity B is accepted for C, but BaseEntity BusinessObject is rejected
                // because C.BaseType is B.
                if (entityType.BaseType != baseClassType)
                {
                    throw new MappingSchemaException(
                        Resources.MappingSchemaClassBaseClassNotRealBaseClass,
                        baseClassType.FullName,
                        entityType.FullName);
                }

                // Only the flag is set. No reference to a base Entity object is stored here.
                entity.CanInherit = true;
            }

            // Member elements are namespace-qualified children of the Entity element, so they are
            // selected with the bound prefix.
            foreach (XPathNavigator memberNavigator in entityNavigator.Select(
                                            String.Format(CultureInfo.InvariantCulture, _entityMemberPathFormat, prefix),
                                            namespaceManager))
            {
                Member member = BuildMember(entity, memberNavigator);
                // FindMember checks the members added so far to this entity, so a repeated member
                // Name throws with the member and type names.
                if (entity.FindMember(member.Name) != null)
                {
                    throw new MappingSchemaException(Resources.MappingSchemaDuplicateMember, member.Name, entityType.FullName);
                }

                entity.Members.Add(member);
            }

            return entity;
        }

        /// <summary>
        /// Builds a class member from mapping schema definition.
        /// </summary>
        /// <param name="entity">The class.</param>
        /// <param name="memberNavigator">The member navigator.</param>
        /// <returns>Returns an instance of <see cref="Member" />.</returns>
        private static Member BuildMember(Entity entity, XPathNavigator memberNavigator)
        {
            XPathNavigator nameNavigator = memberNavigator.SelectSingleNode(_memberNamePath);
            if (nameNavigator == null) throw new MappingSchemaException(Resources.MappingSchemaMemberWithoutName);
            string name = nameNavigator.Value;

            // The member name must resolve on the entity type through TypeHelper.GetMemberInfo,
            // otherwise the build stops.
            MemberInfo memberInfo = TypeHelper.GetMemberInfo(entity.EntityType, name, false);
            if (memberInfo == null)
            {
                throw new MappingSchemaException(Resources.MappingSchemaMemberNotInType, name, entity.EntityType.FullName);
            }

            XPathNavigator isKeyNavigator = memberNavigator.SelectSingleNode(_memberIsKeyPath);
            // A missing IsKey attribute means false. A present value is converted with XML boolean
            // rules, which accept true, false, 1 and 0.
            bool memberIsKey = isKeyNavigator != null && isKeyNavigator.ValueAsBoolean;

            Member member = new Member(entity, name, memberIsKey);

            // An alias must also name a member of the same type. AliasMap records which real
            // member name the alias stands for, and BuildColumnMap later matches members by either
            // Name or Alias.
            XPathNavigator aliasNavigator = memberNavigator.SelectSingleNode(_memberAliasPath);
            if (aliasNavigator != null)
            {
                string alias = aliasNavigator.Value;
                if (TypeHelper.GetMemberInfo(entity.EntityType, alias, false) == null)
                {
                    throw new MappingSchemaException(Resources.MappingSchemaMemberNotInType, alias, entity.EntityType.FullName);
                }

                member.Alias = alias;
                entity.AliasMap.TryAdd(alias, name);
            }

            XPathNavigator isLazyLoadableNavigator = memberNavigator.SelectSingleNode(_memberIsLazyLoadablePath);
            if (isLazyLoadableNavigator != null)
            {
                // Wrapped so that a value such as "yes" is reported together with the entity and
                // member names instead of as a bare conversion error.
                try
                {
                    member.IsLazyLoadable = isLazyLoadableNavigator.ValueAsBoolean;
                }
                catch (Exception exception)
                {
                    throw new MappingSchemaException(
                        exception,
                        Resources.MappingSchemaInvalidValueIsLazyLoadable,
                        isLazyLoadableNavigator.Value,
                        entity.EntityType.Name,
                        member.Name);
                }
            }

            // A lazy-loadable member must name a value holder field. The checks below require that
            // field to exist and to have a type implementing IValueHolder.
            if (member.IsLazyLoadable)
            {
                XPathNavigator valueHolderFieldNavigator = memberNavigator.SelectSingleNode(_memberValueHolderFieldPath);
                // An empty attribute value is rejected in the same way as a missing attribute.
                if (valueHolderFieldNavigator == null || String.IsNullOrEmpty(valueHolderFieldNavigator.Value))
                {
                    throw new MappingSchemaException(
                        Resources.MappingSchemaMissingValueHolderField,
                        entity.EntityType.Name,
                        name);
                }

                // The binding flags are Instance and NonPublic, so public fields and static fields
                // are not found. The value holder must be a non-public instance field reachable
                // from the entity type.
                FieldInfo fieldInfo = entity.EntityType.GetField(
                    valueHolderFieldNavigator.Value,
                    BindingFlags.Instance | BindingFlags.NonPublic);
                if (fieldInfo == null)
                {
                    throw new MappingSchemaException(
                        Resources.MappingSchemaInvalidValueValueHolderField,
                        valueHolderFieldNavigator.Value,
                        entity.EntityType.Name,
                        name);
                }

                // The check uses the field's declared type, not any value stored in the field at
                // runtime.
                if (!typeof(IValueHolder).IsAssignableFrom(fieldInfo.FieldType))
                {
                    throw new MappingSchemaException(
                        Resources.MappingSchemaInvalidValueValueHolderFieldNotIValueHolder,
                        valueHolderFieldNavigator.Value,
                        entity.EntityType.Name,
                        name);
                }

                member.ValueHolderField = fieldInfo;
            }

            XPathNavigator convertToLocalTimeNavigator = memberNavigator.SelectSingleNode(_memberConvertToLocalTimePath);
            // When present, an explicit ConvertToLocalTime value always wins over the DateTime
            // default applied in the else branch.
            if (convertToLocalTimeNavigator != null)
            {
                try
                {
                    member.ConvertToLocalTime = convertToLocalTimeNavigator.ValueAsBoolean;
                }
                catch (Exception exception)
                {
                    throw new MappingSchemaException(
                        exception,
                        Resources.MappingSchemaInvalidValueConvertToLocalTime,
                        convertToLocalTimeNavigator.Value,
                        entity.EntityType.Name,
                        member.Name);
                }
            }
            else
            {
                // Without the attribute, a member whose declared type is DateTime defaults to
                // ConvertToLocalTime true. DateTime is a struct, so only that exact type matches,
                // not DateTime?. Fields use FieldType, and any other member kind is read as a
                // PropertyInfo.
                if (typeof(DateTime).IsAssignableFrom((memberInfo.MemberType == MemberTypes.Field)
                                                      ? (memberInfo as FieldInfo).FieldType :
                                                      (memberInfo as PropertyInfo).PropertyType))
                    member.ConvertToLocalTime = true;
            }

            return member;
        }

        /// <summary>
        /// Builds an object relationship from mapping definition.
        /// </summary>
        /// <param name="entityRelationshipNavigator">Entity relationship definition navigator.</param>
        /// <param name="target">The entity schema.</param>
        /// <returns>Returns an instance of <see cref="EntityRelationship" />.</returns>
        private static EntityRelationship BuildEntityRelationship(
            XPathNavigator entityRelationshipNavigator,
            MappingSchema target)
        {
            // The name is read first so that every later error for this relationship can cite it.
            XPathNavigator nameNavigator = entityRelationshipNavigator.SelectSingleNode(_objectRelationshipNamePath);
            if (nameNavigator == null) throw new MappingSchemaException(Resources.MappingSchemaEntityRelationshipMissingName);
            string name = nameNavigator.Value;

            XPathNavigator parentClassNavigator = entityRelationshipNavigator.SelectSingleNode(_entityRelationshipParentPath);
            if (parentClassNavigator == null)
            {
                throw new MappingSchemaException(Resources.MappingSchemaEntityRelationshipMissingParentClass, name);
            }
            string parentClassName = parentClassNavigator.Value;
            // Looks up the parent entity by name among the entities already built by
            // BuildEntitySchema.
            Entity parentEntity = target.EntitySchema.FindEntity(parentClassName);
            if (parentEntity == null)
            {
                throw new MappingSchemaException(Resources.MappingSchemaEntityRelationshipInvalidParentClass, name, parentClassName);
            }

            // The parent member is optional. When given, it is looked up through FindMember on the
            // parent entity.
            XPathNavigator parentMemberNavigator = entityRelationshipNavigator.SelectSingleNode(_objectRelationshipParentMemberPath);
            Member parentMember = null;
            if (parentMemberNavigator != null)
            {
                string parentMemberName = parentMemberNavigator.Value;
                parentMember = parentEntity.FindMember(parentMemberName);
                if (parentMember == null)
                {
                    throw new MappingSchemaException(
                        Resources.MappingSchemaEntityRelationshipInvalidParentMember,
                        name,
                        parentEntity.EntityType.FullName,
                        parentMemberName);
                }
            }

            XPathNavigator childClassNavigator = entityRelationshipNavigator.SelectSingleNode(_entityRelationshipChildPath);
            if (childClassNavigator == null)
            {
                throw new MappingSchemaException(Resources.MappingSchemaEntityRelationshipMissingChildClass, name);
            }
            string childClassName = childClassNavigator.Value;
            Entity childEntity = target.EntitySchema.FindEntity(childClassName);
            if (childEntity == null)
            {
                throw new MappingSchemaException(Resources.MappingSchemaEntityRelationshipInvalidChildClass, name, childClassName);
            }

            XPathNavigator childMemberNavigator = entityRelationshipNavigator.SelectSingleNode(_objectRelationshipChildMemberPath);
            Member childMember = null;
            if (childMemberNavigator != null)
            {
                string childMemberName = childMemberNavigator.Value;
                // The child member is searched across childEntity.AllMembers with an exact,
                // case-sensitive name comparison, whereas the parent member goes through
                // FindMember.
                childMember = childEntity.AllMembers.Find(m => m.Name == childMemberName);
                if (childMember == null)
                {
                    throw new MappingSchemaException(
                        Resources.MappingSchemaEntityRelationshipInvalidChildMember,
                        name,
                        childEntity.EntityType.FullName,
                        childMemberName);
                }
            }

            // At least one side must name a member. A relationship with neither ParentMember nor
            // ChildMember throws.
            if (parentMember == null && childMember == null)
            {
                throw new MappingSchemaException(Resources.MappingSchemaEntityRelationshipNoMembers, name);
            }

            XPathNavigator typeNavigator = entityRelationshipNavigator.SelectSingleNode(_objectRelationshipTypePath);
            if (typeNavigator == null)
            {
                throw new MappingSchemaException(Resources.MappingSchemaEntityRelationshipMissingType, name);
            }
            string type = typeNavigator.Value;
            EntityRelationshipType entityRelationshipType;
            try
            {
                // Parsing ignores case, so "manytomany" yields ManyToMany. Enum.Parse also accepts
                // numeric text, and a parse failure is rethrown with the relationship name and the
                // raw type value.
                entityRelationshipType = (EntityRelationshipType)Enum.Parse(typeof(EntityRelationshipType), type, true);
            }
            catch (ArgumentException exception)
            {
                throw new MappingSchemaException(
                    exception,
                    Resources.MappingSchemaEntityRelationshipInvalidType,
                    name,
                    type);
            }

            // Either parentMember or childMember may be null here, but not both, because of the
            // check above.
            EntityRelationship entityRelationship = new EntityRelationship(name,
                parentEntity,
                parentMember,
                childEntity,
                childMember,
                entityRelationshipType);

            return entityRelationship;
        }

        /// <summary>
        /// Builds a class map from mapping schema definition.
        /// </summary>
        /// <param name="mapNavigator">The map navigator.</param>
        /// <param name="target">The mapping schema being built.</param>
        /// <param name="navigator">The navigator of the whole mapping schema definition.</param>
        /// <returns>Returns an instance of <see cref="Map" />.</returns>
        private static Map BuildMap(
            XPathNavigator mapNavigator,
            MappingSchema target,
            XPathNavigator navigator,
            string prefix,
            XmlNamespaceManager namespaceManager)
        {
            XPathNavigator nameNavigator = mapNavigator.SelectSingleNode(_mapNamePath);
            if (nameNavigator == null) throw new MappingSchemaException(Resources.MappingSchemaMapNoName);
            string name = nameNavigator.Value;
            // Reuses a Map of the same name already in target.Mappings, such as a placeholder, and
            // otherwise creates one. Table, Entity and the based-on links are then overwritten,
            // and column maps are appended to any already present.
            Map map = (target.Mappings as List<Map>).Find(m => m.Name == name) ?? new Map(name);

            XPathNavigator tableNavigator = mapNavigator.SelectSingleNode(_mapTablePath);
            if (tableNavigator == null) throw new MappingSchemaException(Resources.MappingSchemaMapNoTable, name);
            string tableName = tableNavigator.Value;
            // The table must already be in target.RelationalSchema, since nothing in this builder
            // adds tables.
            Table table = target.RelationalSchema.FindTable(tableName);
            if (table == null)
            {
                throw new MappingSchemaException(Resources.MappingSchemaMapInvalidTable, tableName, name);
            }
            map.Table = table;

            XPathNavigator entityNavigator = mapNavigator.SelectSingleNode(_mapEntityPath);
            if (entityNavigator == null)
            {
                throw new MappingSchemaException(Resources.MappingSchemaMapNoClass, name);
            }
            string entityName = entityNavigator.Value;
            // Entities come from BuildEntitySchema, which Build runs before any map is built.
            Entity entity = target.EntitySchema.FindEntity(entityName);
            if (entity == null)
            {
                throw new MappingSchemaException(Resources.MappingSchemaInvalidClass, entityName, name);
            }
            map.Entity = entity;

            XPathNavigator basedOnMapNavigator = mapNavigator.SelectSingleNode(_mapBasedOnMapPath);
            if (basedOnMapNavigator != null)
            {
                string mapName = basedOnMapNavigator.Value;
                // This checks the document rather than the maps built so far, so a BasedOnMap may
                // name a Map element that appears later in the file.
                if (
                    navigator.SelectSingleNode(
                        string.Format(CultureInfo.InvariantCulture, _mapByNamePathFormatNs, prefix, mapName),
                        namespaceManager) == null)
                {
                    throw new MappingSchemaException(Resources.MappingSchemaInvalidBasedOnMap, mapName, name);
                }

                // When the referenced map has not been built yet, an empty placeholder holding
                // only the name is added now. For example, if map A is based on B and A comes
                // first, A creates and adds B's placeholder. When B's own element is processed
                // later, BuildMap fills that same instance, and Build's Contains check prevents a
                // second entry.
                Map basedOnMap = (target.Mappings as List<Map>).Find(m => m.Name == mapName);
                if (basedOnMap == null)
                {
                    basedOnMap = new Map(mapName);
                    target.Mappings.Add(basedOnMap);
                }
                map.BasedOnMap = basedOnMap;
            }

            XPathNavigator basedOnRelationshipNavigator = mapNavigator.SelectSingleNode(_mapBasedOnRelationshipPath);
            if (basedOnRelationshipNavigator != null)
            {
                string relationshipName = basedOnRelationshipNavigator.Value;
                // BasedOnRelationship is resolved against the relational schema, not against
                // entity relationships.
                Relationship basedOnRelationship = target.RelationalSchema.FindRelationship(relationshipName);
                if (basedOnRelationship == null)
                {
                    throw new MappingSchemaException(Resources.MappingSchemaInvalidBasedOnRelationship, relationshipName, name);
                }
                map.BasedOnRelationship = basedOnRelationship;
            }

            // Column maps are built only after Table and Entity are assigned, because
            // BuildColumnMap reads map.Table and map.Entity.
            foreach (XPathNavigator columnMapNavigator in mapNavigator.Select(
                                            String.Format(CultureInfo.InvariantCulture,
                                                          _mapColumnMapsPathFormat, prefix),
                                                          namespaceManager))
            {
                ColumnMap columnMap = BuildColumnMap(map, columnMapNavigator);
                // Duplicates are compared by resolved Member. Mapping one member twice, even once
                // by name and once by alias, throws.
                if ((map.ColumnMaps as List<ColumnMap>).Find(c => c.Member == columnMap.Member) != null)
                {
                    throw new MappingSchemaException(Resources.MappingSchemaDuplicateMemberMap, map.Name, columnMap.Member.Name);
                }

                map.ColumnMaps.Add(columnMap);
            }

            return map;
        }



        /// <summary>
        /// Builds a column map from mapping schema definition
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="columnMapNavigator">The column map navigator.</param>
        /// <returns>Returns an instance of <see cref="ColumnMap" />.</returns>
        private static ColumnMap BuildColumnMap(Map map, XPathNavigator columnMapNavigator)
        {
            XPathNavigator columnNavigator = columnMapNavigator.SelectSingleNode(_columnMapColumnPath);
            if (columnNavigator == null)
            {
                throw new MappingSchemaException(Resources.MappingSchemaColumnMapMissingColumn, map.Name);
            }
            string columnName = columnNavigator.Value;

            // The column must belong to the map's own table, as set by BuildMap before this method
            // is called.
            Column column = map.Table.FindColumn(columnName);
            if (column == null)
            {
                throw new MappingSchemaException(Resources.MappingSchemaColumnMapInvalidColumn, columnName, map.Name, map.Table.Name);
            }

            XPathNavigator memberNavigator = columnMapNavigator.SelectSingleNode(_columnMapMemberPath);
            if (memberNavigator == null)
            {
                throw new MappingSchemaException(Resources.MappingSchemaColumnMapMissingMember, map.Name);
            }
            string memberName = memberNavigator.Value;

            // Matches Name or Alias with an ordinal, case-insensitive comparison across
            // AllMembers, and the first match in list order wins. For example, "orderdate" finds a
            // member named OrderDate. A null Alias never matches a non-null name.
            Member member = map.Entity.AllMembers.FirstOrDefault(m => String.Equals(m.Name, memberName, StringComparison.OrdinalIgnoreCase)
                || String.Equals(m.Alias, memberName, StringComparison.OrdinalIgnoreCase));
            if (member == null)
            {
                throw new MappingSchemaException(Resources.MappingSchemaColumnMapInvalidMember, memberName, map.Name, map.Entity.EntityType.FullName);
            }

            // The column map only pairs the resolved column and member.
            ColumnMap columnMap = new ColumnMap(column, member);

            return columnMap;
        }



        /// <summary>
        /// Builds a relationship map from mapping schema definition.
        /// </summary>
        /// <param name="relationshipMapNavigator">The class map navigator.</param>
        /// <param name="target">The relational schema.</param>
        /// <returns>Returns an instance of <see cref="RelationshipMap" />.</returns>
        private static RelationshipMap BuildRelationshipMap(XPathNavigator relationshipMapNavigator, MappingSchema target)
        {
            // Names the entity relationship to map. It must already exist, because
            // BuildEntitySchema ran earlier in Build.
            XPathNavigator targetNavigator = relationshipMapNavigator.SelectSingleNode(_relationshipMapObjectRelationshipPath);
            if (targetNavigator == null)
            {
                throw new MappingSchemaException(Resources.MappingSchemaRelationshipMapMissingTarget);
            }
            string objectRelationshipName = targetNavigator.Value;
            EntityRelationship entityRelationship = target.EntitySchema.FindObjectRelationship(objectRelationshipName);
            if (entityRelationship == null)
            {
                throw new MappingSchemaException(Resources.MappingSchemaRelationshipMapInvalidTarget, objectRelationshipName);
            }

            // A many-to-many relationship needs two relational relationships, named by
            // ParentRelationship and ChildRelationship, instead of a single Relationship
            // attribute.
            if (entityRelationship.EntityRelationshipType == EntityRelationshipType.ManyToMany)
            {
                XPathNavigator parentRelationshipNavigator = relationshipMapNavigator.SelectSingleNode(_relationshipMapParentRelationshipPath);
                if (parentRelationshipNavigator == null)
                {
                    throw new MappingSchemaException(Resources.MappingSchemaRelationshipMapMissingParentRelationship, entityRelationship.Name);
                }

                string parentRelationshipName = parentRelationshipNavigator.Value;
                // Both names are resolved in target.RelationalSchema, and an unknown name throws
                // with that name.
                Relationship parentRelationship = target.RelationalSchema.FindRelationship(parentRelationshipName);
                if (parentRelationship == null)
                {
                    throw new MappingSchemaException(Resources.MappingSchemaRelationshipMapInvalidRelationship, parentRelationshipName);
                }

                XPathNavigator childRelationshipNavigator = relationshipMapNavigator.SelectSingleNode(_relationshipMapChildRelationshipPath);
                if (childRelationshipNavigator == null)
                {
                    throw new MappingSchemaException(Resources.MappingSchemaRelationshipMapMissingChildRelationship, entityRelationship.Name);
                }

                string childRelationshipName = childRelationshipNavigator.Value;
                Relationship childRelationship = target.RelationalSchema.FindRelationship(childRelationshipName);
                if (childRelationship == null)
                {
                    throw new MappingSchemaException(Resources.MappingSchemaRelationshipMapInvalidRelationship, childRelationshipName);
                }

                // The constructor takes the child relationship before the parent relationship.
                return new RelationshipMap(entityRelationship, childRelationship, parentRelationship);
            }

            // Every relationship type other than many-to-many uses the single Relationship
            // attribute, and any ParentRelationship or ChildRelationship attributes are ignored.
            XPathNavigator relationshipNavigator = relationshipMapNavigator.SelectSingleNode(_relationshipMapRelationshipPath);
            if (relationshipNavigator == null)
            {
                throw new MappingSchemaException(Resources.MappingSchemaRelationshipMapMissingRelationship, entityRelationship.Name);
            }

            string relationshipIdentifier = relationshipNavigator.Value;
            Relationship relationship = target.RelationalSchema.FindRelationship(relationshipIdentifier);
            if (relationship == null)
            {
                throw new MappingSchemaException(Resources.MappingSchemaRelationshipMapInvalidRelationship, relationshipIdentifier);
            }

            // This overload takes the relational relationship first and the entity relationship
            // second, the reverse of the many-to-many call above.
            return new RelationshipMap(relationship, entityRelationship);
        }
        #endregion
    }
}
