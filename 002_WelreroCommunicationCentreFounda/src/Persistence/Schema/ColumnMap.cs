/*
 * Links one relational Column to one entity Member. The pair is set once in the constructor and
 * exposed only through read-only properties. Neither argument is checked, so either side can be
 * null if the caller passes null.
 */
#region Using Directives

using System;
using System.Xml.Schema;
using System.Xml.Serialization;

using Welrero.CommunicationCentre.Core.EntityCore;

#endregion Using Directives

namespace Welrero.CommunicationCentre.Foundation.Persistence.Schema
{
    [Serializable]
    public class ColumnMap
    {
        private Column _column;
        private Member _member;

        public ColumnMap(Column column, Member member)
        {
            _column = column;
            _member = member;
        }

        public Column Column
        {
            get { return _column; }
        }

        public Member Member
        {
            get { return _member; }
        }
    }
}
