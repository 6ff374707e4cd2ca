/*
 * Extends Column with a SQL Server type. The constructor converts that type to the general DbType
 * for the base class and also keeps the original SqlDbType. Equality between two SqlColumns defers
 * entirely to Column, so differing SqlDbType values do not make columns unequal.
 */
#region Using Directives

using System;
using System.Data;

using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Foundation.Persistence.Schema;

#endregion Using Directives

namespace Welrero.CommunicationCentre.Foundation.Persistence.Sql.Schema
{
    [Serializable]
    public class SqlColumn : Column, IEquatable<SqlColumn>
    {
        public SqlColumn(Table table, string name, SqlDbType type, bool isNullable)
            : base(table, name, type.GetDbTypeForSqlDbType(), isNullable)
        {
            this.SqlDbType = type;
        }

        public SqlDbType SqlDbType { get; private set; }

        public new bool Equals(SqlColumn other)
        {
            return base.Equals(other);
        }
    }
}
