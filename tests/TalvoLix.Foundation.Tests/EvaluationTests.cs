/*
 * Evaluates queries built with ExpressionBuilder against a person in a session and the
 * organization it refers to, and checks the rule of each operator. Each test gets a fresh session
 * and person, and the session is disposed after it. Email is left unset, so the null rules have a
 * null to work on. The operator cases come from a MemberData table whose first value names the
 * case when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welrero.CommunicationCentre.Foundation;
using Welrero.CommunicationCentre.Foundation.Query;
using Xunit;

namespace TalvoLix.Foundation.Tests
{
    /// <summary>
    /// A query checked against business objects in memory (CheckForConformity), as a session does
    /// for the objects it holds.
    /// </summary>
    public class EvaluationTests : IDisposable
    {
        /// <summary>
        /// Created per test instance and disposed by xUnit through IDisposable.
        /// </summary>
        private readonly Session _session = TestSession.Create();
        private readonly Person _person;

        public EvaluationTests()
        {
            var organization = _session.Create<Organization>();
            organization.Name = "Welrero";
            _person = _session.Create<Person>();
            _person.Name = "Jan Jansen";
            _person.BirthDate = new DateTime(1980, 5, 17);
            _person.Organization = organization;
        }

        public void Dispose()
        {
            _session.Dispose();
        }

        [Fact]
        public void ChecksAnObjectAndTheObjectsItRefersToAgainstAQuery()
        {
            using (var builder = new ExpressionBuilder(typeof(Person)))
            {
                // jan% matches the name regardless of case, and the second part follows the
                // Organization reference to its Name.
                Expression query = builder["Name"].Like("jan%").And(builder["Organization"]["Name"].Is("Welrero"));

                Assert.True(query.CheckForConformity(_person, _session));

                // Changing only the referred organization flips the result, so each evaluation
                // reads through the reference again.
                _person.Organization.Name = "Other";
                Assert.False(query.CheckForConformity(_person, _session));
            }
        }

        [Fact]
        public void CountsTheItemsOfASequenceThatIsEvaluatedLazily()
        {
            // Where is lazy: it keeps Piet and Klaas, which are longer than three, and drops Jan,
            // so Count has to enumerate the sequence to give 2.
            var names = new[] { "Jan", "Piet", "Klaas" }.Where(name => name.Length > 3);

            Assert.Equal(2, ExpressionOperator.Count.ApplyFunction(names));
        }

        public static IEnumerable<object[]> Rules()
        {
            // Like: % and _ are the wildcards and case does not count.
            yield return Rule("like with _", b => b["Name"].Like("JAN_JANSEN"), true);
            // The brackets and caret are taken as plain characters, so the pattern no longer
            // matches the name.
            yield return Rule("like with [ and ^ as plain characters", b => b["Name"].Like("[j^]an jansen"), false);
            // Between: with its bounds or without.
            yield return Rule("between inclusive", b => b["BirthDate"].Between(new DateTime(1980, 5, 17), new DateTime(1990, 1, 1)), true);
            // The birth date equals the lower bound, so only the inclusive form holds.
            yield return Rule("between exclusive", b => b["BirthDate"].Between(new DateTime(1980, 5, 17), new DateTime(1990, 1, 1), false), false);
            // Null values: only Is(null) and IsNull hold, comparisons with null do not.
            yield return Rule("is null", b => b["Email"].IsNull(), true);
            // A null value does not match even %.
            yield return Rule("null not like", b => b["Email"].Like("%"), false);
            // NotIn holds for the null value.
            yield return Rule("null not in", b => b["Email"].NotIn(new[] { "a@example.com" }), true);
            // Logical operators.
            yield return Rule("or", b => b["Name"].Is("Piet").Or(b["Email"].IsNull()), true);
            // In holds for the name, so its negation is false.
            yield return Rule("not", b => b["Name"].In(new[] { "Jan Jansen", "Piet" }).Not(), false);
            // Regular expressions.
            yield return Rule("matches", b => b["Name"].Matches(@"^Jan\s"), true);
        }

        /// <summary>
        /// Packs one case into the object array that MemberData passes as the theory's three
        /// parameters.
        /// </summary>
        private static object[] Rule(string rule, Func<ExpressionBuilder, Expression> build, bool expected)
        {
            return new object[] { rule, build, expected };
        }

        [Theory]
        [MemberData(nameof(Rules))]
        public void FollowsTheRuleOfEachOperator(string rule, Func<ExpressionBuilder, Expression> build, bool expected)
        {
            using (var builder = new ExpressionBuilder(typeof(Person)))
            {
                // The rule name is the assertion message, so a failing row is named in the output.
                Assert.True(expected == build(builder).CheckForConformity(_person, _session), rule);
            }
        }
    }
}
