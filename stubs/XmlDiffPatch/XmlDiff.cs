// Stand-in for Microsoft.XmlDiffPatch.XmlDiff (XML Diff and Patch, not served): compares two XML
// nodes under the given options and writes what differs.
//
// Elements match when their names and attributes (in any order; namespace declarations are not
// compared) match and their children match, in order or, with IgnoreChildOrder, in any order.
// Text, CDATA and whitespace nodes compare by value, processing instructions by target and value,
// comments by value. The differences are written as
//   <XmlDiff identical="false"><Difference Path="/a[1]/b[2]" First="..." Second="..." /></XmlDiff>
// where First and Second hold the differing values or the XML of a node only one side has.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Microsoft.XmlDiffPatch
{
    public class XmlDiff
    {
        private readonly XmlDiffOptions _options;

        public XmlDiff(XmlDiffOptions options)
        {
            _options = options;
        }

        /// <summary>
        /// Compares the two nodes (documents, elements or other nodes) and writes the differences to
        /// the writer, if one is given. Returns true when the nodes match.
        /// </summary>
        public bool Compare(XmlNode sourceNode, XmlNode changedNode, XmlWriter diffgramWriter)
        {
            var differences = new List<string[]>();
            Diff(sourceNode, changedNode, "", differences);
            if (diffgramWriter != null)
            {
                // The real library writes an xd:xmldiff diffgram of add, remove and change
                // operations that its XmlPatch class can apply. This stub instead writes a flat
                // XmlDiff element with one Difference per mismatch, which is not that format.
                diffgramWriter.WriteStartElement("XmlDiff");
                diffgramWriter.WriteAttributeString("identical", differences.Count == 0 ? "true" : "false");
                foreach (string[] difference in differences)
                {
                    diffgramWriter.WriteStartElement("Difference");
                    diffgramWriter.WriteAttributeString("Path", difference[0]);
                    diffgramWriter.WriteAttributeString("First", difference[1]);
                    diffgramWriter.WriteAttributeString("Second", difference[2]);
                    diffgramWriter.WriteEndElement();
                }
                diffgramWriter.WriteEndElement();
                diffgramWriter.Flush();
            }
            return differences.Count == 0;
        }

        private bool Has(XmlDiffOptions option)
        {
            return (_options & option) == option;
        }

        private void Diff(XmlNode first, XmlNode second, string path, List<string[]> differences)
        {
            if (first.NodeType != second.NodeType || !NamesMatch(first, second))
            {
                differences.Add(new[] { path + "/" + Step(first), first.OuterXml, second.OuterXml });
                return;
            }
            string nodePath = first.NodeType == XmlNodeType.Document ? path : path + "/" + Step(first);
            if (first.NodeType != XmlNodeType.Element && first.NodeType != XmlNodeType.Document)
            {
                if (Value(first) != Value(second))
                {
                    differences.Add(new[] { nodePath, Value(first), Value(second) });
                }
                return;
            }

            if (first.NodeType == XmlNodeType.Element)
            {
                List<XmlAttribute> firstAttributes = Attributes(first);
                List<XmlAttribute> secondAttributes = Attributes(second);
                foreach (XmlAttribute attribute in firstAttributes)
                {
                    XmlAttribute other = secondAttributes.FirstOrDefault(a => NamesMatch(a, attribute));
                    if (other == null || other.Value != attribute.Value)
                    {
                        differences.Add(new[] { nodePath + "/@" + attribute.Name, attribute.Value, other == null ? "" : other.Value });
                    }
                }
                foreach (XmlAttribute attribute in secondAttributes.Where(a => !firstAttributes.Any(f => NamesMatch(f, a))))
                {
                    differences.Add(new[] { nodePath + "/@" + attribute.Name, "", attribute.Value });
                }
            }

            List<XmlNode> firstChildren = Children(first);
            List<XmlNode> secondChildren = Children(second);
            if (Has(XmlDiffOptions.IgnoreChildOrder))
            {
                // Equal children pair off first; the rest pair by name and are compared in depth.
                foreach (XmlNode child in firstChildren.ToList())
                {
                    XmlNode match = secondChildren.FirstOrDefault(c => Matches(child, c));
                    if (match != null)
                    {
                        firstChildren.Remove(child);
                        secondChildren.Remove(match);
                    }
                }
                foreach (XmlNode child in firstChildren.ToList())
                {
                    XmlNode sameName = secondChildren.FirstOrDefault(c => c.NodeType == child.NodeType && NamesMatch(c, child));
                    if (sameName != null)
                    {
                        Diff(child, sameName, nodePath, differences);
                        firstChildren.Remove(child);
                        secondChildren.Remove(sameName);
                    }
                }
            }
            else
            {
                int common = Math.Min(firstChildren.Count, secondChildren.Count);
                for (int i = 0; i < common; i++)
                {
                    Diff(firstChildren[i], secondChildren[i], nodePath, differences);
                }
                firstChildren = firstChildren.Skip(common).ToList();
                secondChildren = secondChildren.Skip(common).ToList();
            }
            foreach (XmlNode child in firstChildren)
            {
                differences.Add(new[] { nodePath + "/" + Step(child), child.OuterXml, "" });
            }
            foreach (XmlNode child in secondChildren)
            {
                differences.Add(new[] { nodePath + "/" + Step(child), "", child.OuterXml });
            }
        }

        private bool Matches(XmlNode first, XmlNode second)
        {
            var differences = new List<string[]>();
            Diff(first, second, "", differences);
            return differences.Count == 0;
        }

        private bool NamesMatch(XmlNode first, XmlNode second)
        {
            if (first.NodeType != XmlNodeType.Element && first.NodeType != XmlNodeType.Attribute && first.NodeType != XmlNodeType.ProcessingInstruction)
            {
                return true;
            }
            // The namespace URI is compared under every option here. The real library stops
            // comparing namespace URIs when IgnoreNamespaces is set.
            return first.LocalName == second.LocalName
                && first.NamespaceURI == second.NamespaceURI
                && (Has(XmlDiffOptions.IgnorePrefixes) || first.Prefix == second.Prefix);
        }

        private string Value(XmlNode node)
        {
            string value = node.Value ?? "";
            if (Has(XmlDiffOptions.IgnoreWhitespace) && node.NodeType != XmlNodeType.ProcessingInstruction)
            {
                value = Regex.Replace(value.Trim(), @"\s+", " ");
            }
            return value;
        }

        private static List<XmlAttribute> Attributes(XmlNode element)
        {
            return element.Attributes.Cast<XmlAttribute>()
                .Where(a => a.NamespaceURI != "http://www.w3.org/2000/xmlns/")
                .ToList();
        }

        private List<XmlNode> Children(XmlNode node)
        {
            var children = new List<XmlNode>();
            foreach (XmlNode child in node.ChildNodes)
            {
                // No case handles processing instructions, so they are compared whatever the
                // options are. The real library skips them when IgnorePI is set.
                switch (child.NodeType)
                {
                    case XmlNodeType.XmlDeclaration:
                        if (Has(XmlDiffOptions.IgnoreXmlDecl)) continue;
                        break;
                    case XmlNodeType.Comment:
                        if (Has(XmlDiffOptions.IgnoreComments)) continue;
                        break;
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        if (Has(XmlDiffOptions.IgnoreWhitespace)) continue;
                        break;
                    case XmlNodeType.Text:
                        if (Has(XmlDiffOptions.IgnoreWhitespace) && child.Value.Trim().Length == 0) continue;
                        break;
                }
                children.Add(child);
            }
            return children;
        }

        private static string Step(XmlNode node)
        {
            switch (node.NodeType)
            {
                case XmlNodeType.Element:
                    int index = 1;
                    for (XmlNode sibling = node.PreviousSibling; sibling != null; sibling = sibling.PreviousSibling)
                    {
                        if (sibling.NodeType == XmlNodeType.Element && sibling.Name == node.Name)
                        {
                            index++;
                        }
                    }
                    return node.Name + "[" + index + "]";
                case XmlNodeType.Comment:
                    return "comment()";
                case XmlNodeType.ProcessingInstruction:
                case XmlNodeType.XmlDeclaration:
                    return "processing-instruction(" + node.Name + ")";
                default:
                    return "text()";
            }
        }
    }
}
