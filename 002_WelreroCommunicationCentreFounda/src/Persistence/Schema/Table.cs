/*
 * Describes a database table as a name, a list of columns and an optional primary key column.
 * Columns can be looked up by name ignoring case, and tables are equal when their names match
 * exactly.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Welrero.CommunicationCentre.Foundation.Persistence.Schema
{
    /// <summary>
    ///   Table.
    /// </summary>
    [Serializable]
    public class Table
        : IEquatable<Table>
    {
        private string _name;
        /// <summary>
        /// Created empty by the constructor and returned directly by Columns, so callers add
        /// columns through that property.
        /// </summary>
        private List<Column> _columns;

        public Table(string name)
        {
            _name = name;
            _columns = new List<Column>();
        }


        /// <summary>
        ///   Gets the table name.
        /// </summary>
        /// <value>The name of the table.</value>
        public string Name
        {
            get { return _name; }
        }

        public Column PrimaryKey { get; internal set; }

        public IList<Column> Columns
        {
            get { return _columns; }
        }

        public Column FindColumn(string name)
        {
            // Returns the first column whose name matches ignoring case, or null when there is
            // none.
            return _columns.Find(delegate(Column candidate) { return String.Equals(candidate.Name, name, StringComparison.OrdinalIgnoreCase); });
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Table);
        }

        public bool Equals(Table other)
        {
            // Default string equality is ordinal and case-sensitive, so "Orders" and "orders" are
            // different tables here.
            return (other != null && Name.Equals(other.Name));
        }
    }
}
