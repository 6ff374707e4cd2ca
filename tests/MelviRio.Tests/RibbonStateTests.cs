/*
 * Checks the answers that the Outlook add-in's ribbon callbacks give in each kind of window. Each
 * test opens windows on a freshly started add-in and changes the window state or the add-in's
 * properties directly. It then asks the host for a control's callback, with that window as the
 * context. Visibility is table-driven, with one row per control and one flag per kind of window.
 * The other tests follow labels and enabled states as a recipient, list, selection, view or field
 * is chosen, and check the field insertion that writes into the mail.
 */
using System;
using System.Collections.Generic;
using OfficeStandIn;
using Xunit;

namespace MelviRio.Tests
{
    /// <summary>
    /// What the ribbon shows in each window: the callbacks' labels, visibility and enabled state
    /// from the window's item and the choices made in it.
    /// </summary>
    public class RibbonStateTests
    {
        // explorer, a new mail, a received (sent) mail, an appointment
        public static IEnumerable<object[]> Visibility()
        {
            // Each bool array lines up with the four windows the theory builds, in the order
            // explorer, new mail, sent mail, appointment. For example, the tab is hidden only in
            // the explorer.
            yield return new object[] { "welreroTab", new[] { false, true, true, true } };
            yield return new object[] { "groupMailFunctions", new[] { true, true, true, false } };
            yield return new object[] { "groupMeeting", new[] { false, true, false, false } };
            yield return new object[] { "groupHelpdeskFunctions", new[] { false, true, true, false } };
            // Send-and-save shows in the explorer and in a new mail, while save shows only in the
            // sent mail.
            yield return new object[] { "sendSaveButton", new[] { true, true, false, false } };
            yield return new object[] { "saveButton", new[] { false, false, true, false } };
            yield return new object[] { "selectionButton", new[] { false, true, true, false } };
            // Apart from the tab, the attach button is the only control in this table shown in the
            // appointment window, and it is hidden in a sent mail.
            yield return new object[] { "attachButton", new[] { false, true, false, true } };
        }

        [Theory]
        [MemberData(nameof(Visibility))]
        public void ShowsAControlInTheWindowsItServes(string controlId, bool[] visible)
        {
            using (var session = new StartedAddIn())
            {
                var received = new OutlookMailItem { Subject = "Question" };
                // Sending the item before it is opened makes its window the sent-mail case.
                received.Send();
                object[] windows =
                {
                    session.Outlook.Explorer,
                    session.Outlook.Open(new OutlookMailItem()),
                    session.Outlook.Open(received),
                    session.Outlook.Open(new OutlookAppointmentItem())
                };

                for (int i = 0; i < windows.Length; i++)
                {
                    // The explorer itself is the context for the first column; the other columns
                    // use the opened inspectors.
                    Assert.Equal(visible[i], session.Call(controlId, "getVisible", windows[i]));
                }
            }
        }

        [Fact]
        public void AdministrationControlsFollowTheAdministrationSetting()
        {
            using (var session = new StartedAddIn())
            {
                var explorer = session.Outlook.Explorer;
                // The callback reads the setting when it is called, so changing it between calls
                // changes the answer.
                Properties.Settings.Default.MultiAdministration = "None";
                Assert.Equal(false, session.Call("setAdministrationButton", "getVisible", explorer));

                Properties.Settings.Default.MultiAdministration = "Multiple";
                Assert.Equal(true, session.Call("setAdministrationButton", "getVisible", explorer));
                // "-" is the label shown when no administration is chosen.
                Assert.Equal("-", session.Call("selectedAdminValueLabel", "getLabel", explorer));

                session.AddIn.SelectedAdministrationId = Guid.NewGuid();
                session.AddIn.SelectedAdministrationName = "Welrero Noord";
                session.AddIn.SelectedAdministrationSubjectDossierUri = "https://portal.example.org/sites/noord/subjects";
                Assert.Equal("Welrero Noord", session.Call("selectedAdminValueLabelInTab", "getLabel", explorer));

                // another portal clears the administration: its name and dossier go with it
                session.AddIn.SelectedAdministrationId = Guid.Empty;
                Assert.Equal("-", session.Call("selectedAdminValueLabel", "getLabel", explorer));
                // Setting the id to empty also clears the name and the dossier uri, so the three
                // never disagree.
                Assert.Equal(string.Empty, session.AddIn.SelectedAdministrationName);
                Assert.Equal(string.Empty, session.AddIn.SelectedAdministrationSubjectDossierUri);
            }
        }

        [Fact]
        public void SendAndSaveNeedsARecipient()
        {
            using (var session = new StartedAddIn())
            {
                var mail = new OutlookMailItem();
                var window = session.Outlook.Open(mail);
                Assert.Equal(false, session.Call("sendSaveButton", "getEnabled", window));

                // A mail with no recipient cannot be sent and saved; one Bcc address alone is
                // enough to enable the button.
                mail.BCC = "jan@example.org";
                Assert.Equal(true, session.Call("sendSaveButton", "getEnabled", window));
            }
        }

        [Fact]
        public void ShowsTheChosenListsSelectionAndView()
        {
            using (var session = new StartedAddIn())
            {
                var window = session.Outlook.Open(new OutlookMailItem());
                OutlookInspector state = session.StateOf(window);
                Assert.Equal("-", session.Call("selectedListValueLabel", "getLabel", window));
                Assert.Equal(false, session.Call("sendListServerButton", "getEnabled", window));
                Assert.Equal(string.Empty, session.Call("selectedViewLabel", "getLabel", window));

                state.SelectedDistributionListsNames.Add("Members");
                Assert.Equal("Members", session.Call("selectedListValueLabel", "getLabel", window));
                state.SelectedDistributionListsNames.Add("Sponsors");
                // The label names a list only when exactly one is chosen. With two it falls back
                // to "-", and the drop-down lists both, with item 1 being the second one added.
                Assert.Equal("-", session.Call("selectedListValueLabel", "getLabel", window));
                Assert.Equal(2, session.Call("selectedListDropDown", "getItemCount", window));
                Assert.Equal("Sponsors", session.Call("selectedListDropDown", "getItemLabel", window, 1));

                state.SelectedSelectionId = Guid.NewGuid();
                state.SelectedSelectionName = "Members in Utrecht";
                state.SelectedView = "vw_Party_2";
                Assert.Equal("Members in Utrecht", session.Call("selectionValueLabel", "getLabel", window));
                // With a selection and a view chosen, server sending is enabled; with neither, it
                // was off.
                Assert.Equal(true, session.Call("sendListServerButton", "getEnabled", window));
                // Before any views are loaded, the label cannot name the chosen view and shows
                // "View: -".
                Assert.Equal("View: -", session.Call("selectedViewLabel", "getLabel", window));

                // the view's label follows the kind of view last loaded: its name and version
                session.Call("loadViewsButton", "onAction", session.Outlook.Explorer);
                // After the party views are loaded, "vw_Party_2" is shown as its name with the
                // number as a version, "Party (2)".
                Assert.Equal("View: Party (2)", session.Call("selectedViewLabel", "getLabel", window));
                session.Call("loadMeetingViewsButton", "onAction", session.Outlook.Explorer);
                // Loading the meeting views instead makes the party view unknown again, while the
                // meeting label names a participants view without a version.
                Assert.Equal("View: -", session.Call("selectedViewLabel", "getLabel", window));
                state.SelectedView = "vw_Participants";
                Assert.Equal("View: Participants", session.Call("selectedMeetingViewLabel", "getLabel", window));
            }
        }

        [Fact]
        public void PutsTheChosenFieldIntoTheBodyOrTheSubject()
        {
            using (var session = new StartedAddIn())
            {
                var mail = new OutlookMailItem { Subject = "Invitation", HTMLBody = "<html><body>Dear </body></html>" };
                var window = session.Outlook.Open(mail);
                OutlookInspector state = session.StateOf(window);
                // There is no field list yet, so adding a field is disabled.
                Assert.Equal(false, session.Call("addWccFieldButton", "getEnabled", window));

                state.WccFields.AddRange(new[] { "FirstName", "City" });
                Assert.Equal(true, session.Call("addWccFieldButton", "getEnabled", window));
                Assert.Equal(2, session.Call("wccFieldsDropDown", "getItemCount", window));
                Assert.Equal("City", session.Call("wccFieldsDropDown", "getItemLabel", window, 1));

                // The drop-down's onAction gets the item id and index. Index 0 picks FirstName,
                // which is added as "{FirstName}" at the end of the body text, before the closing
                // body tag.
                session.Call("wccFieldsDropDown", "onAction", window, "item0", 0);
                session.Call("addWccFieldButton", "onAction", window);
                Assert.Equal("<html><body>Dear {FirstName}</body></html>", mail.HTMLBody);

                session.Call("wccFieldsDropDown", "onAction", window, "item1", 1);
                // With the subject box ticked, the next insert is appended to the subject, giving
                // "Invitation{City}", and the body stays as it was.
                session.Call("addToSubjectCheckBox", "onAction", window, true);
                session.Call("addWccFieldButton", "onAction", window);
                Assert.Equal("Invitation{City}", mail.Subject);
                Assert.Equal("<html><body>Dear {FirstName}</body></html>", mail.HTMLBody);
            }
        }
    }
}
