/*
 * Identifies a stored object by its entity and key value. Two keys are equal when either entity is
 * the other or descends from it, and the key members and key values are equal, so a key for a base
 * entity can match one for a derived entity with the same id. The hash is computed once from the
 * key value alone, so such matching keys hash alike, then cached.
 */
using System;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;

namespace Welrero.CommunicationCentre.Foundation.Persistence
{
    public class ObjectKey : IEquatable<ObjectKey>
    {
        private int _hash;

        internal ObjectKey(Entity entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");

            Entity = entity;
            KeyMember = Entity.KeyMember;
            // -1 marks the hash as not yet computed.
            _hash = -1;
        }

        internal Entity Entity { get; private set; }

        internal Type Type
        {
            get
            {
                return Entity.EntityType;
            }
        }

        public object KeyValue {get; set;}

        public Member KeyMember { get; private set; }

        internal bool Validate()
        {
            return Validate(true);
        }

        /// <summary>
        /// Fails when the entity has no EntityType, or when KeyValue is null or DBNull.Value; by
        /// default the failure throws ContextException instead of returning false.
        /// </summary>
        internal bool Validate(bool throwOnError)
        {
            if (Type == null)
            {
                if (throwOnError)
                    throw new ContextException("Empty object key type.");
                else
                    return false;
            }

            if (KeyValue == null || KeyValue == System.DBNull.Value)
            {
                if (throwOnError)
                    throw new ContextException("Cannot create key with null values.");
                else
                    return false;
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ObjectKey);
        }

        public bool Equals(ObjectKey other)
        {
            if (other == null)
                return false;

            // The entities need only share a line of descent, in either direction; keys of
            // unrelated entities never match, even with equal key values.
            if (!other.Entity.IsDescendantOrSelf(this.Entity) && !this.Entity.IsDescendantOrSelf(other.Entity))
            {
                return false;
            }

            if (!object.Equals(this.KeyMember, other.KeyMember))
            {
                return false;
            }

            if (!object.Equals(this.KeyValue, other.KeyValue))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Computed on first call and cached, so KeyValue must be set before the key is hashed;
        /// later changes leave the hash as it was. String values are trimmed first, so ' 42' and
        /// '42' hash alike. A null KeyValue throws NullReferenceException here, which Validate
        /// rules out.
        /// </summary>
        public override int GetHashCode()
        {
            if (_hash == -1)
            {
                _hash = 0;
                string stringValue = this.KeyValue as string;
                if (stringValue != null)
                {
                    _hash ^= stringValue.Trim().GetHashCode();
                }
                else
                {
                    _hash ^= this.KeyValue.GetHashCode();
                }
            }
            return _hash;
        }
    }
}
