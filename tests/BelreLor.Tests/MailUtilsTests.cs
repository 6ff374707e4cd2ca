/*
 * Runs MailUtils against OfficeStandIn's in-memory mail items, whose fields each test fills in and
 * then reads back, so neither Outlook nor a server takes part. Subject tests read the subject and
 * the item's save count after each call; address tests pass the sender address together with the
 * item, because the item's account and sender entry decide the fallbacks. Only the
 * unresolvable-address test depends on outside state, reading DefaultDomain from the add-in's
 * settings as they stand when it runs.
 */
using System;
using System.Linq;
using BelreLor;
using OfficeStandIn;
using Xunit;

namespace BelreLor.Tests
{
    /// <summary>
    /// MailUtils on in-memory Outlook items: the document numbers a saved mail's subject collects,
    /// the sender's SMTP address behind an Exchange address, and which attachments are files.
    /// </summary>
    public class MailUtilsTests
    {
        /// <summary>
        /// MAPI property URL the tests write on an attachment through its Properties dictionary;
        /// HasFileAttachment and GetAttachments find it there.
        /// </summary>
        private const string ContentId = "http://schemas.microsoft.com/mapi/proptag/0x3712001E";

        [Fact]
        public void DocumentNumbersOfOneMailShareOneBracket()
        {
            var mail = new OutlookMailItem { Subject = "Offerte" };

            // Traced: "Offerte" becomes "Offerte [20170907093322]", then "Offerte [20170907093322,
            // 20170907093323]"; the third call repeats the first number and leaves the subject as
            // it was.
            MailUtils.AddDocnumberToMailSubject(mail, "20170907093322");
            MailUtils.AddDocnumberToMailSubject(mail, "20170907093323");
            MailUtils.AddDocnumberToMailSubject(mail, "20170907093322");

            Assert.Equal("Offerte [20170907093322, 20170907093323]", mail.Subject);
            // Two saves for three calls, so the repeated number causes no save.
            Assert.Equal(2, mail.Saves);
        }

        [Fact]
        public void ABracketWithoutANumberIsLeftAlone()
        {
            var mail = new OutlookMailItem { Subject = "Vraag [extern]" };

            // The existing bracket holds no document number, so the number gets a bracket of its
            // own after a space instead of joining "extern".
            MailUtils.AddDocnumberToMailSubject(mail, "20170907093322");

            Assert.Equal("Vraag [extern] [20170907093322]", mail.Subject);
        }

        [Fact]
        public void AnExchangeSenderIsMailedAtTheAccountItWasSentWith()
        {
            var mail = new OutlookMailItem { Sender = new OutlookAddressEntry("jdoe", "j.doe@example.org", exchange: true), SendUsingAccount = new OutlookAccount("secretariaat@example.org") };

            // With a send account set, its address wins over the Exchange sender's own SMTP
            // address.
            Assert.Equal("secretariaat@example.org", MailUtils.DetermineEmailAddressFromAccount(mail.SenderEmailAddress, mail));
        }

        [Fact]
        public void WithoutAnAccountTheExchangeSenderIsFoundThroughAReply()
        {
            var mail = new OutlookMailItem { Sender = new OutlookAddressEntry("jdoe", "j.doe@example.org", exchange: true) };

            // Without a send account the result is the SMTP address held by the Exchange sender
            // entry.
            Assert.Equal("j.doe@example.org", MailUtils.DetermineEmailAddressFromAccount(mail.SenderEmailAddress, mail));
        }

        [Fact]
        public void AnExchangeAddressThatCannotBeResolvedBecomesItsNameAtTheDefaultDomain()
        {
            var mail = new OutlookMailItem();

            // The address's last cn value "JDoe" comes back lowercased as "jdoe", then "@" and the
            // configured default domain.
            Assert.Equal("jdoe@" + BelreLor.Properties.Settings.Default.DefaultDomain, MailUtils.DetermineEmailAddressFromAccount("/o=Exchange/ou=Users/cn=Recipients/cn=JDoe", mail));
        }

        [Fact]
        public void AnSmtpAddressIsKeptAndNoAddressFallsBackToTheAccount()
        {
            var mail = new OutlookMailItem { SendUsingAccount = new OutlookAccount("secretariaat@example.org") };

            // An address that is already SMTP comes back unchanged.
            Assert.Equal("j.doe@example.org", MailUtils.DetermineEmailAddressFromAccount("j.doe@example.org", mail));
            // An empty address falls back to the send account's address.
            Assert.Equal("secretariaat@example.org", MailUtils.DetermineEmailAddressFromAccount("", mail));
        }

        [Fact]
        public void OnlyAnExchangeAddressEntryHasAnSmtpAddressToFind()
        {
            Assert.Equal("j.doe@example.org", MailUtils.DetermineEmailAddressFromAddressEntry(new OutlookAddressEntry("jdoe", "j.doe@example.org", exchange: true)));
            // A non-Exchange entry yields an empty string, not its own address.
            Assert.Equal("", MailUtils.DetermineEmailAddressFromAddressEntry(new OutlookAddressEntry("j.doe@example.org", "j.doe@example.org")));
            Assert.Throws<ArgumentNullException>(() => MailUtils.DetermineEmailAddressFromAddressEntry(null));
        }

        [Fact]
        public void InlineImagesAreNoFileAttachments()
        {
            var mail = new OutlookMailItem();
            var image = mail.Attachments.Add(new OutlookAttachment("image001.png", new byte[1]));
            // The image's value begins with the image's own file name.
            image.Properties[ContentId] = "image001.png@01D3A4B2.5C6D7E80";

            Assert.False(MailUtils.HasFileAttachment(mail));

            var offer = mail.Attachments.Add(new OutlookAttachment("offerte.pdf", new byte[1]));
            var forwarded = mail.Attachments.Add(new OutlookAttachment("verslag.docx", new byte[1]));
            // This value does not begin with the file name, and the docx still counts as a file
            // below.
            forwarded.Properties[ContentId] = "0123456789abcdef0123456789abcdef@example.org";

            Assert.True(MailUtils.HasFileAttachment(mail));
            // GetAttachments keeps the order in which attachments were added and leaves out the
            // inline image.
            Assert.Equal(new[] { "offerte.pdf", "verslag.docx" }, MailUtils.GetAttachments(mail).Select(a => a.FileName));
        }
    }
}
