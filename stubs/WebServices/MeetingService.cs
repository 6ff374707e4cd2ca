// Stand-in for the product's meeting web service: nothing here reaches it without a window, so no
// operation is served.
using System;
using System.ServiceModel;
using Welrero.CommunicationCentre.WebClients.MeetingServiceWS;

namespace WebServicesStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    internal class MeetingService : IMeetingService
    {

        public string SentMeetingMailMessages(Guid meetingId, string subject, string body, Guid administrationId, MeetingDistributionChoices meetingDistributionChoices, TestDetail testDetail) => throw NotServed.Fault();

        public Meeting[] GetMeetings(FetchMeetingAction fetchAction, bool loadSubmeetings, Guid administrationId) => throw NotServed.Fault();

        public System.Data.DataTable GetView(Meeting meeting, string viewName, MeetingMailType meetingMailCase, bool onlyParticipantsWithoutEmail, Administration administration) => throw NotServed.Fault();

        public System.Data.DataTable GetViewWithCharacterictics(Meeting meeting, string viewName, MeetingMailType meetingMailCase, bool onlyParticipantsWithoutEmail, Administration administration, string[] characteristicNames, DateTime dateToFilter) => throw NotServed.Fault();

        public Guid[] GetMeetingPartyIdsToHandle(Guid meetingId, string distributionKind) => throw NotServed.Fault();
    }
}
