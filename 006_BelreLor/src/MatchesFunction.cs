/*
 * Provides an XPath extension function that takes a node set and a regular-expression string and
 * returns true when any node's string value matches the pattern. The constructor checks the
 * argument types the XPath context resolved for the call, so a call with another signature throws
 * when the function is looked up, not when it is evaluated. Invoke then walks the node iterator
 * and stops at the first match. An empty node set yields false.
 */
using System;
using System.Linq;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using System.Xml.Xsl;

namespace BelreLor
{
    /// <summary>
    /// Implements custome Matches function, which performs a match of each node in a node set
    /// </summary>
    public class MatchesFunction : IXsltContextFunction
    {

        /// <summary>
        /// Holds the content types of the arguments passed to the XPath function
        /// </summary>
        private XPathResultType[] _argTypes;

        /// <summary>
        /// Creates a new MatchesFunction instance
        /// </summary>
        /// <param name="argTypes"></param>
        public MatchesFunction(XPathResultType[] argTypes)
        {
            // The types are stored before they are checked, but an exception below discards the
            // instance, so only a valid node-set and string signature reaches ArgTypes.
            this._argTypes = argTypes;

            // Exactly two arguments are accepted, which agrees with Minargs and Maxargs both
            // returning 2.
            if (argTypes.Length != 2)
            {
                throw new Exception("Incorrect number of arguments: expected 2, but got " + argTypes.Length);
            }
            if (argTypes[0] != XPathResultType.NodeSet)
            {
                throw new Exception("Incorrect first argument type: expected NodeSet, but got " + argTypes[0]);
            }
            if (argTypes[1] != XPathResultType.String)
            {
                throw new Exception("Incorrect second argument type: expected String, but got " + argTypes[1]);
            }
        }

        /// <summary>
        /// Gets the Expected argument types from the specified function
        /// </summary>
        public XPathResultType[] ArgTypes
        {
            get { return _argTypes; }
        }


        /// <summary>
        /// Returns the expected return type for this function
        /// </summary>
        public XPathResultType ReturnType
        {
            get { return XPathResultType.Boolean; }
        }

        /// <summary>
        /// The maximum number of arguments accepted by the function
        /// </summary>
        public int Maxargs
        {
            get { return 2; }
        }

        /// <summary>
        /// The minimum number of arguments accepted by the function
        /// </summary>
        public int Minargs
        {
            get { return 2; }
        }

        /// <summary>
        /// Invokes the function to perform a match of each node in a node set 
        /// </summary>
        /// <param name="xsltContext"></param>
        /// <param name="args"></param>
        /// <param name="docContext"></param>
        /// <returns></returns>
        public object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
        {
            XPathNodeIterator iterator = args[0] as XPathNodeIterator;

            string strRegEx = args[1] as string;

            // The loop returns at the first matching node, so later nodes are never read.
            while (iterator.MoveNext())
            {
                // IsMatch finds the pattern anywhere in the value unless the pattern is anchored.
                // For example, "ab" matches "cabd", and "^ab$" does not.
                if (Regex.IsMatch(iterator.Current.Value, strRegEx))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
