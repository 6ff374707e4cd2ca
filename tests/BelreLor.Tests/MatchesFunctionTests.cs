using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using BelreLor;
using Xunit;

namespace BelreLor.Tests
{
    /// <summary>
    /// The XPath function matches(node-set, pattern) as an XPath context resolves it.
    /// </summary>
    public class MatchesFunctionTests
    {
        private const string Parties = "<Parties><Party><Email>jan@example.org</Email></Party><Party><Email>piet@voorbeeld.nl</Email></Party></Parties>";

        private static bool Evaluate(string xpath)
        {
            var document = new XmlDocument();
            document.LoadXml(Parties);
            XPathExpression expression = XPathExpression.Compile(xpath);
            expression.SetContext(new MatchesContext());
            return (bool)document.CreateNavigator().Evaluate(expression);
        }

        [Fact]
        public void TrueWhenAnyNodeMatches()
        {
            Assert.True(Evaluate(@"matches(//Email, '@voorbeeld\.nl$')"));
            Assert.False(Evaluate(@"matches(//Email, '^info@')"));
            Assert.False(Evaluate(@"matches(//Phone, '.')"));
        }

        [Fact]
        public void OnlyANodeSetAndAPatternAreAccepted()
        {
            Assert.Throws<Exception>(() => new MatchesFunction(new[] { XPathResultType.String, XPathResultType.String }));
            Assert.Throws<Exception>(() => new MatchesFunction(new[] { XPathResultType.NodeSet }));
        }

        private class MatchesContext : XsltContext
        {
            public override bool Whitespace
            {
                get { return true; }
            }

            public override IXsltContextFunction ResolveFunction(string prefix, string name, XPathResultType[] argTypes)
            {
                return name == "matches" ? new MatchesFunction(argTypes) : null;
            }

            public override IXsltContextVariable ResolveVariable(string prefix, string name)
            {
                return null;
            }

            public override int CompareDocument(string baseUri, string nextbaseUri)
            {
                return 0;
            }

            public override bool PreserveWhitespace(XPathNavigator node)
            {
                return true;
            }
        }
    }
}
