/*
 * Holds the database side of the mapping: tables and named relationships, with lookups that return
 * the first match by name ignoring case. Relationships can also be found by the parent column of
 * their column join.
 */
using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Foundation.Persistence.Schema
{
    [Serializable]
    public class RelationalSchema
    {    
        #region Fields        
        private List<Table> _tables;        
        private List<Relationship> _relationships;
        #endregion

        #region Properties
        public IList<Table> Tables
        {
            get
            {
                return _tables;
            }
        }        

        public IList<Relationship> Relationships
        {
            get
            {
                return _relationships;
            }
        }
        #endregion

        #region Methods
        public RelationalSchema()
        {
            _tables = new List<Table>();            
            _relationships = new List<Relationship>();
        }

        public Table FindTable(string name)
        {
            return _tables.Find(candidate => String.Equals(candidate.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public Relationship FindRelationship(string name)
        {
            return _relationships.Find(candidate => String.Equals(candidate.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal Relationship FindRelationshipByParentColumn(Column parentColumn)
        {
            // Relationships without a ColumnJoin are skipped, so they can never be found through
            // this lookup.
            return _relationships.Find(candidate => (candidate.ColumnJoin != null) && (candidate.ColumnJoin.ParentColumn.Equals(parentColumn)));
        }
        #endregion
    }
}
