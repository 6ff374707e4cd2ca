/*
 * Holds the object-side mapping: the list of entities and the entity relationships between them.
 * Lookups find an entity by type or by short type name, and a relationship by name ignoring case.
 * Compile asks each entity to compile itself and then checks that it has a key. GetEntityForType
 * adds a cache keyed by full type name, guarded by a lock shared by all schema instances.
 */
using System;
using System.Collections.Generic;
using Welrero.CommunicationCentre.Foundation.Persistence.Common;
using Welrero.CommunicationCentre.Foundation.Properties;

namespace Welrero.CommunicationCentre.Foundation.Persistence.Schema
{
    [Serializable]
    public class EntitySchema
    {
        #region Fields
        private List<Entity> _entities;
        private List<EntityRelationship> _objectRelationships;
        private Dictionary<string, Entity> _entitiesForTypes = new Dictionary<string, Entity>();
        /// <summary>
        /// Static, so all EntitySchema instances share this one lock.
        /// </summary>
        private static object _syncRoot = new object();
        #endregion

        #region Properties
        public IList<Entity> Entities
        {
            get { return _entities; }
        }

        public IList<EntityRelationship> EntityRelationships
        {
            get { return _objectRelationships; }
        }  
        #endregion
        
        #region Methods

        public EntitySchema()
        {
            _entities = new List<Entity>();
            _objectRelationships = new List<EntityRelationship>();
        }

        public Entity FindEntity(Type entityType)
        {
            if (entityType == null) return null;
            return _entities.Find(candidate => candidate.EntityType.Equals(entityType));
        }

        internal Entity FindEntity(string entityName)
        {
            if (entityName == null || entityName.Length == 0) return null;
            // Matches the short type name with a case-sensitive comparison and returns the first
            // hit, so two entities whose types share a short name resolve to the first one.
            return _entities.Find(candidate => candidate.EntityType.Name.Equals(entityName));
        }
        
        public EntityRelationship FindObjectRelationship(string name)
        {
            return _objectRelationships.Find(candidate => String.Equals(candidate.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal void Compile()
        {
            foreach (Entity entity in this.Entities)
            {
                entity.Compile();
                // An entity with no members may have no key; any entity with members and no key
                // member stops compilation.
                if (entity.KeyMember == null && entity.Members.Count > 0)
                    throw new MappingSchemaException(Resources.MappingSchemaClassWithoutKeyDefinition, entity.EntityType.FullName);
            }
        }

        internal Entity GetEntityForType(Type type)
        {
            if (type == null) return null;
            lock (_syncRoot)
            {
                // Only types that are found get cached, so an unknown type is searched in the list
                // again on every call.
                if (!_entitiesForTypes.ContainsKey(type.FullName))
                {
                    Entity entity = _entities.Find(e => e.EntityType == type);
                    if (entity != null && !_entitiesForTypes.ContainsKey(type.FullName))
                    {
                        try
                        {
                            _entitiesForTypes.Add(type.FullName, entity);
                        }
                        catch (System.ArgumentException)
                        {
                        }
                    }
                }
            }
            // Because the cache key is FullName, two types with the same full name share one
            // cached entity.
            return _entitiesForTypes.ContainsKey(type.FullName) ? _entitiesForTypes[type.FullName] : null;
        }
        #endregion
    }
}
