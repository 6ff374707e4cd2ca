namespace Welrero.CommunicationCentre.Foundation.Presentation.WpfControls
{
    /// <summary>
    /// A document ticked in the WccDocumentSelector.
    /// </summary>
    public class DocumentDetails
    {
        /// <summary>
        /// File name of the document.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Full url of the document, to download it from.
        /// </summary>
        public string Url { get; set; }
    }
}
