/*
 * Maps the entity schema to the relational schema through a process-wide instance that is built
 * once from an XML definition. It answers lookups of maps by entity, table, member, column or
 * name. GetSchema creates the instance under a static lock, choosing either a definition file on
 * disk or the embedded resource, and fills it through Read before publishing it as Current. Map
 * lookups, derived-map lists and inheritance chains are cached lazily in dictionaries guarded by
 * the same lock. Relationship lookups scan RelationshipMappings on every call, without locking or
 * caching.
 */
#region Using Directives

using System;
using System.Web.Hosting;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Linq;

using Welrero.CommunicationCentre.Core.EntityCore;
using Welrero.CommunicationCentre.Foundation.Query;

#endregion Using Directives

namespace Welrero.CommunicationCentre.Foundation.Persistence.Schema
{
    [Serializable]
    public class MappingSchema
    {
        #region Instance Variables

        // Optimizes the location of entity maps.
        Dictionary<Entity, Map> _mapDictionary = new Dictionary<Entity, Map>();
        // Optimizes the location of table maps.
        Dictionary<Table, Map> _tableMapDictionary = new Dictionary<Table, Map>();

        // Optimizes the retreival of derived maps by 'map name' and list of derived maps.
        Dictionary<string, List<Map>> _derivedMapsByMap = new Dictionary<string, List<Map>>();

        // Optimizes the retreival of the inheritance queue by the map name and queue.
        Dictionary<string, Queue<Map>> _inheritanceQueueByMapName = new Dictionary<string, Queue<Map>>();

        /// <summary>
        /// The lock is static, so every instance and GetSchema share it, and all cache access and
        /// singleton creation run one thread at a time.
        /// </summary>
        private static object _syncRoot = new Object();

        #endregion Instance Variables

        /// <summary>
        /// Starts with empty collections and a fresh EntitySchema, so lookups find nothing until
        /// Read has populated Mappings and RelationshipMappings.
        /// </summary>
        public MappingSchema(RelationalSchema relationalSchema)
        {
            Mappings = new List<Map>();
            this.RelationshipMappings = new Collection<RelationshipMap>();
            this.EntitySchema = new EntitySchema();
            this.RelationalSchema = relationalSchema;
        }

        /// <summary>
        /// MappingSchemaBuilder fills this instance in place. GetSchema calls this exactly once,
        /// before publishing the instance.
        /// </summary>
        public void Read(IXPathNavigable mappingSchemaDefinition)
        {
            MappingSchemaBuilder.Build(this, mappingSchemaDefinition);
        }

        public EntitySchema EntitySchema { get; private set; }
        public RelationalSchema RelationalSchema { get; private set; }

        public IList<Map> Mappings { get; private set; }

        /// <summary>
        /// A null entity yields null. On a cache miss, the method takes the first map whose entity
        /// has the same EntityType, so distinct Entity objects of one type resolve to the same map.
        /// Misses are not cached, so an unmapped entity is rescanned on every call.
        /// </summary>
        public Map FindMap(Entity entity)
        {
            lock (_syncRoot)
            {
                if (entity == null)
                {
                    return null;
                }

                Map map = null;
                _mapDictionary.TryGetValue(entity, out map);
                if (map == null)
                {
                    map = Mappings.
                           FirstOrDefault(m => m.Entity.EntityType.Equals(entity.EntityType));
                    if (map != null)
                    {
                        _mapDictionary.Add(entity, map);
                    }
                }
                return map;
            }
        }

        /// <summary>
        /// Uses the same cache-then-scan pattern as the entity overload, but matches tables with
        /// ==. There is no null check, so a null table makes the dictionary lookup throw
        /// ArgumentNullException.
        /// </summary>
        internal Map FindMap(Table table)
        {
            lock (_syncRoot)
            {
                Map map = null;
                _tableMapDictionary.TryGetValue(table, out map);
                if (map == null)
                {
                    map = Mappings.
                        FirstOrDefault(m => m.Table == table);
                    if (map != null)
                    {
                        _tableMapDictionary.Add(table, map);
                    }
                }
                return map;
            }
        }

        public IList<RelationshipMap> RelationshipMappings { get; private set; }

        /// <summary>
        /// Matches when the member is either the child or the parent side of the entity
        /// relationship. The first match in list order wins.
        /// </summary>
        internal RelationshipMap FindRelationshipMap(Member relationalMember)
        {
            return RelationshipMappings.
                    FirstOrDefault(r => r.EntityRelationship.ChildMember.Equals(relationalMember) ||
                                        r.EntityRelationship.ParentMember.Equals(relationalMember));
        }

        /// <summary>
        /// Checks the parent column of up to three joins per map, skipping any relationship that is
        /// null, and returns the first map with a match.
        /// </summary>
        internal RelationshipMap FindRelationshipMap(Column parentColumn)
        {
            return RelationshipMappings.
                            FirstOrDefault(r =>
                                (((r.Relationship != null) && r.Relationship.ColumnJoin.ParentColumn.Equals(parentColumn)) ||
                                ((r.ParentRelationship != null) && r.ParentRelationship.ColumnJoin.ParentColumn.Equals(parentColumn)) ||
                                ((r.ChildRelationship != null) && r.ChildRelationship.ColumnJoin.ParentColumn.Equals(parentColumn))));
        }

        /// <summary>
        /// Compares names ordinally, ignoring case.
        /// </summary>
        internal RelationshipMap FindRelationshipMapByObjectRelationship(string objectRelationshipName)
        {
            return RelationshipMappings.
                            FirstOrDefault(r => string.Equals(r.EntityRelationship.Name, objectRelationshipName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Maps with no Relationship are skipped, so a name that exists only on a parent or child
        /// relationship is not found.
        /// </summary>
        internal RelationshipMap FindRelationshipMapByRelationship(string relationshipName)
        {
            return RelationshipMappings.
                            FirstOrDefault(r => (r.Relationship != null) && string.Equals(r.Relationship.Name, relationshipName, StringComparison.OrdinalIgnoreCase));
        }

        public int SchemaVersion
        {
            get;
            internal set;
        }

        public string Version
        {
            get;
            internal set;
        }

        /// <summary>
        /// Returns all descendants in depth-first order, with each direct child followed by its own
        /// descendants. For example, if B and C are based on A and D is based on B, A yields [B, D,
        /// C]. The recursion re-enters the lock, which Monitor allows on the same thread. Results
        /// are cached by Name, and the cached list itself is returned.
        /// </summary>
        public IList<Map> GetDerivedMaps(Map map)
        {
            lock (_syncRoot)
            {
                if (map == null)
                {
                    throw new ArgumentNullException("map");
                }
                if (!_derivedMapsByMap.ContainsKey(map.Name))
                {
                    var derivedMaps = new List<Map>();
                    foreach (Map derivedMap in Mappings.Where(m => map.Equals(m.BasedOnMap)).ToList())
                    {
                        derivedMaps.Add(derivedMap);
                        derivedMaps.AddRange(GetDerivedMaps(derivedMap));
                    }
                    _derivedMapsByMap.Add(map.Name, derivedMaps);
                }
                return _derivedMapsByMap[map.Name];
            }
        }

        /// <summary>
        /// Builds the chain from the map up to its topmost base and returns it as a stack. For
        /// example, if C is based on B and B on A, the queue is [C, B, A], and the stack pushes
        /// them in that order, so A pops first. Each call returns a new stack over the cached
        /// queue. A null map throws NullReferenceException.
        /// </summary>
        public Stack<Map> GetInheritanceStack(Map map)
        {
            lock (_syncRoot)
            {
                if (!_inheritanceQueueByMapName.ContainsKey(map.Name))
                {
                    var inheritanceQueue = new Queue<Map>();
                    var m = map;
                    inheritanceQueue.Enqueue(m);
                    // An explicit BasedOnMap is followed first. The chain stops once an entity
                    // cannot inherit.
                    while (m.Entity.CanInherit)
                    {
                        Map bm = m.BasedOnMap;
                        if (bm == null)
                        {
                            // Without an explicit base, the loop walks up the CLR base types while
                            // they derive from BusinessObject. It takes the nearest ancestor type
                            // that has both an entity and a map.
                            var baseEntityType = m.Entity.EntityType.BaseType;
                            while ((bm == null) && typeof(BusinessObject).IsAssignableFrom(baseEntityType))
                            {
                                var baseEntity = this.EntitySchema.FindEntity(baseEntityType);
                                if (baseEntity != null)
                                {
                                    bm = FindMap(baseEntity);
                                }
                                baseEntityType = baseEntityType.BaseType;
                            }
                            // No mapped ancestor exists, so the chain ends at the current map.
                            if (bm == null)
                            {
                                break;
                            }
                        }
                        inheritanceQueue.Enqueue(bm);
                        m = bm;
                    }
                    _inheritanceQueueByMapName.Add(map.Name, inheritanceQueue);
                }
                return new Stack<Map>(_inheritanceQueueByMapName[map.Name]);
            }
        }

        #region Singleton

        /// <summary>
        /// Stays null until GetSchema has completed successfully once.
        /// </summary>
        private static MappingSchema _current;

        public static MappingSchema Current
        {
            get
            {
                return _current;
            }
        }

        /// <summary>
        /// Uses double-checked creation: the outer check skips the lock once the instance is built,
        /// and the inner check stops two threads from both building it. The relationalSchema
        /// argument is used only on the first successful call; later calls return the existing
        /// instance whatever is passed.
        /// </summary>
        internal static MappingSchema GetSchema(RelationalSchema relationalSchema)
        {
            if (_current == null)
            {
                lock (_syncRoot)
                {
                    if (_current == null)
                    {
                        var mappingSchema = new MappingSchema(relationalSchema);

                        string mappingSchemaPath = StaticResources.MappingSchemaPath;

                        // The embedded schema is used when no schema file can be found.
                        bool useResource = string.IsNullOrEmpty(mappingSchemaPath);

                        // A configured path that does not exist as given is resolved further.
                        // Under ASP.NET hosting, a path not starting with '~', '/' or '\' is
                        // prefixed with '/', so "Config/Map.xml" becomes "/Config/Map.xml" before
                        // MapPath turns it into a physical path.
                        if (!useResource && !File.Exists(mappingSchemaPath))
                        {
                            useResource = true;
                            if (HostingEnvironment.IsHosted)
                            {
                                char theFirstChar = mappingSchemaPath[0];
                                if ((theFirstChar != '~') && (theFirstChar != '/') && (theFirstChar != '\\'))
                                {
                                    mappingSchemaPath = @"/" + mappingSchemaPath;
                                }
                                mappingSchemaPath = HostingEnvironment.MapPath(mappingSchemaPath);
                                useResource = !File.Exists(mappingSchemaPath);
                            }
                            else
                            {
                                // Outside hosting, the method tries the application base directory
                                // and then, for a network deployment, the data directory. Any
                                // exception here leaves useResource true, so the embedded
                                // definition is used.
                                try
                                {
                                    var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, mappingSchemaPath);
                                    if (File.Exists(path))
                                    {
                                        mappingSchemaPath = path;
                                        useResource = false;
                                    }
                                    else if (ClickOnceDeployment.IsNetworkDeployed)
                                    {
                                        path = Path.Combine(ClickOnceDeployment.DataDirectory, mappingSchemaPath);
                                        if (File.Exists(path))
                                        {
                                            mappingSchemaPath = path;
                                            useResource = false;
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }

                        // If Read throws, _current stays null and the next call tries again from
                        // scratch.
                        if (useResource)
                        {
                            using (var reader = new StringReader(Resources.MappingSchema))
                            {
                                mappingSchema.Read(new XPathDocument(reader));
                            }
                        }
                        else
                        {
                            mappingSchema.Read(new XPathDocument(mappingSchemaPath));
                        }
                        // The barrier keeps the writes that built the schema from moving after
                        // publication, so callers reading _current without the lock never see a
                        // partly built instance.
                        Thread.MemoryBarrier();
                        _current = mappingSchema;
                        return mappingSchema;
                    }
                }
            }
            return _current;
        }

        #endregion Singleton
    }
}
