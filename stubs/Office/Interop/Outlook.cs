// Stands in for the Outlook interop assembly (Microsoft.Office.Interop.Outlook): the interfaces,
// members and enum values the add-ins call, as plain interfaces that in-memory objects implement.
// Recipients, Selection and the event delegates are the project's own (007_Microsoft/src/Microsoft/Office).
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    // "new Application()" attaches to the running Outlook, as the COM class does.
    [ComImport, Guid("5A7A1C36-2E4B-4F0A-9C57-0B8E1F6D2A01"), CoClass(typeof(global::OfficeStandIn.RunningOutlook))]
    public interface Application
    {
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
        Inspectors Inspectors { get; }
        NameSpace GetNamespace(string Type);
    }

    public interface NameSpace
    {
        Recipient CurrentUser { get; }
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
    }

    public interface MAPIFolder
    {
        Items Items { get; }
    }

    public interface Explorer
    {
        Selection Selection { get; }
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        event ExplorerEvents_10_ActivateEventHandler Activate;
    }

    public interface Inspectors
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface Inspector
    {
        object CurrentItem { get; }
        object WordEditor { get; }
        /// <summary>
        /// Inspector here has only the Close event. In Outlook's interop, Inspector also has a
        /// Close method that takes an OlInspectorClose value, next to this event from
        /// InspectorEvents_10_Event.
        /// </summary>
        event InspectorEvents_CloseEventHandler Close;
    }

    public interface Items
    {
        event ItemsEvents_ItemAddEventHandler ItemAdd;
    }

    /// <summary>
    /// MailItem here has none of the item events. In Outlook's interop it also takes them from
    /// ItemEvents_10_Event, where Send and Reply are events as well as methods, so calls to those
    /// methods there draw an ambiguity warning.
    /// </summary>
    public interface MailItem
    {
        Attachments Attachments { get; }
        string To { get; set; }
        string CC { get; set; }
        string BCC { get; set; }
        string Subject { get; set; }
        string HTMLBody { get; set; }
        string BillingInformation { get; set; }
        DateTime ReceivedTime { get; }
        DateTime SentOn { get; }
        bool Sent { get; }
        Recipients Recipients { get; }
        Account SendUsingAccount { get; }
        AddressEntry Sender { get; }
        string SenderEmailAddress { get; }
        string SenderEmailType { get; }
        string SentOnBehalfOfName { get; set; }
        UserProperties UserProperties { get; }
        object Copy();
        void Delete();
        MailItem Reply();
        void Save();
        void SaveAs(string Path, [Optional] object Type);
        void Send();
    }

    public interface AppointmentItem
    {
        string Subject { get; }
        Recipients Recipients { get; }
        OlMeetingStatus MeetingStatus { get; set; }
    }

    public interface ReportItem
    {
        string Subject { get; }
    }

    public interface ContactItem
    {
        string Subject { get; }
    }

    public interface TaskItem
    {
        string Subject { get; }
    }

    public interface MeetingItem
    {
        string Subject { get; }
    }

    public interface Attachments : IEnumerable
    {
        int Count { get; }
        Attachment this[object Index] { get; }
        Attachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName);
        void Remove(int Index);
    }

    public interface Attachment
    {
        string DisplayName { get; }
        string FileName { get; }
        OlAttachmentType Type { get; }
        PropertyAccessor PropertyAccessor { get; }
        void SaveAsFile(string Path);
    }

    public interface PropertyAccessor
    {
        dynamic GetProperty(string SchemaName);
    }

    public interface Recipient
    {
        string Address { get; }
        AddressEntry AddressEntry { get; }
        bool Resolved { get; }
        int Type { get; set; }
        bool Resolve();
    }

    public interface AddressEntry
    {
        string Type { get; }
        ExchangeUser GetExchangeUser();
        ExchangeDistributionList GetExchangeDistributionList();
    }

    public interface ExchangeUser
    {
        string Name { get; }
        string PrimarySmtpAddress { get; }
    }

    public interface ExchangeDistributionList
    {
        string PrimarySmtpAddress { get; }
    }

    public interface Account
    {
        string SmtpAddress { get; }
    }

    public interface UserProperties
    {
        UserProperty this[object Index] { get; }
        UserProperty Add(string Name, OlUserPropertyType Type, [Optional] object AddToFolderFields, [Optional] object DisplayFormat);
    }

    public interface UserProperty
    {
        object Value { get; set; }
    }

    public enum OlAttachmentType
    {
        olByValue = 1
    }

    public enum OlSaveAsType
    {
        olMSG = 3
    }

    public enum OlMailRecipientType
    {
        olTo = 1
    }

    public enum OlMeetingRecipientType
    {
        olOptional = 2
    }

    public enum OlDefaultFolders
    {
        olFolderSentMail = 5
    }

    public enum OlUserPropertyType
    {
        olText = 1
    }

    public enum OlMeetingStatus
    {
        olNonMeeting = 0,
        olMeeting = 1
    }
}
