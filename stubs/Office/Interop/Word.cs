// Stands in for the Word interop assembly (Microsoft.Office.Interop.Word): the interfaces, members
// and enum values the add-ins call, as plain interfaces that in-memory objects implement.
// Document is a COM import, so callers may leave out "ref" as they do with the real interop.
// Selection, Window and Windows are the project's own (007_Microsoft/src/Microsoft/Office).
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    // "new Application()" starts another Word, as the COM class does.
    [ComImport, Guid("5A7A1C36-2E4B-4F0A-9C57-0B8E1F6D2A02"), CoClass(typeof(global::OfficeStandIn.WordApplication))]
    public interface Application
    {
        Document ActiveDocument { get; }
        Documents Documents { get; }
        bool Visible { get; set; }
        bool DisplayDocumentInformationPanel { get; set; }
        float CentimetersToPoints(float Centimeters);
        void Quit([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument);
    }

    /// <summary>
    /// In Word's interop every interface is a COM import, but here only Application and Document
    /// are. So the COM rule that lets callers leave out "ref" does not cover Documents.Add,
    /// Documents.Open or MailMerge.OpenDataSource.
    /// </summary>
    public interface Documents
    {
        Document Add([Optional] ref object Template, [Optional] ref object NewTemplate, [Optional] ref object DocumentType, [Optional] ref object Visible);
        Document Open(ref object FileName, [Optional] ref object ConfirmConversions, [Optional] ref object ReadOnly, [Optional] ref object AddToRecentFiles,
            [Optional] ref object PasswordDocument, [Optional] ref object PasswordTemplate, [Optional] ref object Revert, [Optional] ref object WritePasswordDocument,
            [Optional] ref object WritePasswordTemplate, [Optional] ref object Format, [Optional] ref object Encoding, [Optional] ref object Visible,
            [Optional] ref object OpenAndRepair, [Optional] ref object DocumentDirection, [Optional] ref object NoEncodingDialog, [Optional] ref object XMLTransform);
    }

    [ComImport, Guid("5A7A1C36-2E4B-4F0A-9C57-0B8E1F6D2A03")]
    public interface Document
    {
        Application Application { get; }
        string Name { get; }
        string FullName { get; }
        string Path { get; }
        Range Content { get; }
        Sections Sections { get; }
        PageSetup PageSetup { get; }
        MailMerge MailMerge { get; }
        Microsoft.Office.Core.MetaProperties ContentTypeProperties { get; }
        object get_AttachedTemplate();
        void set_AttachedTemplate(ref object prop);
        void UpdateStyles();
        void RunAutoMacro(WdAutoMacros Which);
        void Protect(WdProtectionType Type, [Optional] ref object NoReset, [Optional] ref object Password, [Optional] ref object UseIRM, [Optional] ref object EnforceStyleLock);
        void SaveAs([Optional] ref object FileName, [Optional] ref object FileFormat, [Optional] ref object LockComments, [Optional] ref object Password,
            [Optional] ref object AddToRecentFiles, [Optional] ref object WritePassword, [Optional] ref object ReadOnlyRecommended, [Optional] ref object EmbedTrueTypeFonts,
            [Optional] ref object SaveNativePictureFormat, [Optional] ref object SaveFormsData, [Optional] ref object SaveAsAOCELetter, [Optional] ref object Encoding,
            [Optional] ref object InsertLineBreaks, [Optional] ref object AllowSubstitutions, [Optional] ref object LineEnding, [Optional] ref object AddBiDiMarks);
        void Close([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument);
    }

    public interface Template
    {
    }

    public interface PageSetup
    {
        float LeftMargin { get; set; }
        float RightMargin { get; set; }
        float TopMargin { get; set; }
        float BottomMargin { get; set; }
        int DifferentFirstPageHeaderFooter { get; }
    }

    public interface Sections : IEnumerable
    {
    }

    public interface Section
    {
        HeadersFooters Headers { get; }
        HeadersFooters Footers { get; }
    }

    public interface HeadersFooters
    {
        HeaderFooter this[WdHeaderFooterIndex Index] { get; }
    }

    public interface HeaderFooter
    {
        Range Range { get; }
    }

    public interface Range
    {
        void Copy();
        void PasteAndFormat(WdRecoveryType Type);
    }

    public interface MailMerge
    {
        MailMergeDataSource DataSource { get; }
        int ViewMailMergeFieldCodes { get; set; }
        void OpenDataSource(string Name, [Optional] ref object Format, [Optional] ref object ConfirmConversions, [Optional] ref object ReadOnly,
            [Optional] ref object LinkToSource, [Optional] ref object AddToRecentFiles, [Optional] ref object PasswordDocument, [Optional] ref object PasswordTemplate,
            [Optional] ref object Revert, [Optional] ref object WritePasswordDocument, [Optional] ref object WritePasswordTemplate, [Optional] ref object Connection,
            [Optional] ref object SQLStatement, [Optional] ref object SQLStatement1, [Optional] ref object OpenExclusive, [Optional] ref object SubType);
    }

    public interface MailMergeDataSource
    {
        WdMailMergeDataSource Type { get; }
        int RecordCount { get; }
    }

    public enum WdMailMergeDataSource
    {
        wdNoMergeInfo = -1,
        wdMergeInfoFromODSO = 5
    }

    public enum WdSaveFormat
    {
        wdFormatDocument = 0,
        wdFormatTemplate = 1,
        wdFormatText = 2,
        wdFormatTextLineBreaks = 3,
        wdFormatDOSText = 4,
        wdFormatDOSTextLineBreaks = 5,
        wdFormatRTF = 6,
        wdFormatUnicodeText = 7,
        wdFormatHTML = 8,
        wdFormatWebArchive = 9,
        wdFormatFilteredHTML = 10,
        wdFormatXML = 11,
        wdFormatXMLDocument = 12,
        wdFormatXMLDocumentMacroEnabled = 13,
        wdFormatXMLTemplate = 14,
        wdFormatXMLTemplateMacroEnabled = 15,
        wdFormatDocumentDefault = 16,
        wdFormatPDF = 17,
        wdFormatXPS = 18,
        wdFormatFlatXML = 19,
        wdFormatFlatXMLMacroEnabled = 20,
        wdFormatFlatXMLTemplate = 21,
        wdFormatFlatXMLTemplateMacroEnabled = 22
    }

    public enum WdProtectionType
    {
        wdNoProtection = -1
    }

    public enum WdAutoMacros
    {
        wdAutoExec = 0
    }

    public enum WdHeaderFooterIndex
    {
        wdHeaderFooterPrimary = 1,
        wdHeaderFooterFirstPage = 2,
        wdHeaderFooterEvenPages = 3
    }

    public enum WdRecoveryType
    {
        wdFormatOriginalFormatting = 16
    }

    public enum WdSaveOptions
    {
        wdDoNotSaveChanges = 0
    }
}
