/*
 * Tests the per-window state that the Outlook add-in keeps, starting the add-in afresh in each
 * test. Windows opened before start are handed over through the constructor's callback, and
 * windows opened later through the running Outlook. State is then found by window or by unique
 * mail id, or made on demand by a ribbon callback. Closing a window drops its state, but a window
 * marked for sending keeps it until the state is disposed. An export mail carries a portal url and
 * a message guid in its subject, and the add-in fills it from that portal's distribution service.
 */
using System;
using System.Collections.Generic;
using OfficeStandIn;
using WebServicesStandIn;
using Welrero.CommunicationCentre.WebClients.DistributionServiceWS;
using Xunit;

namespace MelviRio.Tests
{
    /// <summary>
    /// The add-in's state per mail or appointment window (OutlookInspector): made when Outlook opens
    /// a window (or for the window Outlook started with), found from a ribbon callback, and dropped
    /// when the window closes.
    /// </summary>
    public class InspectorTests
    {
        [Fact]
        public void FollowsMailAndAppointmentWindowsUntilTheyClose()
        {
            using (var session = new StartedAddIn())
            {
                var mail = new OutlookMailItem { Subject = "Offer" };
                var appointment = new OutlookAppointmentItem { Subject = "Board meeting" };

                // Opening a window makes its state at once; no ribbon callback is needed first.
                var mailWindow = session.Outlook.Open(mail);
                var appointmentWindow = session.Outlook.Open(appointment);

                OutlookInspector mailState = session.StateOf(mailWindow);
                Assert.Same(mail, mailState.MailItem);
                Assert.Null(mailState.AppointmentItem);
                // "Offer" is not a portal;guid pair, so the mail is not treated as coming from an
                // export.
                Assert.False(mailState.IsMailFromExport);
                Assert.Same(appointment, session.StateOf(appointmentWindow).AppointmentItem);
                Assert.Null(session.StateOf(appointmentWindow).MailItem);

                // Closing one window drops only its own state; the other window's state stays.
                mailWindow.Close();
                Assert.Null(session.StateOf(mailWindow));
                Assert.NotNull(session.StateOf(appointmentWindow));
            }
        }

        [Fact]
        public void TakesUpTheMailOutlookWasStartedWith()
        {
            OfficeStandIn.OutlookInspector window = null;
            // The callback runs before Host.Start, so this window already exists when the add-in
            // starts and has to be taken up during startup.
            using (var session = new StartedAddIn(outlook => window = outlook.Open(new OutlookMailItem())))
            {
                Assert.NotNull(session.StateOf(window));
            }
        }

        [Fact]
        public void ACallbackFromAWindowNotSeenYetGetsTheStateOfThatWindow()
        {
            OfficeStandIn.OutlookInspector unseen = null;
            using (var session = new StartedAddIn(outlook =>
            {
                unseen = outlook.Open(new OutlookMailItem());
                // With two windows open before start, the first one gets no state at startup, as
                // the assert below shows.
                outlook.Open(new OutlookMailItem());
            }))
            {
                Assert.Null(session.StateOf(unseen));

                // The window is passed as the callback's context. Finding no state for it, the
                // add-in makes one, and a second call returns that same object rather than a new
                // one.
                Assert.Equal(true, session.Call("welreroTab", "getVisible", unseen));
                OutlookInspector state = session.StateOf(unseen);
                Assert.NotNull(state);

                session.Call("welreroTab", "getVisible", unseen);
                Assert.Same(state, session.StateOf(unseen));
            }
        }

        [Fact]
        public void AWindowClosedBySendAndSaveKeepsItsStateUntilTheSentMailIsSaved()
        {
            using (var session = new StartedAddIn())
            {
                var window = session.Outlook.Open(new OutlookMailItem());
                OutlookInspector state = session.StateOf(window);
                // Marking the state for sending and giving it a unique id is what lets it outlive
                // the window's close.
                state.SendMail = true;
                state.UniqueMailItemId = Guid.NewGuid();

                window.Close();
                Assert.Same(state, session.AddIn.FindOutlookInspectorByUniqueId(state.UniqueMailItemId));

                // Disposing the state removes it from the lookup by id, so Dispose ends its life
                // once the window is gone.
                state.Dispose();
                Assert.Null(session.AddIn.FindOutlookInspectorByUniqueId(state.UniqueMailItemId));
            }
        }

        [Fact]
        public void AnotherPortalClearsTheChoicesOfEveryWindow()
        {
            using (var session = new StartedAddIn())
            {
                var mail = new OutlookMailItem { To = "jan@example.org", CC = "piet@example.org" };
                OutlookInspector mailState = session.StateOf(session.Outlook.Open(mail));
                OutlookInspector appointmentState = session.StateOf(session.Outlook.Open(new OutlookAppointmentItem()));
                mailState.SelectedView = "vw_Party_1";
                mailState.WccFields.Add("Name");
                appointmentState.IsServerDistribution = true;

                // One call resets the choices in every tracked window: the mail's recipients, the
                // selected view, the field list and the server distribution flag.
                session.AddIn.ResetInspectors();

                Assert.Equal(string.Empty, mail.To);
                Assert.Equal(string.Empty, mail.CC);
                Assert.Equal(string.Empty, mailState.SelectedView);
                Assert.Empty(mailState.WccFields);
                Assert.False(appointmentState.IsServerDistribution);
            }
        }

        [Fact]
        public void AMailFromAnExportIsFilledFromThePortalsDistributionService()
        {
            using (var services = new ServiceStandIn(ServiceStandIn.FreePort(), "/sites/portal"))
            using (var session = new StartedAddIn())
            {
                string siteCollectionUrl = services.ServerUrl + "/sites/portal";
                services.Store.SetSetting("MelviRio.Properties", "MultiAdministration", "Multiple");
                Guid newsletter = Guid.NewGuid(), reminder = Guid.NewGuid();
                services.Store.AddMessage(newsletter, new Message { Subject = "Newsletter", Body = "<p>Dear member</p>", SenderEmailAddress = "secretary@example.org" });
                services.Store.AddMessage(reminder, new Message { Subject = "Reminder", Body = "<p>Please pay</p>" });
                // The subject is the site url plus a list path, then ';' and the message guid. The
                // mail below has only the site url before the ';'.
                var fromExport = new OutlookMailItem { Subject = siteCollectionUrl + "/Lists/Export;" + newsletter };
                var withoutSender = new OutlookMailItem { Subject = siteCollectionUrl + ";" + reminder, To = "jan@example.org" };

                OutlookInspector state = session.StateOf(session.Outlook.Open(fromExport));
                session.Outlook.Open(withoutSender);

                Assert.True(state.IsMailFromExport);
                // The message's sender becomes the sent-on-behalf name, and its subject and HTML
                // body replace the subject line that named the export.
                Assert.Equal("secretary@example.org", fromExport.SentOnBehalfOfName);
                Assert.Equal("Newsletter", fromExport.Subject);
                Assert.Equal("<p>Dear member</p>", fromExport.HTMLBody);
                // Loading the export also set the add-in's portal to the site collection url and
                // copied that portal's administration setting into the local settings.
                Assert.Equal(siteCollectionUrl, session.AddIn.SiteCollectionUrl);
                Assert.Equal("Multiple", Properties.Settings.Default.MultiAdministration);
                // A message without a sender leaves the mail's recipient as it was, while the
                // subject is still replaced.
                Assert.Equal("jan@example.org", withoutSender.To);
                Assert.Equal("Reminder", withoutSender.Subject);
            }
        }

        [Fact]
        public void OnlyASubjectOfPortalAndGuidComesFromAnExport()
        {
            // Null, plain text, a non-guid after ';' and three ';'-separated parts each fail. In
            // each case ProcessMail must leave the subject and the recipient untouched.
            foreach (string subject in new[] { null, "Offer", "crm;not-a-guid", "crm;" + Guid.NewGuid() + ";2" })
            {
                var mail = new OutlookMailItem { Subject = subject, To = "jan@example.org" };

                Assert.False(OutlookInspector.ProcessMail(mail));
                Assert.Equal(subject, mail.Subject);
                Assert.Equal("jan@example.org", mail.To);
            }

            string portal;
            Guid id = Guid.NewGuid();
            // MailFromExport splits "crm;<guid>" into the portal "crm" and the returned guid; the
            // portal part need not look like a url.
            Assert.Equal(id, OutlookInspector.MailFromExport(new OutlookMailItem { Subject = "crm;" + id }, out portal));
            Assert.Equal("crm", portal);
        }
    }
}
