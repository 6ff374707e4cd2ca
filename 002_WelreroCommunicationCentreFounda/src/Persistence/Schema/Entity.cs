/*
 * Describes one mapped .NET type and the members it declares. When CanInherit is set, the member
 * lists are combined with the base type's entity, which is found through the mapping schema and
 * recursed into. The combined list is used to find and cache the key member, and Compile walks it
 * but compiles only the members this entity declares. Two entities are equal when they describe
 * the same EntityType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Welrero.CommunicationCentre.Foundation.Persistence.Schema
{
    [Serializable]
    public class Entity: IEquatable<Entity>
    {
        #region Fields

        /// <summary>
        /// Static, so one lock serialises AllMembers for every Entity; the recursive base-class
        /// call takes the same lock again on the same thread, which Monitor allows.
        /// </summary>
        private static Object _syncRoot = new Object();
        private List<Member> _allMembers;
        private Entity _baseClass;
        private List<Member> _members;
        private Member _keyMember;
        private ConcurrentDictionary<string, string> _aliasMap;

        #endregion

        #region Constructor

        public Entity(MappingSchema schema, Type entityType)
        {
            this.MappingSchema = schema;
            this.EntityType = entityType;
            _members = new List<Member>();
            _aliasMap = new ConcurrentDictionary<string, string>();
        }
        #endregion

        #region Properties

        public Type EntityType { get; private set; }
        public bool CanInherit { get; internal set; }

        #endregion

        #region Methods

        /// <summary>
        /// True for the same type, or for a subclass whose entity has CanInherit set; for example,
        /// with B derived from A, A.IsDescendantOrSelf(B) is true only when B.CanInherit is true.
        /// </summary>
        public bool IsDescendantOrSelf(Entity entity)
        {
            if (entity == null) return false;
            if (entity.EntityType == this.EntityType) return true;
            if (entity.CanInherit && this.EntityType.IsAssignableFrom(entity.EntityType)) return true;
            return false;
        }
            
        #endregion

        #region Internal properties

        internal List<Member> AllMembers
        {
            get
            {
                lock (_syncRoot)
                {
                    // The list is rebuilt on every read, so members added later still appear.
                    _allMembers = new List<Member>();
                    _allMembers.AddRange(_members);

                    if (this.CanInherit)
                    {
                        // The base entity is looked up from the direct .NET base type once and
                        // then reused.
                        if (_baseClass == null) _baseClass = this.MappingSchema.EntitySchema.FindEntity(EntityType.BaseType);
                        // Own members come before inherited ones, so a Find over this list returns
                        // a declared member before an inherited one of the same kind.
                        _allMembers.AddRange(_baseClass.AllMembers);
                    }
                    return _allMembers;
                }
            }
        }

        public IList<Member> Members
        {
            get { return _members; }
        }

        public IList<Member> FindMembers(Predicate<Member> filter)
        {
            return _members.FindAll(filter);
        }

        public Member FindMember(string name)
        {
            // Only declared members are searched, and Alias or Name match ignoring case; the first
            // match in list order wins.
            return _members.Find(candidate => (
                                               string.Equals(name, candidate.Alias, StringComparison.OrdinalIgnoreCase) ||
                                               string.Equals(name, candidate.Name, StringComparison.OrdinalIgnoreCase)));
        }

        internal Member KeyMember
        {
            get
            {
                // Only a found key is cached; if no member is a key, the search runs again on each
                // read.
                if (_keyMember == null)
                {
                    _keyMember = AllMembers.Find(member => member.IsKey);
                }
                return _keyMember;
            }
        }

        public ConcurrentDictionary<string, string> AliasMap
        {
            get { return _aliasMap; }
        }

        internal MappingSchema MappingSchema { get; private set; }

        #endregion

        internal void Compile()
        {
            if (this.EntityType == null) return;
            this.AllMembers.ForEach(member =>
            {
                // Inherited members are skipped here so that each member is compiled by its
                // declaring entity only.
                if (member.DeclaringEntity == this) member.Compile();
            });
        }

        public bool Equals(Entity other)
        {
            if(other == null)
            {
                return false;
            }
            // Schema is ignored, so entities from different schemas describing the same type
            // compare equal, consistent with GetHashCode.
            return other.EntityType.Equals(this.EntityType);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Entity);
        }

        public override int GetHashCode()
        {
            return this.EntityType.GetHashCode();
        }
    }
}
