using System;
using System.Collections.Generic;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// Meeting is a Product which represents an activity usually held on a specific date in time from Organizing organization
    /// and attended by selected members (usually with special training). 
    /// Also included in inherited model elements: ID, StartDate, EndDate, FlexElements/DynamicProperty, ExternalIdentifier/ExternalId/Nummer, AdministrationId and CharacteristicValues.
    /// </summary>
    public class Meeting : Product
    {
        /// <summary>
        /// Overrides the ToString to get a better identification for this Meeting
        /// </summary>
        /// <returns>this.Name or base.ToString()</returns>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this.Name))
            {
                return this.Name;
            }

            return base.ToString();
        }

        public Meeting()
        {
            CharacteristicValues = new HashSet<CharacteristicValue>();
            SubMeetings = new HashSet<Meeting>();
            Participants = new HashSet<Participant>();
            Distributions = new HashSet<Distribution>();
            DistributionLists = new HashSet<DistributionList>();
        }

        public string CalendarNameGraphical { get; set; }

        public string CalendarNameList { get; set; }

        /// <summary>
        /// Date on which Meeting takes place
        /// Part of Business rules (Calendar): Ticket belonging to a specific Meeting can be booked on the moment before the time specified in “Meeting.Date” up until the time specified in “Meeting.EndDateRegistration”. Tickets belonging to a specific Meeting can easily be viewed within the “Meeting.Date” up until the time specified in “Meeting.EndDateRegistration”.
        /// </summary>
        public DateTime? Date { get; set; }

        public int? NumberOfDays { get; set; }

        /// <summary>
        /// Starting time of the meeting
        /// Part of Business rules (Calendar): Ticket belonging to a specific Meeting can be booked on the moment before the time specified in Meeting.StartTime/EndTime.Date up until the time specified in Meeting.EndDateRegistration. Tickets belonging to a specific Meeting can easily be viewed within the Meeting.StartTime/EndTime.Date up until the time specified in Meeting.EndDateRegistration.
        /// </summary>
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// Part of Business rules (Calendar): Ticket belonging to a specific Meeting can be booked on the moment before the time specified in Meeting.Date up until the time specified in “Meeting.EndDateRegistration”. Tickets belonging to a specific Meeting can easily be viewed within the “Meeting.Date” up until the time specified in Meeting.EndDateRegistration.
        /// </summary>
        public DateTime? EndDateRegistration { get; set; }

        /// <summary>
        /// Ending time of the Meeting
        /// Part of Business rules (Calendar): Ticket belonging to a specific Meeting can easily be viewed within the Meeting.StartTime/EndTime.Date up until the time specified in Meeting.EndDateRegistration.
        /// </summary>
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// Part of Business rules (Calendar): There may be restrictions about the time mentioned is the Meeting can be registered.
        /// </summary>
        public DateTime? StartDateRegistration { get; set; }

        /// <summary>
        /// Latest date to sing out (abort participation) for the meeting
        /// </summary>
        public DateTime? LatestSignOutDate { get; set; }

        /// <summary>
        /// Part of Business rules (Create InvoiceLine): Remark which may be included on Invoice. If “Meeting.ShowCosts” is true, it will be mentioned at the appropriate place in the Invoice.
        /// </summary>
        public string ExternalRemarks { get; set; }      //ExternalRemarks

        public string InternalRemarks { get; set; }      //InternalRemarks

        public bool IntroduceeAllowed { get; set; }

        /// <summary>
        /// Is part of Business rules (Register Participant): Maximum number of Participants that may attend the Meeting. When the maximum number is reached, the status of the Meeting changes to (Status = 5), Fully booked'.
        /// </summary>
        public int? MaximumParticipants { get; set; }

        public int? MaximumNumberOfIntroducees { get; set; }

        /// <summary>
        /// Facility to make substitution for participation in various Meeting Events.
        /// </summary>
        public bool SubstitutionAllowed { get; set; }

        public string Portal { get; set; }

        /// <summary>
        /// Description about how to get to the Meeting's Location.
        /// </summary>
        public string RouteDescription { get; set; }

        public string Programme { get; set; }

        /// <summary>
        /// Status of the Meeting
        /// Part of Business rules (Register - Participant / Register - Distribution): Specific operations are allowed for a specific status of the specific Meeting-object. For short: Register Participants for a Meeting is possible if Status is equal to any value of the set {Open, Full, Prepare} and OrderStatus(BookingStatus) differs from any value of the set {Disapproved, Discarded}. And Register Distribution for a Meeting is possible if Status is equal to any value of the set {Open, Full, Prepare} and OrderStatus(BookingStatus) differs from any value of the set {Disapproved, Discarded}.
        /// </summary>
        public string Status { get; set; }

        public string LocationString { get; set; }

        public Guid? LocationPartyId { get; set; }

        public Guid? OrganizingPartyId { get; set; }

        public Guid? DossierId { get; set; }

        public Guid? ParentId { get; set; }

        public Guid? DistributionListId { get; set; }

        public string CalendarVisibility { get; set; }

        public string ShowOnParticipationList { get; set; }

        public string ConfirmationMail { get; set; }

        public DateTime? EndDateMeeting { get; set; }

        public bool? IsMeetingBase { get; set; }

        public int? MinimumParticipants { get; set; }

        public string ParticipationMode { get; set; }

        /// <summary>
        /// Part of Business rules (Create InvoiceLine): Indication whether cost should be mentioned if Meeting is attended. If “Meeting.ShowCosts” is true, this information will be mentioned in the Invoice.
        /// </summary>
        public bool ShowCosts { get; set; }

        public bool VariantEmailAddress { get; set; }

        public string Type { get; set; }

        public string QueueKind { get; set; }

        public bool Locked { get; set; }

        public Guid? GroupId { get; set; }
        public bool? ShowInGroupPortal { get; set; }

        /// <summary>
        /// The value of the characteristic defined for the object class ‘Meeting’.
        /// </summary>
        public virtual ICollection<CharacteristicValue> CharacteristicValues { get; set; } // (CharacteristicValue)

        public virtual Organization LocationParty { get; set; } // (Organization)

        public virtual Party OrganizingParty { get; set; } // (Organization)

        public virtual ICollection<Meeting> SubMeetings { get; set; } // (SubMeeting)

        public virtual Meeting ParentMeeting { get; set; } // (Meeting)

        public virtual ICollection<Participant> Participants { get; set; } // (Participant)

        public virtual ICollection<Distribution> Distributions { get; set; } // (Distribution)

        public virtual DistributionList DistributionList { get; set; } // (DistributionList)

        public virtual ICollection<DistributionList> DistributionLists { get; set; } //(DistributionList)

        public virtual Group Group { get; set; }
    }
}
