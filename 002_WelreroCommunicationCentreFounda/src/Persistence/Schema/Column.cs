/*
 * Describes one table column by name, DbType and nullability. Identity is the column name plus the
 * owning table's name, both compared case-sensitively. IsPrimaryKey relies on that identity, not
 * on reference.
 */
using System;
using System.Data;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Foundation.Persistence.Schema
{
    [Serializable]
    public class Column: IEquatable<Column>
    {
        #region Constructor

        /// <summary>
        /// SqlDbType is converted to DbType through SqlHelper, and columns built this way are
        /// always nullable.
        /// </summary>
        public Column(Table table, string name, SqlDbType type)
            : this(table, name, SqlHelper.GetDbTypeForSqlDbType(type), true)
        {
        }

        public Column(Table table, string name, DbType type, bool isNullable)
        {
            Name = name;
            ColumnType = type;
            IsNullable = isNullable;
            // The properties are assigned first, so a null table throws before Table is set.
            if(table == null) { throw new ArgumentNullException("table"); }
            this.Table = table;
        }
        #endregion

        public DbType ColumnType { get; private set; }
        public bool IsNullable { get; private set; }
        public string Name { get; private set; }
        public Table Table { get; private set; }

        public virtual bool IsPrimaryKey
        {
            get
            {
                // Uses value equality, so a separate Column instance with the same name and table
                // name still counts as the primary key.
                return Table.PrimaryKey.Equals(this);
            }
        }


        #region IEquatable<Column> Members

        public override bool Equals(object obj)
        {
            return Equals(obj as Column);
        }
        public override int GetHashCode()
        {
            // include table to make columns unique across tables
            return Table.Name.GetHashCode() ^ Name.GetHashCode();
        }

        public bool Equals(Column other)
        {
            return (other != null && this.Name.Equals(other.Name) && this.Table.Name.Equals(other.Table.Name));
        }

        #endregion
    }
}
