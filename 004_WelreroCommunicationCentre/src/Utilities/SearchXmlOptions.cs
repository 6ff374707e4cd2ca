namespace Welrero.CommunicationCentre.Utilities
{
    /// <summary>
    /// Options for <see cref="Common.SearchXmlRecursively"/>.
    /// </summary>
    public class SearchXmlOptions
    {
        /// <summary>
        /// Attribute set to "true" on every ancestor of a match, so a tree shows the match opened.
        /// </summary>
        public string ExpandedNodeField { get; set; }

        /// <summary>
        /// True: a node matches when its path holds every keyword; false: any keyword.
        /// </summary>
        public bool MatchAllKeywords { get; set; }

        /// <summary>
        /// Joins the TextField values of a node's ancestors and its own into the path that is searched.
        /// </summary>
        public char PathSeparator { get; set; }

        /// <summary>
        /// Attribute holding a node's text (its name), which the keywords are matched against.
        /// </summary>
        public string TextField { get; set; }

        /// <summary>
        /// Attribute holding a node's value (its identity). The filter keeps it as it is.
        /// </summary>
        public string ValueField { get; set; }
    }
}
