/*
 * Declares enumerations whose members carry no explicit values, so each enum numbers its members
 * 0, 1, 2 and so on in the order written. TypeHelper.TransformValue turns a stored name (matched
 * case-insensitively by Enum.Parse) or a stored number (through Enum.ToObject) into one of these
 * values. TypeHelper.Transform writes one back as its name for text columns or its number for
 * integer columns. Because stored numbers map by position, inserting or reordering members changes
 * what existing numeric data means, while appending at the end does not.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO.Enums
{
    // The members of each enum are the keys "Enum_Member" of the Enums resource (whose texts
    // TypeHelper.LocalizeEnum shows); None comes first where an enum has it.

    public enum AccountingInfoType
    {
        CostCarrier,
        CostCenter,
        LedgerAccount,
        Undefined
    }

    public enum AdministrationRelationDossierUse
    {
        AutoCreateNo,
        AutoCreateYes,
        No
    }

    public enum AssessmentPeriodStatus
    {
        Moved,
        Regular,
        Respite
    }

    public enum AttachmentUse
    {
        No,
        Yes,
        YesRequired
    }

    public enum BaseTypeMethod
    {
        Automatic,
        Employees,
        SelfService
    }

    /// <summary>
    /// None is 0, so an unset BillKind field or a stored 0 reads as None; EntranceFee is 1 and
    /// Regular is 2.
    /// </summary>
    public enum BillKind
    {
        None,
        EntranceFee,
        Regular
    }

    public enum BillingExceptionType
    {
        Addition,
        Overrule
    }

    public enum CharacteristicTypes
    {
        Bool,
        Choice,
        Date,
        Double,
        Int,
        RichText,
        String
    }

    public enum ChargingMethod
    {
        PostCalculation,
        PreCalculation
    }

    /// <summary>
    /// Has only None, which is 0; Enum.ToObject still accepts any other stored number and yields a
    /// value with no member name.
    /// </summary>
    public enum ClassificationTargets
    {
        None
    }

    public enum ContributionNature
    {
        Amount,
        Percentage
    }

    public enum CostType
    {
        ExternalCosts,
        SpentTime
    }

    /// <summary>
    /// The leading None shifts the other members up by one against DependantRegisterType: Multiple
    /// is 1 here but 0 there, so a number stored for one enum does not mean the same member in the
    /// other.
    /// </summary>
    public enum DependantProductType
    {
        None,
        Multiple,
        MultipleExclusive,
        Single
    }

    public enum DependantRegisterType
    {
        Multiple,
        MultipleExclusive,
        Single
    }

    public enum DistributionListMemberStatus
    {
        Automatic,
        Blocked,
        Manual,
        ManualBlocked
    }

    public enum DistributionListType
    {
        Permanent,
        Temporary
    }

    public enum DossierType
    {
        External,
        Internal,
        Other,
        Relation,
        Subject,
        Work
    }

    /// <summary>
    /// Renaming a member changes its resource key, for example EnumInviteStatus_InviteSent, so
    /// LocalizeEnum falls back to the bare name. It also changes the text stored for that member,
    /// which Enum.Parse then no longer accepts.
    /// </summary>
    public enum EnumInviteStatus
    {
        InviteNotSent,
        InviteSent,
        NotPossible,
        Open,
        Replied
    }

    public enum EnumInviteTimeFrameStatus
    {
        NoReply,
        NotPossible,
        NotPreffered,
        Possible
    }

    public enum EnumMeetingRequestOption
    {
        ShowAllTimeframesAlsoOthers,
        ShowAllTimeframesOnlyMe,
        ShowOnlyAvailableTimeframes
    }

    public enum EnumMeetingRequestStatus
    {
        InvitesSent,
        New,
        NoOpenTimeFrame,
        Planned
    }

    /// <summary>
    /// A stored 3 becomes Debtor through Enum.ToObject, and a stored "creditor" becomes Creditor
    /// because the parse ignores case. A name not listed here makes Enum.Parse throw
    /// ArgumentException.
    /// </summary>
    public enum FinancialStatus
    {
        None,
        Both,
        Creditor,
        Debtor
    }

    /// <summary>
    /// The default value 0 is Female, not Unknown, so a Gender that is never assigned reads as
    /// Female.
    /// </summary>
    public enum Gender
    {
        Female,
        Male,
        Unknown
    }

    public enum GraphicalRepresentation
    {
        CheckBoxList,
        Default,
        DropDownList,
        RadioButtonList
    }

    public enum HolidayCategory
    {
        AboveLaw,
        ATV,
        ByLaw,
        Correction
    }

    public enum HolidayRequestStatus
    {
        Accepted,
        Denied,
        Requested
    }

    public enum HolidayRequestType
    {
        Request,
        Withdraw
    }

    public enum ImageType
    {
        None,
        Multiple,
        Single
    }

    public enum InstanceType
    {
        Course,
        Exam
    }

    public enum InvoiceReportAddressblockLocation
    {
        Left,
        Right
    }

    public enum InvoiceReportLogoLocation
    {
        Center,
        Left,
        Right
    }

    public enum MeetingCalendarVisibility
    {
        None
    }

    public enum MeetingCharacteristicType
    {
        Enquete,
        Meeting,
        Registration
    }

    public enum MeetingMailType
    {
        Enquete,
        Invitation,
        Notification,
        Reminder
    }

    public enum MeetingStatus
    {
        Defined,
        Finished,
        InvitationSent,
        NotificationSent,
        Preparation,
        ReminderSent
    }

    public enum MeetingType
    {
        GroupMeeting,
        Online,
        Regular,
        Topic
    }

    public enum MessageActionSide
    {
        Receiver,
        Sender
    }

    public enum OrganizationAllocation
    {
        None,
        Manual,
        Search
    }

    public enum OrganizationRole
    {
        CoFinancer,
        Principal,
        SubsidyGiver
    }

    public enum ParticipationMode
    {
        None,
        Anonymous,
        InviteOnly,
        Open
    }

    public enum PartyNotificationType
    {
        None,
        NewsItem,
        NewsletterDocuments,
        PublishingItem,
        ThemeDocuments,
        ThemeItem
    }

    /// <summary>
    /// Same member names and numbers as RegisterAvailability: Internal is 0, Private 1 and Public
    /// 2.
    /// </summary>
    public enum ProductAvailability
    {
        Internal,
        Private,
        Public
    }

    public enum ProductNumberAssignment
    {
        None,
        Automatic,
        Manual
    }

    /// <summary>
    /// Day is 1, HalfYear 2, Month 3, Quarter 4 and Week 5; comparing two values compares only
    /// their positions in this list.
    /// </summary>
    public enum ProductTimeProportion
    {
        None,
        Day,
        HalfYear,
        Month,
        Quarter,
        Week
    }

    public enum ProjectRoleType
    {
        Blocked,
        Executing,
        Supporting
    }

    public enum ProjectStatus
    {
        Completed,
        Execution,
        Preparation
    }

    public enum QueueKind
    {
        None
    }

    public enum ReasonType
    {
        Register,
        Registration,
        SignOut
    }

    public enum RegisterAvailability
    {
        Internal,
        Private,
        Public
    }

    public enum RegisterCharacteristicType
    {
        AssessmentPeriod,
        RegisterSubscription
    }

    public enum RegisterSubscriptionStartDateAssignment
    {
        AutomaticByCertificate,
        AutomaticIfRequirementsMet,
        ManualByMember,
        ManualBySecretariat
    }

    public enum RegisterType
    {
        Accreditation,
        Annotation,
        External,
        Internal,
        Settlement
    }

    /// <summary>
    /// 0 is Absent, so a status that is never assigned reads as Absent rather than Unknown, which
    /// is 6.
    /// </summary>
    public enum RegistrationStatus
    {
        Absent,
        CandidateInQueue,
        InQueue,
        Invited,
        Registered,
        Signout,
        Unknown
    }

    public enum RubricNature
    {
        Both,
        Costs,
        Profits
    }

    public enum SelectionType
    {
        BaseSelection,
        ConnectionSelection,
        CriterionSelection,
        Default,
        SearchSelection
    }

    public enum SelfService
    {
        Default,
        No,
        Yes
    }

    public enum ShopOrderDetailStatus
    {
        Delivered,
        Ordered,
        OutOfStock,
        PartiallyDelivered
    }

    public enum ShopProductAction
    {
        Order,
        OutOfStock
    }

    public enum ShopProductKind
    {
        Digital,
        NotApplicable,
        Printed
    }

    public enum ShopProductType
    {
        Advice,
        Article,
        Publication,
        RegularPublication,
        SendingService
    }

    public enum SingularSubscriptionFee
    {
        WithMembershipDistinction,
        WithoutMembershipDistinction
    }

    public enum StandardProjectRole
    {
        ProjectAssistant,
        ProjectManager
    }

    public enum StatusType
    {
        AssessmentPeriod,
        MembershipType,
        Register
    }

    public enum StoreLocation
    {
        RelationDossier,
        SubjectAndRelationDossier,
        SubjectDossier
    }

    public enum SyncStatus
    {
        InSync,
        OutOfSync,
        SyncError
    }

    public enum TimeReportActivityType
    {
        Absent,
        Common
    }

    public enum TimeReportStatus
    {
        Blocked,
        TemporaryBlocked
    }

    public enum TimeReportingParticipation
    {
        Holiday,
        Project,
        Question,
        Time
    }

    public enum UserChoice
    {
        None,
        Choice,
        Default
    }

    public enum VatPolicy
    {
        Free,
        Vat
    }

    public enum WelreroPartControlType
    {
        MultipleChoice
    }
}
