// Stands in for a running Word: the application with its open documents (the last one opened is
// active), each document's text, sections with headers and footers, page setup, content-type
// properties and mail merge. Text is held in memory and saved
// as plain text; copy and paste go through the application's clipboard.
//
//   var word = new WordApplication();
//   WordDocument letter = word.Documents.Open("https://portal.example.org/sites/a/Docs/letter.docx");
//   letter.ContentTypeProperties.Add("Relation", MsoMetaPropertyType.msoMetaPropertyTypeNumber, 12);
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;

namespace OfficeStandIn
{
    public sealed class WordApplication : Application
    {
        public WordApplication()
        {
            this.Documents = new WordDocuments(this);
        }

        public WordDocuments Documents { get; private set; }

        public bool Visible { get; set; }

        public bool DisplayDocumentInformationPanel { get; set; }

        // What Range.Copy put there last.
        public string Clipboard { get; internal set; }

        public Document ActiveDocument
        {
            get
            {
                if (this.Documents.Opened.Count == 0)
                {
                    throw new COMException("This command is not available because no document is open.");
                }
                return this.Documents.Opened[this.Documents.Opened.Count - 1];
            }
        }

        Documents Application.Documents
        {
            get { return this.Documents; }
        }

        public float CentimetersToPoints(float Centimeters)
        {
            return Centimeters * 72f / 2.54f;
        }

        // Closes the open documents without saving them.
        public void Quit([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument)
        {
            // SaveChanges is ignored and nothing is saved; Word saves, discards or prompts as
            // SaveChanges says.
            this.Documents.Opened.Clear();
        }
    }

    public sealed class WordDocuments : Documents
    {
        private readonly WordApplication application;
        private int created;

        internal WordDocuments(WordApplication application)
        {
            this.application = application;
            this.Opened = new List<WordDocument>();
        }

        // The open documents, the active one last.
        public List<WordDocument> Opened { get; private set; }

        // Opens a local file (its text is read) or a document on a web site (by its address).
        public WordDocument Open(string fullName)
        {
            bool onWeb = fullName.Contains("://");
            if (!onWeb && !File.Exists(fullName))
            {
                throw new COMException("Sorry, we couldn't find your file: " + fullName);
            }

            // A web address gives empty text, as nothing is downloaded; Word loads the document's
            // content from the site.
            WordDocument document = new WordDocument(this.application, fullName, onWeb ? string.Empty : File.ReadAllText(fullName));
            this.Opened.Add(document);
            return document;
        }

        public Document Add([Optional] ref object Template, [Optional] ref object NewTemplate, [Optional] ref object DocumentType, [Optional] ref object Visible)
        {
            string template = Template as string;
            // A template's file is read as plain text, not as a Word template with its styles and
            // content.
            WordDocument document = new WordDocument(this.application, "Document" + (++this.created), template != null && File.Exists(template) ? File.ReadAllText(template) : string.Empty);
            this.Opened.Add(document);
            return document;
        }

        Document Documents.Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
            ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            // Every argument but FileName is ignored, so ReadOnly, Format and passwords have none
            // of the effect they have in Word.
            string fullName = FileName as string;
            if (fullName == null)
            {
                throw new COMException("No file name was given.");
            }
            return this.Open(fullName);
        }
    }

    public sealed class WordDocument : Document
    {
        private readonly WordApplication application;
        private object attachedTemplate = new WordTemplate();

        internal WordDocument(WordApplication application, string fullName, string text)
        {
            this.application = application;
            this.FullName = fullName;
            this.Content = new WordRange(application) { Text = text };
            this.Sections = new WordSections(application);
            this.PageSetup = new WordPageSetup();
            this.MailMerge = new WordMailMerge();
            this.ContentTypeProperties = new WordMetaProperties();
        }

        public Application Application
        {
            get { return this.application; }
        }

        // Full name, and the folder (or web address) and file name it splits into.
        public string FullName { get; private set; }

        public string Path
        {
            get
            {
                int separator = Math.Max(this.FullName.LastIndexOf('/'), this.FullName.LastIndexOf('\\'));
                return separator < 0 ? string.Empty : this.FullName.Substring(0, separator);
            }
        }

        public string Name
        {
            get { return this.FullName.Substring(this.FullName.LastIndexOfAny(new[] { '/', '\\' }) + 1); }
        }

        public WordRange Content { get; private set; }

        public WordSections Sections { get; private set; }

        public WordPageSetup PageSetup { get; private set; }

        public WordMailMerge MailMerge { get; private set; }

        public WordMetaProperties ContentTypeProperties { get; private set; }

        Range Document.Content
        {
            get { return this.Content; }
        }

        Sections Document.Sections
        {
            get { return this.Sections; }
        }

        PageSetup Document.PageSetup
        {
            get { return this.PageSetup; }
        }

        MailMerge Document.MailMerge
        {
            get { return this.MailMerge; }
        }

        MetaProperties Document.ContentTypeProperties
        {
            get { return this.ContentTypeProperties; }
        }

        public object get_AttachedTemplate()
        {
            return this.attachedTemplate;
        }

        // Takes a template or the path of one.
        public void set_AttachedTemplate(ref object prop)
        {
            // A path is not looked up: anything but a Template object gives a new empty template,
            // while Word attaches the template at that path.
            this.attachedTemplate = prop as Template ?? new WordTemplate();
        }

        // Styles are not modelled; there is nothing to bring up to date.
        public void UpdateStyles()
        {
        }

        // An in-memory document holds no macros.
        public void RunAutoMacro(WdAutoMacros Which)
        {
        }

        // Protection is not modelled: the text stays editable.
        public void Protect(WdProtectionType Type, [Optional] ref object NoReset, [Optional] ref object Password, [Optional] ref object UseIRM, [Optional] ref object EnforceStyleLock)
        {
        }

        // Writes the text to the file, which becomes the document's full name.
        public void SaveAs([Optional] ref object FileName, [Optional] ref object FileFormat, [Optional] ref object LockComments, [Optional] ref object Password,
            [Optional] ref object AddToRecentFiles, [Optional] ref object WritePassword, [Optional] ref object ReadOnlyRecommended, [Optional] ref object EmbedTrueTypeFonts,
            [Optional] ref object SaveNativePictureFormat, [Optional] ref object SaveFormsData, [Optional] ref object SaveAsAOCELetter, [Optional] ref object Encoding,
            [Optional] ref object InsertLineBreaks, [Optional] ref object AllowSubstitutions, [Optional] ref object LineEnding, [Optional] ref object AddBiDiMarks)
        {
            // FileFormat and the other options are ignored and the text is written as plain text;
            // Word writes the format FileFormat names.
            string fullName = FileName as string ?? this.FullName;
            File.WriteAllText(fullName, this.Content.Text);
            this.FullName = fullName;
        }

        public void Close([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument)
        {
            // SaveChanges is ignored and nothing is written; Word saves, discards or prompts as
            // SaveChanges says.
            this.application.Documents.Opened.Remove(this);
        }
    }

    public sealed class WordTemplate : Template
    {
    }

    public sealed class WordRange : Range
    {
        private readonly WordApplication application;

        internal WordRange(WordApplication application)
        {
            this.application = application;
            this.Text = string.Empty;
        }

        public string Text { get; set; }

        public void Copy()
        {
            this.application.Clipboard = this.Text;
        }

        public void PasteAndFormat(WdRecoveryType Type)
        {
            // Only plain text goes through the clipboard and Type is ignored; Word carries
            // formatting through it as well.
            this.Text = this.application.Clipboard;
        }
    }

    // One section, as a new document has.
    public sealed class WordSections : Sections
    {
        private readonly List<WordSection> sections;

        internal WordSections(WordApplication application)
        {
            this.sections = new List<WordSection> { new WordSection(application) };
        }

        public IEnumerator GetEnumerator()
        {
            return this.sections.GetEnumerator();
        }
    }

    public sealed class WordSection : Section
    {
        internal WordSection(WordApplication application)
        {
            this.Headers = new WordHeadersFooters(application);
            this.Footers = new WordHeadersFooters(application);
        }

        public WordHeadersFooters Headers { get; private set; }

        public WordHeadersFooters Footers { get; private set; }

        HeadersFooters Section.Headers
        {
            get { return this.Headers; }
        }

        HeadersFooters Section.Footers
        {
            get { return this.Footers; }
        }
    }

    // The primary, first-page and even-page header (or footer) of a section.
    public sealed class WordHeadersFooters : HeadersFooters
    {
        private readonly Dictionary<WdHeaderFooterIndex, WordHeaderFooter> headersFooters;

        internal WordHeadersFooters(WordApplication application)
        {
            this.headersFooters = Enum.GetValues(typeof(WdHeaderFooterIndex)).Cast<WdHeaderFooterIndex>().ToDictionary(i => i, i => new WordHeaderFooter(application));
        }

        public HeaderFooter this[WdHeaderFooterIndex Index]
        {
            get { return this.headersFooters[Index]; }
        }
    }

    public sealed class WordHeaderFooter : HeaderFooter
    {
        internal WordHeaderFooter(WordApplication application)
        {
            this.Range = new WordRange(application);
        }

        public WordRange Range { get; private set; }

        Range HeaderFooter.Range
        {
            get { return this.Range; }
        }
    }

    // Margins in points (Word's default of 2.54 cm each); DifferentFirstPageHeaderFooter is -1 when set.
    public sealed class WordPageSetup : PageSetup
    {
        public WordPageSetup()
        {
            this.LeftMargin = this.RightMargin = this.TopMargin = this.BottomMargin = 72f;
        }

        public float LeftMargin { get; set; }

        public float RightMargin { get; set; }

        public float TopMargin { get; set; }

        public float BottomMargin { get; set; }

        public int DifferentFirstPageHeaderFooter { get; set; }
    }

    public sealed class WordMailMerge : MailMerge
    {
        public WordMailMerge()
        {
            this.DataSource = new WordMailMergeDataSource(WdMailMergeDataSource.wdNoMergeInfo, -1);
        }

        public MailMergeDataSource DataSource { get; private set; }

        public int ViewMailMergeFieldCodes { get; set; }

        // Opens the file as the document's data source. Records are counted in a delimited text
        // file (a header line, then one line per record); of other files the count is unknown (-1).
        public void OpenDataSource(string Name, [Optional] ref object Format, [Optional] ref object ConfirmConversions, [Optional] ref object ReadOnly,
            [Optional] ref object LinkToSource, [Optional] ref object AddToRecentFiles, [Optional] ref object PasswordDocument, [Optional] ref object PasswordTemplate,
            [Optional] ref object Revert, [Optional] ref object WritePasswordDocument, [Optional] ref object WritePasswordTemplate, [Optional] ref object Connection,
            [Optional] ref object SQLStatement, [Optional] ref object SQLStatement1, [Optional] ref object OpenExclusive, [Optional] ref object SubType)
        {
            if (!File.Exists(Name))
            {
                throw new COMException("Word could not find the data source " + Name + ".");
            }

            string extension = System.IO.Path.GetExtension(Name).ToLowerInvariant();
            // Records are counted as non-blank lines minus the header line, without Word's parsing
            // of fields, so an empty file gives -1 and a header alone gives 0.
            int records = extension == ".csv" || extension == ".txt" ? File.ReadAllLines(Name).Count(l => l.Trim().Length > 0) - 1 : -1;

            this.DataSource = new WordMailMergeDataSource(WdMailMergeDataSource.wdMergeInfoFromODSO, records);
        }
    }

    public sealed class WordMailMergeDataSource : MailMergeDataSource
    {
        internal WordMailMergeDataSource(WdMailMergeDataSource type, int recordCount)
        {
            this.Type = type;
            this.RecordCount = recordCount;
        }

        public WdMailMergeDataSource Type { get; private set; }

        public int RecordCount { get; private set; }
    }

    // A document's content-type (document library) properties.
    public sealed class WordMetaProperties : MetaProperties
    {
        private readonly List<WordMetaProperty> properties = new List<WordMetaProperty>();

        public int Count
        {
            get { return this.properties.Count; }
        }

        // By position (counted from 1) or by name.
        public MetaProperty this[object Index]
        {
            get
            {
                string name = Index as string;
                return name != null ? this.properties.First(p => p.Name == name) : this.properties[(int)Index - 1];
            }
        }

        public WordMetaProperty Add(string name, MsoMetaPropertyType type, object value)
        {
            WordMetaProperty property = new WordMetaProperty(name, type) { Value = value };
            this.properties.Add(property);
            return property;
        }

        public IEnumerator GetEnumerator()
        {
            return this.properties.GetEnumerator();
        }
    }

    public sealed class WordMetaProperty : MetaProperty
    {
        public WordMetaProperty(string name, MsoMetaPropertyType type)
        {
            this.Name = name;
            this.Type = type;
        }

        public string Name { get; private set; }

        public MsoMetaPropertyType Type { get; private set; }

        public object Value { get; set; }
    }
}
