/*
 * Round-trips query expressions through the XML that the Expression TypeConverter writes and
 * reads. One theory builds a query of each expression kind on a Person builder and converts it to
 * XML and back. It then requires an equal query, identical XML on a second write, and the same
 * query type, location and transience on the read-back builder. The other tests cover input that
 * must be refused: XML with no readable query expression, and a binary constant that is not a list
 * of simple values. A last test reads the older QueryLocalOnly attribute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Welrero.CommunicationCentre.Foundation;
using Welrero.CommunicationCentre.Foundation.Query;
using Xunit;

namespace TalvoLix.Foundation.Tests
{
    /// <summary>
    /// Queries built with ExpressionBuilder, written as XML by their TypeConverter (the form the web
    /// services exchange) and read back.
    /// </summary>
    public class QueryXmlTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own session,
        /// which Dispose closes.
        /// </summary>
        private readonly Session _session = TestSession.Create();

        public QueryXmlTests()
        {
            // The builders find their entities in the current mapping schema, which the session loads.
            _ = _session.Schema;
        }

        public void Dispose()
        {
            _session.Dispose();
        }

        private static readonly DateTime Day1 = new DateTime(2020, 1, 1);
        private static readonly DateTime Day2 = new DateTime(2020, 12, 31);

        /// <summary>
        /// Each entry pairs a label, shown when an assert fails, with a function that builds the
        /// query from the theory's builder; xUnit passes both to the theory.
        /// </summary>
        public static IEnumerable<object[]> Queries()
        {
            // Each query has a different root or holds a different kind of expression.
            yield return Query("compare", b => b["Name"].Is("Jan"));
            yield return Query("in", b => b["Name"].In(new[] { "Jan", "Piet" }));
            yield return Query("null check", b => b["Email"].IsNull());
            yield return Query("between", b => b["BirthDate"].Between(Day1, Day2, false));
            yield return Query("match", b => b["Email"].Matches(@".*@example\.com"));
            // The inner condition uses a separate builder rooted at Organization, because it
            // filters the referenced objects.
            yield return Query("exists", b => b["Organization"].Exists(new ExpressionBuilder(typeof(Organization))["Name"].Is("Welrero")));
            yield return Query("logical", b => b["Name"].Like("J%").And(b["Email"].IsNotNull()).Or(b["Name"].IsNot("Piet").Not()));
            yield return Query("order", b => b["Name"].Is("Jan").OrderBy(b["BirthDate"], OrderDirection.Descending));
            yield return Query("count", b => b["Organization"].Count().GreaterThan(1));
            yield return Query("extract", b => b["Notes"].Extract("/n:note", "n", "urn:notes").Is("x"));
            yield return Query("truncate", b => b["BirthDate"].Truncate(DateTimePart.Day).LessThanOrEqual(Day1));
            yield return Query("select", b => b["Organization"].SelectWhere(new ExpressionBuilder(typeof(Organization))["Name"].Is("Welrero"))["Name"].IsNotNull());
            // The view entry also covers Add with an extra argument, and a member reached through
            // a reference.
            yield return Query("view", b =>
            {
                ExpressionBuilderHelper.Add(b.View, b["Name"]);
                ExpressionBuilderHelper.Add(b.View, b["Organization"]["Name"], 10);
                return b;
            });
        }

        private static object[] Query(string kind, Func<ExpressionBuilder, Expression> build)
        {
            return new object[] { kind, build };
        }

        [Theory]
        [MemberData(nameof(Queries))]
        public void EveryKindOfExpressionReadsBackFromItsXml(string kind, Func<ExpressionBuilder, Expression> build)
        {
            // Type, location and transience are set explicitly, so the asserts below can check
            // that the XML carries all three.
            var builder = new ExpressionBuilder(typeof(Person), QueryLocations.DataStore, Transience.Current);
            Expression query = build(builder);
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Expression));

            string xml = (string)converter.ConvertTo(query, typeof(string));
            var readBack = (Expression)converter.ConvertFrom(xml);

            Assert.True(query.Equals(readBack), kind + ": " + readBack);
            // Writing the read-back query again must give the same text, so a round trip neither
            // loses nor adds anything.
            Assert.Equal(xml, (string)converter.ConvertTo(readBack, typeof(string)));
            Assert.Equal(typeof(Person), readBack.Builder.QueryType);
            Assert.Equal(QueryLocations.DataStore, readBack.Builder.QueryLocation);
            Assert.Equal(Transience.Current, readBack.Builder.Transience);
        }

        /// <summary>
        /// The first case has a wrong root element. The second has a root holding only a criterion,
        /// and the message must name that element.
        /// </summary>
        [Theory]
        [InlineData("<Other xmlns='http://www.welrero.nl/schemas/expression/2007'><CompareRelationExpression /></Other>", "holds no expression")]
        [InlineData("<Query xmlns='http://www.welrero.nl/schemas/expression/2007'><CriterionExpression Member='Name' /></Query>", "'CriterionExpression'")]
        public void RefusesXmlWithoutAQueryExpressionItCanRead(string xml, string messagePart)
        {
            var exception = Assert.Throws<ArgumentException>(() => TypeDescriptor.GetConverter(typeof(Expression)).ConvertFrom(xml));

            Assert.Contains(messagePart, exception.Message);
        }

        [Fact]
        public void RefusesABinaryConstantValueThatIsNotAListOfSimpleValues()
        {
            var builder = new ExpressionBuilder(typeof(Person), QueryLocations.DataStore, Transience.Current);
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Expression));
            // A Hashtable constant is accepted when writing, so the XML exists. Only reading it
            // back fails, and the serialization error is kept as the inner exception.
            string xml = (string)converter.ConvertTo(builder["Name"].Is(new Hashtable { { "Name", "Jan" } }), typeof(string));

            var exception = Assert.Throws<InvalidOperationException>(() => converter.ConvertFrom(xml));

            Assert.IsType<SerializationException>(exception.InnerException);
        }

        [Fact]
        public void ReadsTheOlderQueryLocalOnlyAttributeAsTheCacheOnly()
        {
            // QueryLocalOnly is the only attribute on the root. Reading it gives the cache
            // location, with transience All.
            string xml = "<Query QueryLocalOnly='true' xmlns='http://www.welrero.nl/schemas/expression/2007'>"
                + "<CompareRelationExpression Operator='IsNull'><LeftHandSide><CriterionExpression Member='Email' /></LeftHandSide></CompareRelationExpression></Query>";

            var query = (Expression)TypeDescriptor.GetConverter(typeof(Expression)).ConvertFrom(xml);

            Assert.Equal(QueryLocations.Cache, query.Builder.QueryLocation);
            Assert.Equal(Transience.All, query.Builder.Transience);
        }
    }
}
