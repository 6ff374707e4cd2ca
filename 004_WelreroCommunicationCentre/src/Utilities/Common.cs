/*
 * Helpers shared by the parts of the Communication Centre. SearchXmlRecursively filters a tree of
 * XML nodes by keywords in place, as the dossier contents tree does for its search box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Welrero.CommunicationCentre.Utilities
{
    public static partial class Common
    {
        /// <summary>
        /// Filters the tree under <paramref name="node"/> in place. A node matches when its path (the
        /// TextField values of its ancestors and itself, joined by PathSeparator) contains all keywords
        /// (MatchAllKeywords) or any of them, ignoring case; so the contents of a matching folder match
        /// too. Matching nodes and their ancestors stay, all other elements are removed, and each
        /// ancestor of a match gets ExpandedNodeField="true". <paramref name="node"/> itself is kept.
        /// </summary>
        /// <param name="foundNodes">The matching nodes, in document order.</param>
        public static void SearchXmlRecursively(XmlNode node, string[] keywords, out List<XmlNode> foundNodes, SearchXmlOptions options)
        {
            foundNodes = new List<XmlNode>();
            FilterNode(node, string.Empty, keywords, foundNodes, options);
        }

        /// <summary>
        /// Returns true when the node matches or keeps a matching descendant.
        /// </summary>
        private static bool FilterNode(XmlNode node, string parentPath, string[] keywords, List<XmlNode> foundNodes, SearchXmlOptions options)
        {
            string path = parentPath;
            XmlAttribute textAttribute = node.Attributes != null ? node.Attributes[options.TextField] : null;
            bool matches = false;
            if (textAttribute != null)
            {
                path = parentPath.Length == 0 ? textAttribute.Value : parentPath + options.PathSeparator + textAttribute.Value;
                matches = options.MatchAllKeywords
                    ? keywords.All(keyword => path.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                    : keywords.Any(keyword => path.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            if (matches)
            {
                foundNodes.Add(node);
            }

            bool keepsMatch = false;
            foreach (XmlNode child in node.ChildNodes.Cast<XmlNode>().ToList())
            {
                if (child.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                if (FilterNode(child, path, keywords, foundNodes, options))
                {
                    keepsMatch = true;
                }
                else
                {
                    node.RemoveChild(child);
                }
            }

            if (keepsMatch && !string.IsNullOrEmpty(options.ExpandedNodeField))
            {
                ((XmlElement)node).SetAttribute(options.ExpandedNodeField, "true");
            }
            return matches || keepsMatch;
        }
    }
}
