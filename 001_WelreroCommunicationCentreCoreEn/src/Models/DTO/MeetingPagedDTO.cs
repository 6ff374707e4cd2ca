/*
 * Carries the same meeting fields as MeetingDTO in a flatter form for paged lists. Here ParentId
 * and every date are non-nullable. A missing value therefore reads as Guid.Empty or
 * DateTime.MinValue rather than null, and by default Json.NET fails when it reads a JSON null into
 * them. There is no Participants collection and no reference tracking, so each occurrence of an
 * instance is written in full.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO.Enums;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
	public class MeetingPagedDTO : ProductDTO
	{
		public Guid ParentId { get; set; }
		public string ExternalRemarks { get; set; }
		public string InternalRemarks { get; set; }
		public string LocationString { get; set; }
		public string Programme { get; set; }
		public int MinimumParticipants { get; set; }
		public int MaximumParticipants { get; set; }
		public bool MaximumAmountOfParticipantsReached { get; set; }
		public bool SubstitutionAllowed { get; set; }
		public bool IntroduceeAllowed { get; set; }
		public int MaximumNumberOfIntroducees { get; set; }
		public string CalendarNameGraphical { get; set; }
		public string CalendarNameList { get; set; }
		public Uri RouteDescription { get; set; }
		public Uri Portal { get; set; }
		/// <summary>
		/// Compare against DateTime.MinValue, not null, to tell whether a date was ever set.
		/// </summary>
		public DateTime Date { get; set; }
		public DateTime EndDateMeeting { get; set; }
		public int NumberOfDays { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }
		public DateTime StartDateRegistration { get; set; }
		public DateTime EndDateRegistration { get; set; }
		public DateTime LatestSignOutDate { get; set; }
		public bool IsMeetingBase { get; set; }
		public bool ShowCosts { get; set; }
		public bool VariantEmailAddress { get; set; }
		
		/// <summary>
		/// The enums stay nullable even though the other values are not. EnumDataType accepts null
		/// and rejects a number that is not a defined MeetingStatus value, and StringEnumConverter
		/// writes and reads the name.
		/// </summary>
		[DefaultValue(MeetingStatus.Preparation)]
		[JsonConverter(typeof(StringEnumConverter))]
		[EnumDataType(typeof(MeetingStatus))]
		public MeetingStatus? Status { get; set; }

		[DefaultValue(MeetingType.Regular)]
		[JsonConverter(typeof(StringEnumConverter))]
		[EnumDataType(typeof(MeetingType))]
		public MeetingType? Type { get; set; }

		[DefaultValue(MeetingCalendarVisibility.None)]
		[JsonConverter(typeof(StringEnumConverter))]
		[EnumDataType(typeof(MeetingCalendarVisibility))]
		public MeetingCalendarVisibility? CalendarVisibility { get; set; }

		[DefaultValue(UserChoice.None)]
		[JsonConverter(typeof(StringEnumConverter))]
		[EnumDataType(typeof(UserChoice))]
		public UserChoice? ConfirmationMail { get; set; }

		[DefaultValue(UserChoice.None)]
		[JsonConverter(typeof(StringEnumConverter))]
		[EnumDataType(typeof(UserChoice))]
		public UserChoice? ShowOnParticipationList { get; set; }

		[DefaultValue(Enums.ParticipationMode.InviteOnly)]
		[JsonConverter(typeof(StringEnumConverter))]
		[EnumDataType(typeof(Enums.ParticipationMode))]
		public ParticipationMode? ParticipationMode { get; set; }

		[DefaultValue(Enums.QueueKind.None)]
		[JsonConverter(typeof(StringEnumConverter))]
		[EnumDataType(typeof(Enums.QueueKind))]
		public QueueKind? QueueKind { get; set; }

		/// <summary>
		/// LocationParty is kept out of JSON, so the related organisation is not written with the
		/// meeting.
		/// </summary>
		[JsonIgnore]
		public virtual OrganizationDTO LocationParty { get; set; }
	}
}
