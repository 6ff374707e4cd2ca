// Stand-in for Microsoft.XmlDiffPatch.XmlDiffOptions (XML Diff and Patch, not served): what a
// comparison leaves out.
using System;

namespace Microsoft.XmlDiffPatch
{
    [Flags]
    public enum XmlDiffOptions
    {
        /// <summary>Children match in any order.</summary>
        IgnoreChildOrder = 0x1,

        /// <summary>Comments are left out.</summary>
        IgnoreComments = 0x2,

        /// <summary>Whitespace-only text is left out; runs of whitespace in text count as one space.</summary>
        IgnoreWhitespace = 0x4,

        /// <summary>Names match on namespace and local name, whatever their prefix.</summary>
        IgnorePrefixes = 0x8,

        /// <summary>The XML declaration is left out.</summary>
        IgnoreXmlDecl = 0x10
    }
}
