/*
 * Binds an Entity to a Table through a list of column maps. Lookups by member or by column search
 * that list and cache hits in dictionaries; misses are not cached. BasedOnMap links a map to the
 * map of its base entity, and the inherited lookups walk that chain until one map answers.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Foundation.Persistence.Schema
{
    [Serializable]
    public class Map: IEquatable<Map>
    {
        /// <summary>
        /// Static, so lookups on all Map instances share one lock.
        /// </summary>
        private static Object _syncRoot = new Object();
        private List<ColumnMap> _columnMaps;
        private Dictionary<Member, ColumnMap> _columnMapsByMemberDictionary;
        private Dictionary<Column, ColumnMap> _columnMapsByColumnDictionary;

        public Map(string name)
        {
            this.Name = name;
            _columnMaps = new List<ColumnMap>();
            _columnMapsByColumnDictionary = new Dictionary<Column, ColumnMap>();
            _columnMapsByMemberDictionary = new Dictionary<Member, ColumnMap>();
        }

        #region Public properties

        public string Name { get; private set; }
        public Table Table { get; internal set; }
        public Entity Entity { get; internal set; }
        public Map BasedOnMap { get; internal set; }
        public Relationship BasedOnRelationship { get; internal set; }

        public IList<ColumnMap> ColumnMaps => _columnMaps;

        #endregion

        #region Methods

        public ColumnMap FindColumnMap(Member member)
        {
            lock (_syncRoot)
            {
                // A null member returns null without touching the cache.
                if (member == null) { return null; }
                if (!_columnMapsByMemberDictionary.ContainsKey(member))
                {
                    // Matching is by member name, case-sensitive, but the cache key is the Member
                    // instance, so members with equal names from different entities each get their
                    // own cache entry pointing to the same column map.
                    ColumnMap foundColumnMap = _columnMaps.Find(c => c.Member.Name.Equals(member.Name));
                    if (foundColumnMap != null)
                    {
                        _columnMapsByMemberDictionary.Add(member, foundColumnMap);
                    }
                    else
                    {
                        return null;
                    }
                }
                return _columnMapsByMemberDictionary[member];
            }
        }

        /// <summary>
        /// Recursion stops at the first map with a match or at a map without BasedOnMap, which
        /// returns null.
        /// </summary>
        internal ColumnMap GetInheritedColumnMapForMember(Member m)
        {
            ColumnMap columnMap = this.FindColumnMap(m);

            if ((columnMap == null) && (this.BasedOnMap != null))
            {
                columnMap = this.BasedOnMap.GetInheritedColumnMapForMember(m);
            }

            return columnMap;
        }

        internal ColumnMap GetColumnMapForColumn(Column c)
        {
            lock (_syncRoot)
            {
                if (!_columnMapsByColumnDictionary.ContainsKey(c))
                {
                    // Column does not overload ==, so this compares references, while the cache
                    // dictionary keys on Column.Equals.
                    ColumnMap foundColumnMap = _columnMaps.Find(cm => cm.Column == c);
                    if (foundColumnMap != null)
                    {
                        // A duplicate key makes Add throw ArgumentException; it is caught so that
                        // the existing entry is kept.
                        if(!_columnMapsByColumnDictionary.ContainsKey(c))
                        {
                            try { _columnMapsByColumnDictionary.Add(c, foundColumnMap); }
                            catch (ArgumentException)
                            {
                                //there is no add to concurrent dictionary, the way it happens add to _columnMapsByColumnDictionary might not be threadsafe
                            }
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                return _columnMapsByColumnDictionary[c];
            }
        }

        internal ColumnMap GetInheritedColumnMapForColumn(Column c)
        {
            ColumnMap columnMap = this.GetColumnMapForColumn(c);

            if ((columnMap == null) && (this.BasedOnMap != null))
            {
                // The base map is searched with the child column of BasedOnRelationship's column
                // join, not with c, so BasedOnRelationship must be set whenever BasedOnMap is.
                columnMap = this.BasedOnMap.GetInheritedColumnMapForColumn(BasedOnRelationship.ColumnJoin.ChildColumn);
            }

            return columnMap;
        }

        public override string ToString()
        {
            return this.Name;
        }

        #region IEquatable implementation

        public override bool Equals(object obj)
        {
            return Equals(obj as Map);
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        /// <summary>
        /// Maps are identified by name alone, compared ordinally, matching GetHashCode.
        /// </summary>
        public bool Equals(Map other)
        {
            return other != null && String.Equals(this.Name, other.Name, StringComparison.Ordinal);
        }

        #endregion

        #endregion
    }
}
