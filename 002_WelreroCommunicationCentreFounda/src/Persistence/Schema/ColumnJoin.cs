/*
 * Pairs a parent column with a child column as the two sides of a join. Both are fixed at
 * construction and exposed read-only. MappingSchema finds relationship maps by comparing the
 * parent side.
 */
#region Using Directives

using System;
using System.Xml.Schema;
using System.Xml.Serialization;

#endregion Using Directives

namespace Welrero.CommunicationCentre.Foundation.Persistence.Schema
{
    [Serializable]
    public class ColumnJoin
    {
        private Column _parentColumn;
        private Column _childColumn;

        public ColumnJoin(Column parentColumn, Column childColumn)
        {
            _parentColumn = parentColumn;
            _childColumn = childColumn;
        }

        public Column ParentColumn
        {
            get { return _parentColumn; }
        }

        public Column ChildColumn
        {
            get { return _childColumn; }
        }
    }
}
