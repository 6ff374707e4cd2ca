/*
 * Abstract base for turning rows of a DbDataReader into business objects; subclasses supply
 * BuildObjectKey and BuildBusinessObject. It lazily works out, once per builder, which result
 * column feeds each mapped member: plain columns come from every map on the inheritance stack, and
 * relational members are added from the session schema's relationship maps. Result columns are
 * named "<table>_<column>". Reading KeySetter or BusinessPropertySetters first triggers the same
 * computation, which fills both the key setter and the full setter dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data.Common;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Foundation.Persistence.Common
{
    public abstract class BusinessObjectBuilder
    {
        internal TimeSpan _spentAddingToContext;
        internal TimeSpan _spentSettingManagers;

        /// <summary>
        /// Describes how one member is filled from one result column; relational setters also carry
        /// the entity the column points to.
        /// </summary>
        protected internal struct BusinessPropertySetter : IEquatable<BusinessPropertySetter>
        {
            public BusinessPropertySetter(Member member, string columnName, Type propertyType, ConversionOptions conversionOptions)
                : this()
            {
                if (member == null)
                    throw new ArgumentNullException("member");

                if (columnName == null)
                    throw new ArgumentNullException("columnName");

                // Trimming first means a blank or whitespace-only name is rejected just like a
                // null one.
                columnName = columnName.Trim();
                if (columnName.Length == 0)
                    throw new ArgumentNullException("columnName");

                if (propertyType == null)
                    throw new ArgumentNullException("propertyType");

                this.Member = member;
                this.ColumnName = columnName;
                this.IsRelational = false;
                this.PropertyType = propertyType;
                this.ConversionOptions = conversionOptions;
            }

            /// <summary>
            /// Relational variant: the property type is the related entity's type, and IsRelational
            /// and RelatedEntity are set after the base constructor runs.
            /// </summary>
            public BusinessPropertySetter(Member member, string columnName, Entity relatedEntity, ConversionOptions conversionOptions)
                : this(member, columnName, relatedEntity.EntityType, conversionOptions)
            {
                if (relatedEntity == null)
                    throw new ArgumentNullException("relatedEntity");

                this.IsRelational = true;
                this.RelatedEntity = relatedEntity;
            }

            public Member Member { get; private set; }
            public string ColumnName { get; private set; }
            public bool IsRelational { get; private set; }
            public Type PropertyType { get; private set; }
            public ConversionOptions ConversionOptions { get; private set; }
            public Entity RelatedEntity { get; private set; }

            public override bool Equals(object obj)
            {
                if (!(obj is BusinessPropertySetter))
                {
                    return false;
                }
                else
                {
                    return this.Equals((BusinessPropertySetter)obj);
                }
            }

            public override int GetHashCode()
            {
                // Combines every field used by Equals with XOR; RelatedEntity is skipped when
                // null, which is the case for every non-relational setter.
                int hashCode = this.Member.GetHashCode();
                hashCode ^= this.ColumnName.GetHashCode();
                hashCode ^= this.IsRelational.GetHashCode();
                hashCode ^= this.PropertyType.GetHashCode();
                hashCode ^= this.ConversionOptions.GetHashCode();
                if (RelatedEntity != null)
                {
                    hashCode ^= this.RelatedEntity.GetHashCode();
                }
                return hashCode;
            }

            public bool Equals(BusinessPropertySetter other)
            {
                // !(a ^ b) is true only when both IsRelational flags match; the other five fields
                // are compared with Object.Equals, so two null RelatedEntity values count as
                // equal.
                return Object.Equals(this.Member, other.Member) &&
                       Object.Equals(this.ColumnName, other.ColumnName) &&
                       !(this.IsRelational ^ other.IsRelational) &&
                       Object.Equals(this.PropertyType, other.PropertyType) &&
                       Object.Equals(this.ConversionOptions, other.ConversionOptions) &&
                       Object.Equals(this.RelatedEntity, other.RelatedEntity);
            }

            public static bool operator ==(BusinessPropertySetter value1, BusinessPropertySetter value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(BusinessPropertySetter value1, BusinessPropertySetter value2)
            {
                return !(value1 == value2);
            }
        }

        #region Fields
        /// <summary>
        /// Nullable so that "not computed yet" can be told apart from a computed setter; it stays
        /// empty if no column map's member equals the entity's key member.
        /// </summary>
        private BusinessPropertySetter? _keySetter;
        private ConcurrentDictionary<Member, BusinessPropertySetter> _businessPropertySetters;
        #endregion

        public Map Map { get; private set; }
        public Session Session { get; private set; }

        public abstract ObjectKey BuildObjectKey(DbDataReader reader);
        public abstract BusinessObject BuildBusinessObject(DbDataReader reader);

        protected BusinessObjectBuilder(Session session, Map map) : base()
        {
            this.Session = session;
            this.Map = map;
        }

        protected Stack<Map> InheritanceStack
        {
            get
            {
                return MappingSchema.Current.GetInheritanceStack(Map);
            }
        }

        /// <summary>
        /// If no key member was found during the computation, _keySetter has no value and reading
        /// Value throws InvalidOperationException.
        /// </summary>
        protected internal BusinessPropertySetter KeySetter
        {
            get
            {
                if (!_keySetter.HasValue)
                {
                    GetBusinessPropertySetters();
                }

                return _keySetter.Value;
            }
        }

        protected internal ConcurrentDictionary<Member, BusinessPropertySetter> BusinessPropertySetters
        {
            get
            {
                if (_businessPropertySetters == null)
                {
                    GetBusinessPropertySetters();
                }

                return _businessPropertySetters;
            }
        }

        /// <summary>
        /// Fills both cached fields; it is called by whichever of KeySetter or
        /// BusinessPropertySetters is read first.
        /// </summary>
        private void GetBusinessPropertySetters()
        {
            Stack<Map> maps = this.InheritanceStack;

            ConcurrentDictionary<Member, BusinessPropertySetter> businessPropertySetters = new ConcurrentDictionary<Member, BusinessPropertySetter>();

            //iterate over stack and create a map of the base tables for each map tables name so that base columns
            // have the proper table name in the select statement
            Dictionary<Table, string> baseTableMap = new Dictionary<Table, string>();

            // Popping empties the stack, so this relies on InheritanceStack handing back a new
            // stack on each read.
            while (maps.Count != 0)
            {
                Map map = maps.Pop();
                // Dictionary.Add throws on a repeated key, so each map on the stack must use a
                // distinct table.
                baseTableMap.Add(map.Table, map.Table.Name);
                ((List<ColumnMap>)map.ColumnMaps).ForEach(columnMap =>
                {
                    // The first map popped that maps a member wins; later maps cannot override it.
                    if (!businessPropertySetters.ContainsKey(columnMap.Member))
                    {
                        // Example: table "Customer" and column "Id" give the result column
                        // "Customer_Id".
                        BusinessPropertySetter setter = new BusinessPropertySetter(
                                                            columnMap.Member,
                                                            map.Table.Name + "_" + columnMap.Column.Name,
                                                            columnMap.Member.MemberInfo.GetMemberType(),
                                                            columnMap.Member.ConvertToLocalTime ? ConversionOptions.ToLocalTime : ConversionOptions.None
                                                            );

                        if (columnMap.Member.Equals(this.Map.Entity.KeyMember))
                            _keySetter = setter;
                        businessPropertySetters.TryAdd(columnMap.Member, setter);
                    }
                });
            }

            //iterate over relational members
            MappingSchema schema = this.Session.Schema;
            // Relational members are resolved through Session.Schema, whereas the inheritance
            // stack came from MappingSchema.Current.
            this.Map.Entity.AllMembers.FindAll(candidate => candidate.IsRelational).ForEach(
                relationalMember =>
                {
                    if (!businessPropertySetters.ContainsKey(relationalMember))
                    {
                        // only add relationships for those directions

                        // Both
                        if (relationalMember.EntityRelationship.EntityRelationshipType == EntityRelationshipType.Both
                                // OR
                                || ((relationalMember.IsParentSide
                                        // where this member is the parent side
                                        && relationalMember.EntityRelationship.EntityRelationshipType == EntityRelationshipType.ManyToOne)
                                    || (!relationalMember.IsParentSide
                                        // where this member is the child side
                                        && relationalMember.EntityRelationship.EntityRelationshipType == EntityRelationshipType.OneToMany)))
                        {
                            // A setter is made only for a relationship of type Both, a parent-side
                            // member of a ManyToOne, or a child-side member of a OneToMany; any
                            // other member is skipped.
                            RelationshipMap relationshipMap = schema.FindRelationshipMapByObjectRelationship(relationalMember.EntityRelationship.Name);

                            if (relationshipMap == null)
                            {
                                throw new MappingSchemaException("Missing required RelationshipMap for relational member {0}.{1}", relationalMember.DeclaringType.Name, relationalMember.Name);
                            }

                            // A parent-side member points at the child entity and reads the parent
                            // table's join column; a child-side member points at the parent entity
                            // and reads the child table's join column.
                            Entity relatedEntity = relationalMember.IsParentSide ? relationshipMap.EntityRelationship.Child : relationshipMap.EntityRelationship.Parent;
                            Table tableWithColumn = relationalMember.IsParentSide ? relationshipMap.Relationship.Parent : relationshipMap.Relationship.Child;

                            // The indexer throws KeyNotFoundException if the table holding the
                            // join column is not one of the inheritance stack's tables.
                            string columnName = baseTableMap[tableWithColumn] + "_" + (relationalMember.IsParentSide ? relationshipMap.Relationship.ColumnJoin.ParentColumn.Name : relationshipMap.Relationship.ColumnJoin.ChildColumn.Name);


                            BusinessPropertySetter setter = new BusinessPropertySetter(
                                                        relationalMember
                                                        , columnName
                                                        , relatedEntity
                                                        , ConversionOptions.None
                                                        );
                            businessPropertySetters.TryAdd(relationalMember, setter);
                        }
                    }
                });

            // Assigned only after the dictionary is complete, so BusinessPropertySetters never
            // hands out a partly filled dictionary.
            _businessPropertySetters = businessPropertySetters;
        }
    }
}
