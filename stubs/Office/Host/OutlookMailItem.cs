// Stands in for Outlook's items and what hangs off them: a mail item (recipients kept in step with
// To/CC/BCC, attachments, user properties; Save, Send and SaveAs recorded), an appointment, address
// entries of SMTP or Exchange users, and the sending account.
//
//   var mail = new OutlookMailItem { Subject = "Offer", To = "a@example.org; b@example.org" };
//   mail.Sender = new OutlookAddressEntry("Sender", "sender@example.org", exchange: true);
//   mail.Attachments.Add(@"/tmp/offer.pdf", OlAttachmentType.olByValue, 1, "offer.pdf");
//   mail.Send();                                       // mail.Sent, mail.SentOn
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Office.Interop.Outlook;

namespace OfficeStandIn
{
    public sealed class OutlookMailItem : MailItem
    {
        private const int CcType = 2;
        private const int BccType = 3;

        public OutlookMailItem()
        {
            this.Recipients = new OutlookRecipients();
            this.Attachments = new OutlookAttachments();
            this.UserProperties = new OutlookUserProperties();
            this.ReceivedTime = DateTime.Now;
        }

        public string Subject { get; set; }

        public string HTMLBody { get; set; }

        public string BillingInformation { get; set; }

        public OutlookRecipients Recipients { get; private set; }

        public OutlookAttachments Attachments { get; private set; }

        public OutlookUserProperties UserProperties { get; private set; }

        public AddressEntry Sender { get; set; }

        public Account SendUsingAccount { get; set; }

        public DateTime ReceivedTime { get; set; }

        public DateTime SentOn { get; private set; }

        public bool Sent { get; private set; }

        // How often the item was saved.
        public int Saves { get; private set; }

        // The address entry of the sender: an X.500 address for an Exchange user, else SMTP.
        public string SenderEmailAddress
        {
            get { return this.Sender == null ? null : ((OutlookAddressEntry)this.Sender).Address; }
        }

        public string SenderEmailType
        {
            get { return this.Sender == null ? null : this.Sender.Type; }
        }

        // The address the mail is sent on behalf of (Outlook's From field).
        public string SentOnBehalfOfName { get; set; }

        // The recipient lines as Outlook shows them; setting one replaces that kind of recipient.
        public string To
        {
            get { return this.Recipients.Line((int)OlMailRecipientType.olTo); }
            set { this.Recipients.SetLine((int)OlMailRecipientType.olTo, value); }
        }

        public string CC
        {
            get { return this.Recipients.Line(CcType); }
            set { this.Recipients.SetLine(CcType, value); }
        }

        public string BCC
        {
            get { return this.Recipients.Line(BccType); }
            set { this.Recipients.SetLine(BccType, value); }
        }

        Recipients MailItem.Recipients
        {
            get { return this.Recipients; }
        }

        Attachments MailItem.Attachments
        {
            get { return this.Attachments; }
        }

        UserProperties MailItem.UserProperties
        {
            get { return this.UserProperties; }
        }

        public object Copy()
        {
            // User properties and the save count are not carried over, and the attachment objects
            // are shared with the original, unlike Outlook's Copy, which duplicates the whole
            // item.
            OutlookMailItem copy = new OutlookMailItem { Subject = this.Subject, HTMLBody = this.HTMLBody, BillingInformation = this.BillingInformation, Sender = this.Sender, SendUsingAccount = this.SendUsingAccount, ReceivedTime = this.ReceivedTime };
            copy.Sent = this.Sent;
            copy.SentOn = this.SentOn;
            foreach (OutlookRecipient recipient in this.Recipients)
            {
                copy.Recipients.Add(recipient.AddressEntry).Type = recipient.Type;
            }
            foreach (OutlookAttachment attachment in this.Attachments)
            {
                copy.Attachments.Add(attachment);
            }
            return copy;
        }

        // An item held in memory only has nowhere to be removed from.
        public void Delete()
        {
        }

        // A reply goes to the sender.
        public MailItem Reply()
        {
            // The reply's body stays empty, unlike Outlook, whose reply quotes the original
            // message.
            OutlookMailItem reply = new OutlookMailItem { Subject = "RE: " + this.Subject };
            reply.Recipients.Add(this.Sender);
            return reply;
        }

        public void Save()
        {
            this.Saves++;
        }

        // Writes the item as text: its header lines, then the body.
        public void SaveAs(string Path, [Optional] object Type)
        {
            // Type is ignored and plain text is always written, unlike Outlook, which saves in the
            // format Type names.
            StringBuilder text = new StringBuilder();
            text.AppendLine("From: " + this.SenderEmailAddress);
            text.AppendLine("To: " + this.To);
            text.AppendLine("Subject: " + this.Subject);
            text.AppendLine();
            text.Append(this.HTMLBody);
            File.WriteAllText(Path, text.ToString());
        }

        // A sent mail arrives in the Sent Items of the running Outlook.
        public void Send()
        {
            this.Sent = true;
            this.SentOn = DateTime.Now;
            OutlookApplication.Running?.SentMail.Items.Add(this);
        }
    }

    public sealed class OutlookAppointmentItem : AppointmentItem
    {
        public OutlookAppointmentItem()
        {
            this.Recipients = new OutlookRecipients();
        }

        public string Subject { get; set; }

        public OutlookRecipients Recipients { get; private set; }

        public OlMeetingStatus MeetingStatus { get; set; }

        Recipients AppointmentItem.Recipients
        {
            get { return this.Recipients; }
        }
    }

    public sealed class OutlookRecipients : Recipients
    {
        private readonly List<OutlookRecipient> recipients = new List<OutlookRecipient>();

        public int Count
        {
            get { return this.recipients.Count; }
        }

        // Outlook counts from 1.
        public Recipient this[object Index]
        {
            get { return this.recipients[(int)Index - 1]; }
        }

        // A name added by hand is an SMTP address until Exchange resolves it.
        public Recipient Add(string Name)
        {
            return this.Add(new OutlookAddressEntry(Name, Name));
        }

        public OutlookRecipient Add(AddressEntry addressEntry)
        {
            OutlookRecipient recipient = new OutlookRecipient(addressEntry);
            this.recipients.Add(recipient);
            return recipient;
        }

        public void Remove(int Index)
        {
            this.recipients.RemoveAt(Index - 1);
        }

        public bool ResolveAll()
        {
            // Every recipient is marked resolved and true is returned whatever its name, while
            // Outlook returns false when any name cannot be resolved.
            this.recipients.ForEach(r => r.Resolve());
            return true;
        }

        public IEnumerator GetEnumerator()
        {
            return this.recipients.GetEnumerator();
        }

        internal string Line(int type)
        {
            return string.Join("; ", this.recipients.Where(r => r.Type == type).Select(r => r.Address));
        }

        internal void SetLine(int type, string line)
        {
            this.recipients.RemoveAll(r => r.Type == type);
            foreach (string address in (line ?? string.Empty).Split(';').Select(a => a.Trim()).Where(a => a.Length > 0))
            {
                this.Add(address).Type = type;
            }
        }
    }

    public sealed class OutlookRecipient : Recipient
    {
        public OutlookRecipient(AddressEntry addressEntry)
        {
            this.AddressEntry = addressEntry;
            this.Type = (int)OlMailRecipientType.olTo;
        }

        public AddressEntry AddressEntry { get; private set; }

        public string Address
        {
            get { return ((OutlookAddressEntry)this.AddressEntry).Address; }
        }

        public bool Resolved { get; private set; }

        public int Type { get; set; }

        public bool Resolve()
        {
            this.Resolved = true;
            return true;
        }
    }

    public sealed class OutlookAddressEntry : AddressEntry
    {
        private readonly string name;
        private readonly string smtpAddress;

        public OutlookAddressEntry(string name, string smtpAddress, bool exchange = false)
        {
            this.name = name;
            this.smtpAddress = smtpAddress;
            this.Type = exchange ? "EX" : "SMTP";
        }

        public string Type { get; private set; }

        // Exchange addresses its users by X.500 name, not by SMTP address.
        public string Address
        {
            // The X.500 path is a fixed prefix plus the name; a real Exchange address depends on
            // the organisation's directory.
            get { return this.Type == "EX" ? "/o=Exchange/ou=Users/cn=Recipients/cn=" + this.name : this.smtpAddress; }
        }

        public ExchangeUser GetExchangeUser()
        {
            return this.Type == "EX" ? new OutlookExchangeUser(this.name, this.smtpAddress) : null;
        }

        // An entry here is one person, never a distribution list.
        public ExchangeDistributionList GetExchangeDistributionList()
        {
            return null;
        }
    }

    public sealed class OutlookExchangeUser : ExchangeUser
    {
        public OutlookExchangeUser(string name, string primarySmtpAddress)
        {
            this.Name = name;
            this.PrimarySmtpAddress = primarySmtpAddress;
        }

        public string Name { get; private set; }

        public string PrimarySmtpAddress { get; private set; }
    }

    public sealed class OutlookAccount : Account
    {
        public OutlookAccount(string smtpAddress)
        {
            this.SmtpAddress = smtpAddress;
        }

        public string SmtpAddress { get; private set; }
    }

    public sealed class OutlookAttachments : Attachments
    {
        private readonly List<OutlookAttachment> attachments = new List<OutlookAttachment>();

        public int Count
        {
            get { return this.attachments.Count; }
        }

        // Outlook counts from 1.
        public Attachment this[object Index]
        {
            get { return this.attachments[(int)Index - 1]; }
        }

        // Attaches a copy of the file at Source.
        public Attachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName)
        {
            // Source must be a file path here, and Type and Position are ignored; Outlook also
            // accepts an Outlook item as Source.
            string path = (string)Source;
            string name = DisplayName as string ?? Path.GetFileName(path);
            return this.Add(new OutlookAttachment(Path.GetFileName(path), File.ReadAllBytes(path), name));
        }

        public OutlookAttachment Add(OutlookAttachment attachment)
        {
            this.attachments.Add(attachment);
            return attachment;
        }

        public void Remove(int Index)
        {
            this.attachments.RemoveAt(Index - 1);
        }

        public IEnumerator GetEnumerator()
        {
            return this.attachments.GetEnumerator();
        }
    }

    public sealed class OutlookAttachment : Attachment, PropertyAccessor
    {
        private readonly byte[] content;

        public OutlookAttachment(string fileName, byte[] content, string displayName = null)
        {
            this.FileName = fileName;
            this.content = content;
            this.DisplayName = displayName ?? fileName;
            this.Properties = new Dictionary<string, object>();
        }

        public string FileName { get; private set; }

        public string DisplayName { get; private set; }

        public OlAttachmentType Type
        {
            // Always by value, whatever Type was given to Add; Outlook reports the kind the
            // attachment was added as.
            get { return OlAttachmentType.olByValue; }
        }

        // MAPI properties by schema name (e.g. the content id of an inline image).
        public Dictionary<string, object> Properties { get; private set; }

        public PropertyAccessor PropertyAccessor
        {
            get { return this; }
        }

        // Like Outlook, asking for a property the attachment does not have fails.
        public dynamic GetProperty(string SchemaName)
        {
            object value;
            if (!this.Properties.TryGetValue(SchemaName, out value))
            {
                throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.");
            }
            return value;
        }

        public void SaveAsFile(string Path)
        {
            File.WriteAllBytes(Path, this.content);
        }
    }

    public sealed class OutlookUserProperties : UserProperties
    {
        private readonly List<OutlookUserProperty> properties = new List<OutlookUserProperty>();

        // By name; null when the item has no such property.
        public UserProperty this[object Index]
        {
            get { return this.properties.FirstOrDefault(p => p.Name == (string)Index); }
        }

        public OutlookUserProperty Add(string name, object value)
        {
            OutlookUserProperty property = new OutlookUserProperty(name) { Value = value };
            this.properties.Add(property);
            return property;
        }

        UserProperty UserProperties.Add(string Name, OlUserPropertyType Type, object AddToFolderFields, object DisplayFormat)
        {
            // Type, AddToFolderFields and DisplayFormat are ignored and the value starts null,
            // unlike Outlook, which creates a property of the given type.
            return this.Add(Name, null);
        }
    }

    public sealed class OutlookUserProperty : UserProperty
    {
        public OutlookUserProperty(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }

        public object Value { get; set; }
    }
}
