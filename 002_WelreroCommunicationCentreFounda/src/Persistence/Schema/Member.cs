/*
 * Maps one CLR member of an entity to its database name (its alias) and records whether it is a
 * key, whether it is lazily loaded and which relationship, if any, it is an end of. The reflected
 * MemberInfo is looked up from the declaring entity's type on first use and cached. Compile runs
 * the checks: the alias must resolve on the declaring type, must not match another member's name
 * or alias in the same entity, and a lazily loaded member needs an IValueHolder field; any failure
 * throws MappingSchemaException. Two members are equal when they share a declaring entity and an
 * exact name.
 */
#region

using System;
using System.Collections.Generic;
using System.Reflection;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Foundation.Properties;

#endregion

namespace Welrero.CommunicationCentre.Foundation.Persistence.Schema
{
    /// <summary>
    ///   Member describes a mapping between a member in the CLR and what it is
    ///   called in the database.
    /// </summary>
    [Serializable]
    public class Member
        : IEquatable<Member>
    {
        /// <summary>
        /// Cache for the MemberInfo getter; it stays null until a lookup succeeds.
        /// </summary>
        private MemberInfo _memberInfo;

        /// <summary>
        ///   Initializes a new instance of the <see cref = "Member" />
        ///   class.
        /// </summary>
        /// <param name = "declaringEntity">The declaring entity.</param>
        /// <param name = "name">The name of the member.</param>
        public Member(Entity declaringEntity, string name)
            : this(declaringEntity, name, false)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref = "Member" />
        ///   class.
        /// </summary>
        /// <param name = "declaringEntity">The declaring entity.</param>
        /// <param name = "name">The name.</param>
        /// <param name = "key">if set to <c>true</c> [key].</param>
        public Member(Entity declaringEntity, string name, bool key)
        {
            // Nothing is checked here; alias and lazy-load rules are enforced only when Compile
            // runs.
            DeclaringEntity = declaringEntity;
            Name = name;
            IsKey = key;
        }

        /// <summary>
        ///   Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; private set; }

        /// <summary>
        ///   Gets a value indicating whether this instance is this member a
        ///   member of an entity key.
        /// </summary>
        /// <value><c>true</c> if this instance is key; otherwise, <c>false</c>.</value>
        public bool IsKey { get; private set; }

        /// <summary>
        ///   Gets the declaring entity.
        /// </summary>
        /// <value>The declaring entity.</value>
        public Entity DeclaringEntity { get; private set; }

        /// <summary>
        ///   Gets the declaring type.
        /// </summary>
        /// <value>The declaring type.</value>
        internal Type DeclaringType
        {
            // Reads through DeclaringEntity, so a null EntityType makes MemberInfo return its
            // cached value and makes the alias type check return without checking.
            get { return DeclaringEntity.EntityType; }
        }

        /// <summary>
        ///   Gets or sets a value indicating whether [convert to local time].
        /// </summary>
        /// <value><c>true</c> if [convert to local time]; otherwise, <c>false</c>.</value>
        public bool ConvertToLocalTime { get; internal set; }

        /// <summary>
        ///   Gets the member info.
        /// </summary>
        /// <value>The member info.</value>
        public MemberInfo MemberInfo
        {
            get
            {
                // DeclaringType should only be null if the whole schema is serialized.
                if (!IsHidden && (DeclaringType != null) && (_memberInfo == null))
                {
                    _memberInfo = DeclaringType.GetMemberInfo(Name);
                }

                return _memberInfo;
            }
        }

        /// <summary>
        ///   Gets or sets the alias.
        /// </summary>
        /// <value>The alias.</value>
        public string Alias { get; internal set; }

        /// <summary>
        ///   Gets or sets a value indicating whether this instance is lazy
        ///   loaded.
        /// </summary>
        /// <value><c>true</c> if this instance is lazy loaded; otherwise, <c>false</c>.</value>
        public bool IsLazyLoadable { get; internal set; }

        /// <summary>
        ///   Gets or sets the value holder field.
        /// </summary>
        /// <value>The value holder field.</value>
        public FieldInfo ValueHolderField { get; internal set; }

        /// <summary>
        ///   Gets or sets the entity relationship.
        /// </summary>
        /// <value>The entity relationship.</value>
        public EntityRelationship EntityRelationship { get; internal set; }

        /// <summary>
        ///   Gets a value indicating whether this instance is relational.
        /// </summary>
        /// <value><c>true</c> if this instance is relational; otherwise, <c>false</c>.</value>
        public bool IsRelational
        {
            get { return (EntityRelationship != null); }
        }

        /// <summary>
        ///   Gets a value indicating whether this member is the parent end of
        ///   its relationship.
        /// </summary>
        public bool IsParentSide
        {
            // Member does not overload ==, so this is a reference comparison; another Member with
            // the same entity and name does not count as the parent end.
            get { return (EntityRelationship != null) && (EntityRelationship.ParentMember == this); }
        }

        public Member LinkedMember
        {
            get
            {
                // A member outside any relationship has no opposite end.
                if (!IsRelational)
                {
                    return null;
                }

                EntityRelationship relationship = EntityRelationship;
                // Returns the other end of the relationship: called on the child member it yields
                // ParentMember, and called on the parent member it yields ChildMember.
                if (relationship.ParentMember != this)
                {
                    return relationship.ParentMember;
                }

                return relationship.ChildMember;
            }
        }

        /// <summary>
        ///   Gets or sets a value indicating whether this instance is
        ///   internal.
        /// </summary>
        /// <value><c>true</c> if this instance is internal; otherwise, <c>false</c>.</value>
        internal bool IsHidden { get; set; }

        /// <summary>
        ///   Compiles this instance.
        /// </summary>
        internal void Compile()
        {
            // Alias checks run first against the CLR type and then against the entity's other
            // members, so the first failure found determines which error is reported.
            ValidateDeclaringType(DeclaringType);
            ValidateDeclaringClass(DeclaringEntity);

            if (IsLazyLoadable)
            {
                // Fails when the field is missing or when its type cannot be assigned to
                // IValueHolder.
                if ((ValueHolderField == null) || (!typeof(IValueHolder).IsAssignableFrom(ValueHolderField.FieldType)))
                {
                    throw new MappingSchemaException(
                        Resources.MappingSchemaLazyLoadedInvalidMember, Name, DeclaringType.FullName);
                }
            }
        }

        internal void ValidateDeclaringType(Type type)
        {
            if (type == null)
            {
                return;
            }

            // A null or empty alias means the member keeps its own name, so there is nothing to
            // validate.
            if ((Alias != null) && (Alias.Length > 0))
            {
                // Throws MappingSchemaAliasNotPublicMember when the declaring type yields no
                // member info for the alias.
                if (type.GetMemberInfo(Alias, false, true) == null)
                {
                    throw new MappingSchemaException(
                        Resources.MappingSchemaAliasNotPublicMember, DeclaringEntity.EntityType.FullName, Name, Alias);
                }
            }
        }

        internal void ValidateDeclaringClass(Entity entity)
        {
            if (entity == null)
            {
                return;
            }

            if ((Alias != null) && (Alias.Length > 0))
            {
                // The Alias should not be a member name

                IList<Member> members = entity.FindMembers(
                    delegate(Member candidate)
                    {
                        // The member itself is excluded, and names are compared ignoring case; for
                        // example, an alias "CustomerId" clashes with another member named
                        // "customerid".
                        return (this != candidate && String.Equals(Alias, candidate.Name, StringComparison.OrdinalIgnoreCase));
                    });

                // The result is tested for null as well as for emptiness before an error is
                // raised.
                if (members != null && members.Count > 0)
                {
                    throw new MappingSchemaException(
                        Resources.MappingSchemaAliasIsMember, DeclaringEntity.EntityType.FullName, Name, Alias);
                }

                // The Alias should be unique

                members = entity.FindMembers(
                    delegate(Member candidate)
                    {
                        // Any other member carrying the same alias, ignoring case, is a duplicate.
                        // Whichever of the two members compiles first raises the error.
                        return (
                            this != candidate && String.Equals(Alias, candidate.Alias, StringComparison.OrdinalIgnoreCase));
                    });

                if (members != null && members.Count > 0)
                {
                    throw new MappingSchemaException(
                        Resources.MappingSchemaDuplicateAlias, DeclaringEntity.EntityType.FullName, Alias);
                }
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Member);
        }

        /// <summary>
        /// Alias, key and lazy-load flags are ignored. Names are compared ordinally and
        /// case-sensitively, and Object.Equals lets both declaring entities be null.
        /// </summary>
        public bool Equals(Member other)
        {
            return (other != null
                    && Object.Equals(DeclaringEntity, other.DeclaringEntity)
                    && Name == other.Name);
        }

        public override int GetHashCode()
        {
            // Combines the same two values that Equals compares, so equal members hash alike.
            return (DeclaringEntity.GetHashCode() ^ Name.GetHashCode());
        }
    }
}
