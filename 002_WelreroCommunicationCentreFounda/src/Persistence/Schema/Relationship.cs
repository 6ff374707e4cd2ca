/*
 * Immutable description of a named link from a parent table to a child table through a column
 * join.
 */
using System;

namespace Welrero.CommunicationCentre.Foundation.Persistence.Schema
{
    [Serializable]
    public class Relationship
    {
        /// <summary>
        /// Values are stored as given, with no null checks.
        /// </summary>
        public Relationship(string name, Table parent, Table child, ColumnJoin join)
        {
            this.Child = child;
            this.Name = name;            
            this.Parent = parent;            
            this.ColumnJoin = join;            
        }
        
        public string Name { get; private set; }
        public Table Parent { get; private set; }
        public Table Child { get; private set; }
        public ColumnJoin ColumnJoin { get; private set; }        
    }
}
