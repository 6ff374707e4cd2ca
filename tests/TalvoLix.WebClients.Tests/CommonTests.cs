/*
 * Runs Common.SearchXmlRecursively over a small two-folder dossier tree and checks both the
 * returned node list and the tree left behind, which the search prunes in place. Each test loads a
 * fresh document through Load, since the search alters it. Search fixes the option fields, so
 * keywords are compared against the Name attribute and expansion is written to IsExpanded. KeptIds
 * then lists every surviving Item's Id in document order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Welrero.CommunicationCentre.Utilities;
using Xunit;

namespace TalvoLix.WebClients.Tests
{
    // Common.SearchXmlRecursively (part 004) filters the dossier contents tree of part 003's search box.
    public class CommonTests
    {
        /// <summary>
        /// There are two year folders with two files each; Invoice.pdf and invoice.pdf differ only
        /// in case, so one keyword reaches both when case is ignored.
        /// </summary>
        private const string Contents =
            "<Dossier>" +
            "<Item Name='2019' Id='1' IsExpanded='false'><Item Name='Invoice.pdf' Id='2' /><Item Name='Letter.docx' Id='3' /></Item>" +
            "<Item Name='2020' Id='4' IsExpanded='false'><Item Name='invoice.pdf' Id='5' /><Item Name='Notes.txt' Id='6' /></Item>" +
            "</Dossier>";

        // The options as the dossier contents tree sets them.
        private static List<XmlNode> Search(XmlDocument hierarchy, bool matchAllKeywords, params string[] keywords)
        {
            List<XmlNode> foundNodes;
            var options = new SearchXmlOptions { ExpandedNodeField = "IsExpanded", MatchAllKeywords = matchAllKeywords, PathSeparator = '/', TextField = "Name", ValueField = "Id" };
            Common.SearchXmlRecursively(hierarchy.DocumentElement, keywords, out foundNodes, options);
            return foundNodes;
        }

        private static XmlDocument Load()
        {
            var hierarchy = new XmlDocument();
            hierarchy.LoadXml(Contents);
            return hierarchy;
        }

        private static string[] KeptIds(XmlDocument hierarchy)
        {
            // "//Item" selects items at any depth in document order, so the array shows which
            // items survived and in what order.
            return hierarchy.SelectNodes("//Item").Cast<XmlElement>().Select(item => item.GetAttribute("Id")).ToArray();
        }

        [Fact]
        public void AnyKeywordKeepsMatchesWithTheirAncestorsOpenedAndTheContentsOfAMatchingFolder()
        {
            XmlDocument hierarchy = Load();

            // "letter" matches item 3 and "2020" matches folder 4; the expected 3, 4, 5, 6 shows
            // that a matching folder brings its children along, while item 2 is dropped and folder
            // 1 stays only to hold item 3.
            List<XmlNode> found = Search(hierarchy, false, "letter", "2020");

            Assert.Equal(new[] { "3", "4", "5", "6" }, found.Cast<XmlElement>().Select(node => node.GetAttribute("Id")));
            Assert.Equal(new[] { "1", "3", "4", "5", "6" }, KeptIds(hierarchy));
            // Folder 1 does not match, yet it is kept and opened because it contains the match.
            Assert.Equal("true", ((XmlElement)hierarchy.SelectSingleNode("//Item[@Id='1']")).GetAttribute("IsExpanded"));
            Assert.Equal("true", ((XmlElement)hierarchy.SelectSingleNode("//Item[@Id='4']")).GetAttribute("IsExpanded"));
        }

        [Fact]
        public void AllKeywordsMayLieAlongThePathAndIgnoreCase()
        {
            XmlDocument hierarchy = Load();

            // Item 5 passes because "2020" lies in its folder's path and "INVOICE" matches its
            // name regardless of case; item 2 fails on 2019, and folder 4 alone matches only one
            // keyword.
            List<XmlNode> found = Search(hierarchy, true, "2020", "INVOICE");

            Assert.Equal("5", ((XmlElement)found.Single()).GetAttribute("Id"));
            Assert.Equal(new[] { "4", "5" }, KeptIds(hierarchy));
        }

        [Fact]
        public void NoMatchLeavesAnEmptyRoot()
        {
            XmlDocument hierarchy = Load();

            Assert.Empty(Search(hierarchy, false, "minutes"));
            Assert.Equal("Dossier", hierarchy.DocumentElement.Name);
            // The root element survives even when nothing under it matches.
            Assert.False(hierarchy.DocumentElement.HasChildNodes);
        }
    }
}
