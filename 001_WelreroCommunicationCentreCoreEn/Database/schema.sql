-- The database of part 001 (TalvoLixEntities and the SQL the part runs itself) for MariaDB,
-- the stand-in for SQL Server: database `dbo`, text in utf8mb4. The tables follow the model
-- (src/Models/TestModel.ssdl: each class hierarchy - Party, Product, ContractDetail,
-- CharacteristicDefinition - in the one table of its base class, the class in Discriminator); the
-- tables at the end are the ones only the part's own SQL names. scripts/start-db.sh loads it into
-- a new server.

CREATE DATABASE IF NOT EXISTS dbo CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
USE dbo;

CREATE TABLE `Party`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`StartDate` datetime, 
	`EndDate` datetime, 
	`FlexElements` longtext, 
	`Number` int, 
	`ExternalId` longtext, 
	`SecurityDescriptor` longtext, 
	`SecurityIdentifier` longtext, 
	`Image` longblob, 
	`UserId` longtext, 
	`Password` longtext, 
	`Description` longtext, 
	`BankAccountNumber` longtext, 
	`CreatedById` longtext, 
	`ModifiedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`LastModifiedOn` datetime NOT NULL, 
	`ObjectName` longtext, 
	`BlockMailing` bool NOT NULL, 
	`Type` longtext, 
	`TariffGroupId` CHAR(36) BINARY, 
	`SortName` longtext, 
	`PartyVerifierId` CHAR(36) BINARY, 
	`IBAN` longtext, 
	`BIC` longtext, 
	`AnonymousCreated` bool NOT NULL, 
	`SwiftCode` longtext, 
	`AuthorizationAttribute` longtext, 
	`AuthorizationType` longtext, 
	`SepaStartDate` datetime, 
	`InvoiceEmailAddress` longtext, 
	`UpdatedOn` datetime, 
	`UpdatedById` longtext, 
	`RoleId` CHAR(36) BINARY, 
	`PersonId` CHAR(36) BINARY, 
	`OrganizationId` CHAR(36) BINARY, 
	`DepartmentId` CHAR(36) BINARY, 
	`Function` longtext, 
	`InternalAddress` longtext, 
	`Remark` longtext, 
	`TimeReportingEmployeeDetailsId` CHAR(36) BINARY, 
	`IsDefault` bool, 
	`Name` longtext, 
	`FormalName` longtext, 
	`FinancialStatus` longtext, 
	`ChamberOfCommerceNumber` longtext, 
	`VatNumber` longtext, 
	`Keywords` longtext, 
	`EstablishmentChamberOfCommerceNumber` longtext, 
	`SortName1` longtext, 
	`Name1` longtext, 
	`Targets` longtext, 
	`NotifyMembers` bool, 
	`TeamEnabled` bool, 
	`TeamId` longtext, 
	`TeamLink` longtext, 
	`TeamName` longtext, 
	`PartyId` CHAR(36) BINARY, 
	`GroupId` CHAR(36) BINARY, 
	`RoleId1` CHAR(36) BINARY, 
	`SubstituteId` CHAR(36) BINARY, 
	`PartyId1` CHAR(36) BINARY, 
	`IsIntroducee` bool, 
	`IsSubstitute` bool, 
	`RoleId2` CHAR(36) BINARY, 
	`MeetingId` CHAR(36) BINARY, 
	`CommunicationEmailAddress` longtext, 
	`Gender` longtext, 
	`FinancialStatus1` longtext, 
	`BirthDate` datetime, 
	`Surname` longtext, 
	`SurnamePrefix` longtext, 
	`FirstName` longtext, 
	`Initials` longtext, 
	`Names` longtext, 
	`BirthName` longtext, 
	`BirthNamePrefix` longtext, 
	`PrefixTitles` longtext, 
	`SuffixTitles` longtext, 
	`Discriminator` varchar (128) NOT NULL);

ALTER TABLE `Party` ADD PRIMARY KEY (Id);


CREATE TABLE `Address`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`AddressTypeId` CHAR(36) BINARY NOT NULL, 
	`AddressDefinitionId` CHAR(36) BINARY, 
	`PartyId` CHAR(36) BINARY NOT NULL, 
	`AddressElements` longtext, 
	`Priority` int, 
	`Latitude` longtext, 
	`Longitude` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext, 
	`ObjectName` longtext);

ALTER TABLE `Address` ADD PRIMARY KEY (Id);


CREATE TABLE `AddressType`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`CommunicationChannelId` CHAR(36) BINARY, 
	`Name` longtext, 
	`Description` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL);

ALTER TABLE `AddressType` ADD PRIMARY KEY (Id);


CREATE TABLE `DistributionListMember`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Description` longtext, 
	`StoreLocation` longtext, 
	`DistributionListMemberStatus` longtext, 
	`DistributionListId` CHAR(36) BINARY, 
	`PartyId` CHAR(36) BINARY, 
	`CommunicationChannelId` CHAR(36) BINARY, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`InvoiceId` CHAR(36) BINARY, 
	`EmailCustomAddressId` CHAR(36) BINARY, 
	`MailingCustomAddressId` CHAR(36) BINARY, 
	`EmailAddressToSentId` CHAR(36) BINARY, 
	`MailingAddressToSentId` CHAR(36) BINARY, 
	`ParentListMemberId` CHAR(36) BINARY);

ALTER TABLE `DistributionListMember` ADD PRIMARY KEY (Id);


CREATE TABLE `DistributionList`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Description` longtext, 
	`Name` longtext, 
	`CreatedBy` CHAR(36) BINARY, 
	`IsPersonal` bool, 
	`SyncWithExchange` bool, 
	`ExternalId` longtext, 
	`DistributionListType` longtext, 
	`DistributionContentType` longtext, 
	`CreationDate` datetime, 
	`LastUpdated` datetime, 
	`EndDate` datetime, 
	`StartDate` datetime, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`MeetingId` CHAR(36) BINARY, 
	`AdministrationId` CHAR(36) BINARY, 
	`UsedForInvoice` bool NOT NULL, 
	`Locked` bool, 
	`Progress` longtext, 
	`DenyDuplicateMemberMailing` bool NOT NULL, 
	`IncludeInBatch` bool NOT NULL, 
	`SqlQuery` longtext);

ALTER TABLE `DistributionList` ADD PRIMARY KEY (Id);


CREATE TABLE `Administration`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Name` longtext, 
	`Description` longtext, 
	`IsDefault` bool NOT NULL, 
	`ExternalId` longtext, 
	`DefaultRelationDossierWebUrl` longtext, 
	`DefaultSubjectDossierWebUrl` longtext, 
	`SortName` longtext, 
	`Currency` longtext, 
	`NextInvoiceNumber` int, 
	`ExternalSystemId` CHAR(36) BINARY, 
	`DefaultVatCodeId` CHAR(36) BINARY, 
	`CodeFinancialSoftware` int, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`StartDate` datetime, 
	`EndDate` datetime, 
	`CustomerParametersId` CHAR(36) BINARY, 
	`InvoiceReportUrl` longtext, 
	`InvoiceReportLogoUrl` longtext, 
	`InvoiceReportLogoLocation` longtext, 
	`InvoiceReportAddressblockLocation` longtext, 
	`InvoiceHeader` longtext, 
	`InvoiceSubHeader` longtext, 
	`InvoiceFooter` longtext, 
	`CreditInvoiceFooter` longtext, 
	`SenderAddress` longtext, 
	`JournalCode` longtext, 
	`DossierTemplate` longtext, 
	`OrganizationDossierUse` longtext, 
	`PersonDossierUse` longtext, 
	`EmployeeDossierUse` longtext, 
	`GroupDossierUse` longtext, 
	`Image` longblob, 
	`ScoreThreshold` int, 
	`FromAddress` longtext, 
	`FinancialSoftwareId` CHAR(36) BINARY, 
	`InternalGroupDossierWebUrl` longtext);

ALTER TABLE `Administration` ADD PRIMARY KEY (Id);


CREATE TABLE `ApplicationSetting`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`DisplayName` longtext, 
	`Name` longtext, 
	`Order` int, 
	`Type` longtext, 
	`Value` longtext, 
	`GroupId` CHAR(36) BINARY, 
	`AdministrationId` CHAR(36) BINARY, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext, 
	`DefaultValue` longtext, 
	`UsedInIntelliSense` bool);

ALTER TABLE `ApplicationSetting` ADD PRIMARY KEY (Id);


CREATE TABLE `ApplicationSettingGroup`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`DisplayName` longtext, 
	`Name` longtext, 
	`Order` int, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext, 
	`ParentId` CHAR(36) BINARY);

ALTER TABLE `ApplicationSettingGroup` ADD PRIMARY KEY (Id);


CREATE TABLE `Classification`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Name` longtext, 
	`Description` longtext, 
	`Abbreviation` longtext, 
	`IsAssignable` bool, 
	`ParentId` CHAR(36) BINARY, 
	`Targets` longtext, 
	`ExternalId` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`AdministrationId` CHAR(36) BINARY, 
	`StartDate` datetime, 
	`EndDate` datetime, 
	`SelfService` bool);

ALTER TABLE `Classification` ADD PRIMARY KEY (Id);


CREATE TABLE `BusinessObjectClassification`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`ExternalId` longtext, 
	`ClassificationId` CHAR(36) BINARY NOT NULL, 
	`PartyId` CHAR(36) BINARY, 
	`DossierId` CHAR(36) BINARY, 
	`ProjectId` CHAR(36) BINARY, 
	`CustomerParametersId` CHAR(36) BINARY, 
	`EducationId` CHAR(36) BINARY, 
	`ProductId` CHAR(36) BINARY, 
	`MessageId` CHAR(36) BINARY, 
	`FlexObjectId` CHAR(36) BINARY);

ALTER TABLE `BusinessObjectClassification` ADD PRIMARY KEY (Id);


CREATE TABLE `FlexObject`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`FlexObjectTypeId` CHAR(36) BINARY NOT NULL, 
	`Name` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`Description` longtext, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL);

ALTER TABLE `FlexObject` ADD PRIMARY KEY (Id);


CREATE TABLE `CharacteristicValue`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`ActualValue` longtext, 
	`ValueDate` datetime, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext, 
	`CharacteristicDefinitionId` CHAR(36) BINARY NOT NULL, 
	`MeetingId` CHAR(36) BINARY, 
	`ProjectId` CHAR(36) BINARY, 
	`PartyId` CHAR(36) BINARY, 
	`AssessmentPeriodId` CHAR(36) BINARY, 
	`ContractDetailId` CHAR(36) BINARY, 
	`Year` int NOT NULL, 
	`Period` int NOT NULL, 
	`FlexObjectId` CHAR(36) BINARY);

ALTER TABLE `CharacteristicValue` ADD PRIMARY KEY (Id);


CREATE TABLE `AssessmentPeriod`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`RegisterSubscriptionId` CHAR(36) BINARY NOT NULL, 
	`Number` int, 
	`PointsRequirementMet` bool NOT NULL, 
	`PointsRequirementMetDate` datetime, 
	`OriginalEndDate` datetime, 
	`OriginalStartDate` datetime, 
	`RequestedRespitePaymentReceived` bool NOT NULL, 
	`RequestedRespitePaymentDate` datetime, 
	`PeriodicalAssessmentPaymentReceived` bool NOT NULL, 
	`PeriodicalAssessmentPaymentDate` datetime, 
	`RequestedRespiteInMonths` int, 
	`RespiteInMonths` int, 
	`AssessmentPeriodStatus` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext, 
	`StartDate` datetime, 
	`EndDate` datetime, 
	`CompensationScore` decimal( 18, 2 ) , 
	`ScoreShortage` decimal( 18, 2 ) );

ALTER TABLE `AssessmentPeriod` ADD PRIMARY KEY (Id);


CREATE TABLE `AssignedStatus`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Note` longtext, 
	`StatusId` CHAR(36) BINARY NOT NULL, 
	`ReasonId` CHAR(36) BINARY, 
	`RegisterSubscriptionId` CHAR(36) BINARY, 
	`AssessmentPeriodId` CHAR(36) BINARY, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext, 
	`StartDate` datetime, 
	`EndDate` datetime);

ALTER TABLE `AssignedStatus` ADD PRIMARY KEY (Id);


CREATE TABLE `Reason`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Description` longtext, 
	`Name` longtext, 
	`ReasonType` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`ExternalId` longtext, 
	`AdministrationId` CHAR(36) BINARY, 
	`StartDate` datetime, 
	`EndDate` datetime);

ALTER TABLE `Reason` ADD PRIMARY KEY (Id);


CREATE TABLE `ContractDetail`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`ContractId` CHAR(36) BINARY NOT NULL, 
	`MailAddressId` CHAR(36) BINARY, 
	`ReceiverId` CHAR(36) BINARY NOT NULL, 
	`StartDate` datetime, 
	`EndDate` datetime, 
	`RegistrationDate` datetime, 
	`SignoutDate` datetime, 
	`ExternalId` longtext, 
	`ContactPartyId` CHAR(36) BINARY, 
	`ReasonSignoutId` CHAR(36) BINARY, 
	`ReasonRegistrationId` CHAR(36) BINARY, 
	`Description` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`ManualTariffGroupId` CHAR(36) BINARY, 
	`CalculatedTariffGroupId` CHAR(36) BINARY, 
	`ReferenceCode` longtext, 
	`DepartmentId` CHAR(36) BINARY, 
	`ObjectName` longtext, 
	`InvoiceDescription` longtext, 
	`Type` longtext, 
	`Number` longtext, 
	`InvoiceExplanation` longtext, 
	`UpdatedOn` datetime, 
	`UpdatedById` longtext, 
	`RequestPaymentReceived` bool, 
	`RequestPaymentDate` datetime, 
	`RegisterId` CHAR(36) BINARY, 
	`ShipmentDateMembershipCard` datetime, 
	`DeliveredQuantity` int, 
	`Duration` longtext, 
	`Quantity` int, 
	`Status` longtext, 
	`ShopProductId` CHAR(36) BINARY, 
	`MembershipTypeId` CHAR(36) BINARY, 
	`StatusId` CHAR(36) BINARY, 
	`Discriminator` varchar (128) NOT NULL);

ALTER TABLE `ContractDetail` ADD PRIMARY KEY (Id);


CREATE TABLE `TariffGroup`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Name` longtext, 
	`Description` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`ExternalId` longtext, 
	`TariffTableId` CHAR(36) BINARY, 
	`Target` longtext, 
	`Abbreviation` longtext, 
	`AdministrationId` CHAR(36) BINARY);

ALTER TABLE `TariffGroup` ADD PRIMARY KEY (Id);


CREATE TABLE `Role`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Name` longtext, 
	`Description` longtext, 
	`ExternalId` longtext, 
	`SortName` longtext, 
	`Targets` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`TariffGroupId` CHAR(36) BINARY, 
	`AdministrationId` CHAR(36) BINARY, 
	`StartDate` datetime, 
	`EndDate` datetime);

ALTER TABLE `Role` ADD PRIMARY KEY (Id);


CREATE TABLE `Contract`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`ContracteeId` CHAR(36) BINARY NOT NULL, 
	`StartDate` datetime, 
	`EndDate` datetime, 
	`ExternalId` longtext, 
	`InvoiceAddressId` CHAR(36) BINARY, 
	`Description` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`ContractTypeId` CHAR(36) BINARY NOT NULL, 
	`PaymentFrequencyId` CHAR(36) BINARY NOT NULL, 
	`PaymentMethodId` CHAR(36) BINARY NOT NULL, 
	`DateInvoiceFrom` datetime, 
	`ReferenceCode` longtext, 
	`ContactPersonId` CHAR(36) BINARY, 
	`ContactPersonString` longtext, 
	`AlternateDebtorId` CHAR(36) BINARY, 
	`InvoiceEmailAddressId` CHAR(36) BINARY, 
	`InvoiceEmailAddressString` longtext, 
	`UpdatedOn` datetime, 
	`UpdatedById` longtext);

ALTER TABLE `Contract` ADD PRIMARY KEY (Id);


CREATE TABLE `ContractType`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Description` longtext, 
	`Name` longtext, 
	`AdministrationId` CHAR(36) BINARY NOT NULL, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`ExternalId` longtext, 
	`AdvanceBilling` bool NOT NULL, 
	`AdvancePercentage` decimal( 18, 2 ) , 
	`ShowBase` bool NOT NULL);

ALTER TABLE `ContractType` ADD PRIMARY KEY (Id);


CREATE TABLE `ProductCategory`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Name` longtext, 
	`Description` longtext, 
	`AdministrationId` CHAR(36) BINARY NOT NULL, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Targets` longtext);

ALTER TABLE `ProductCategory` ADD PRIMARY KEY (Id);


CREATE TABLE `Product`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Name` longtext, 
	`ProductCategoryId` CHAR(36) BINARY, 
	`FlexElements` longtext, 
	`ExternalId` longtext, 
	`AdministrationId` CHAR(36) BINARY, 
	`Description` longtext, 
	`StartDate` datetime, 
	`EndDate` datetime, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`InvoiceDescription` longtext, 
	`LedgerAccountId` CHAR(36) BINARY, 
	`CostCenterId` CHAR(36) BINARY, 
	`CostCarrierId` CHAR(36) BINARY, 
	`VatCodeId` CHAR(36) BINARY, 
	`TariffTableId` CHAR(36) BINARY, 
	`ProjectCodeId` CHAR(36) BINARY, 
	`DefaultContractTypeId` CHAR(36) BINARY, 
	`DefaultRoleId` CHAR(36) BINARY, 
	`AllowAttachments` bool NOT NULL, 
	`AttachmentUse` longtext, 
	`ShortName` longtext, 
	`OrganizationId` CHAR(36) BINARY, 
	`MultiProduct` bool NOT NULL, 
	`RelationType` longtext, 
	`NumberAssignment` longtext, 
	`Availability` longtext, 
	`OrganizationAllocation` longtext, 
	`DependantProductType` longtext, 
	`InvoiceDescriptionEntrance` longtext, 
	`InvoiceExplanation` longtext, 
	`TimeProportion` longtext, 
	`Number` int, 
	`NextContractDetailNumber` int, 
	`UpdatedOn` datetime, 
	`UpdatedById` longtext, 
	`CalendarNameGraphical` longtext, 
	`CalendarNameList` longtext, 
	`Date` datetime, 
	`NumberOfDays` int, 
	`StartTime` datetime, 
	`EndDateRegistration` datetime, 
	`EndTime` datetime, 
	`StartDateRegistration` datetime, 
	`LatestSignOutDate` datetime, 
	`ExternalRemarks` longtext, 
	`InternalRemarks` longtext, 
	`IntroduceeAllowed` bool, 
	`MaximumParticipants` int, 
	`MaximumNumberOfIntroducees` int, 
	`SubstitutionAllowed` bool, 
	`Portal` longtext, 
	`RouteDescription` longtext, 
	`Programme` longtext, 
	`Status` longtext, 
	`LocationString` longtext, 
	`LocationPartyId` CHAR(36) BINARY, 
	`OrganizingPartyId` CHAR(36) BINARY, 
	`DossierId` CHAR(36) BINARY, 
	`ParentId` CHAR(36) BINARY, 
	`DistributionListId` CHAR(36) BINARY, 
	`CalendarVisibility` longtext, 
	`ShowOnParticipationList` longtext, 
	`ConfirmationMail` longtext, 
	`EndDateMeeting` datetime, 
	`IsMeetingBase` bool, 
	`MinimumParticipants` int, 
	`ParticipationMode` longtext, 
	`ShowCosts` bool, 
	`VariantEmailAddress` bool, 
	`Type` longtext, 
	`QueueKind` longtext, 
	`Locked` bool, 
	`GroupId` CHAR(36) BINARY, 
	`ShowInGroupPortal` bool, 
	`AllowAssessmentPeriodsRespite` bool, 
	`AssessmentPeriodFrequency` int, 
	`AssessmentPeriodRequirementsInAdvance` int, 
	`RegisterType` longtext, 
	`SynchronizeAssessmentPeriods` bool, 
	`UseAssessmentPeriods` bool, 
	`EmailNotificationText` longtext, 
	`AssessmentPeriodPassScore` decimal( 18, 2 ) , 
	`EmailNotificationSubject` longtext, 
	`MaximumScoreShortage` int, 
	`MaximumCompensationScore` int, 
	`EndDateFirstPeriod` datetime, 
	`Action` longtext, 
	`ActionDate` datetime, 
	`Author` longtext, 
	`ContactPersonId` CHAR(36) BINARY, 
	`DeliveryPeriod` decimal( 18, 2 ) , 
	`DevelopmentCosts` decimal( 18, 2 ) , 
	`DeliveryFrequency` longtext, 
	`Image` longblob, 
	`ISBN` decimal( 18, 2 ) , 
	`ISSN` decimal( 18, 2 ) , 
	`Kind` longtext, 
	`LanguageId` CHAR(36) BINARY, 
	`ManagerId` CHAR(36) BINARY, 
	`MinimalMonths` int, 
	`ShopProductNumber` int, 
	`Type1` longtext, 
	`PurchaseCosts` decimal( 18, 2 ) , 
	`SupplierId` CHAR(36) BINARY, 
	`TariffGroupId` CHAR(36) BINARY, 
	`TermOfNotice` int, 
	`TermOfNoticeEndOfYear` bool, 
	`UsesInventory` bool, 
	`ArticleCode` longtext, 
	`Intro` longtext, 
	`Discriminator` varchar (128) NOT NULL);

ALTER TABLE `Product` ADD PRIMARY KEY (Id);


CREATE TABLE `Document`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Name` longtext, 
	`Contents` longblob, 
	`MessageId` CHAR(36) BINARY, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext, 
	`ProductId` CHAR(36) BINARY);

ALTER TABLE `Document` ADD PRIMARY KEY (Id);


CREATE TABLE `Message`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Body` longtext, 
	`CommunicationChannelId` CHAR(36) BINARY, 
	`DocumentFolderUrl` longtext, 
	`ExternalId` longtext, 
	`MessageTypeId` CHAR(36) BINARY, 
	`PartyIdReceiver` CHAR(36) BINARY, 
	`PartyIdSender` CHAR(36) BINARY, 
	`Received` datetime, 
	`SenderRemark` longtext, 
	`Sent` datetime, 
	`Subject` longtext, 
	`DocumentLibraryUrl` longtext, 
	`Number` int, 
	`ParentId` CHAR(36) BINARY, 
	`FlexElements` longtext, 
	`Finished` bool, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext, 
	`DepartmentId` CHAR(36) BINARY, 
	`AdministrationId` CHAR(36) BINARY, 
	`HelpdeskId` CHAR(36) BINARY, 
	`MessageKind` longtext, 
	`DefinitiveDate` datetime, 
	`DeclarableHours` decimal( 18, 2 ) , 
	`PlannedDate` datetime, 
	`ProjectId` CHAR(36) BINARY, 
	`LastReactionDate` datetime, 
	`NextActionBy` longtext);

ALTER TABLE `Message` ADD PRIMARY KEY (Id);


CREATE TABLE `Department`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`OrganizationId` CHAR(36) BINARY, 
	`Name` longtext, 
	`ExternalId` longtext);

ALTER TABLE `Department` ADD PRIMARY KEY (Id);


CREATE TABLE `Distribution`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Description` longtext, 
	`SentOn` datetime, 
	`DistributionListId` CHAR(36) BINARY, 
	`Sender` CHAR(36) BINARY, 
	`StoreLocation` longtext, 
	`CommunicationChannelId` CHAR(36) BINARY, 
	`MeetingId` CHAR(36) BINARY, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`DistributionKind` longtext, 
	`SubjectDossierId` CHAR(36) BINARY, 
	`SubjectDossierFolderId` longtext, 
	`SubjectDossierDocumentName` longtext);

ALTER TABLE `Distribution` ADD PRIMARY KEY (Id);


CREATE TABLE `Dossier`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Description` longtext, 
	`Expression` longblob, 
	`Name` longtext, 
	`AssociatedParty` CHAR(36) BINARY, 
	`ExternalId` longtext, 
	`DocumentLibraryUrl` longtext, 
	`AdministrationId` CHAR(36) BINARY, 
	`Type` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`DocumentLibraryTemplate` longtext, 
	`QuickLaunchName` longtext, 
	`DocumentLibraryId` CHAR(36) BINARY NOT NULL, 
	`QuickLaunchId` int, 
	`QuickLaunchParentId` int, 
	`Folders` longtext, 
	`HasErrors` bool NOT NULL);

ALTER TABLE `Dossier` ADD PRIMARY KEY (Id);


CREATE TABLE `ExternalSupplierParty`(
	`Id` int NOT NULL AUTO_INCREMENT UNIQUE, 
	`ExternalId` longtext, 
	`PartyId` CHAR(36) BINARY NOT NULL, 
	`ExternalSupplierId` int NOT NULL);

ALTER TABLE `ExternalSupplierParty` ADD PRIMARY KEY (Id);


CREATE TABLE `ExternalSupplier`(
	`Id` int NOT NULL AUTO_INCREMENT UNIQUE, 
	`Name` longtext, 
	`OrganizationId` CHAR(36) BINARY NOT NULL);

ALTER TABLE `ExternalSupplier` ADD PRIMARY KEY (Id);


CREATE TABLE `PartyVerifier`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`PartyId` CHAR(36) BINARY NOT NULL, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext, 
	`LockLogin` bool NOT NULL);

ALTER TABLE `PartyVerifier` ADD PRIMARY KEY (Id);


CREATE TABLE `MemberBenefitAction`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Number` int NOT NULL, 
	`Quarter` int, 
	`HalfYear` int, 
	`Year` int NOT NULL, 
	`EditStatus` int, 
	`DateCompleted` datetime, 
	`DatasetType` int NOT NULL, 
	`CreatedById` longtext, 
	`ModifiedById` longtext, 
	`CreatedOn` datetime, 
	`LastModifiedOn` datetime, 
	`Description` longtext, 
	`ProductId` CHAR(36) BINARY, 
	`ContractId` CHAR(36) BINARY, 
	`EnrichedDescription` longtext, 
	`OriginalId` CHAR(36) BINARY);

ALTER TABLE `MemberBenefitAction` ADD PRIMARY KEY (Id);


CREATE TABLE `MemberBenefitRecord`(
	`Id` int NOT NULL AUTO_INCREMENT UNIQUE, 
	`PartyNumber` int, 
	`OrganizationName` longtext, 
	`Address` longtext, 
	`City` longtext, 
	`StreetAndNumber` longtext, 
	`PostalCode` longtext, 
	`Action` longtext, 
	`Error` longtext, 
	`CustomerNumber` longtext, 
	`IsMember` bool, 
	`ChamberOfCommerceNumber` longtext, 
	`EstablishmentChamberOfCommerceNumber` longtext, 
	`ContractNumber` longtext, 
	`ContractStartDate` datetime, 
	`ContractEndDate` datetime, 
	`DiscountStartDate` datetime, 
	`DiscountEndDate` datetime, 
	`RealisedDiscount` decimal( 18, 2 ) , 
	`RealisedRevenue` decimal( 18, 2 ) , 
	`ContactPersonString` longtext, 
	`InvoiceEmailAddressString` longtext, 
	`Explanation` longtext, 
	`NumberOfUnits` int, 
	`NumberOfContracts` int, 
	`ExternalId` longtext, 
	`UsageDiscountRegulation` bool, 
	`Invoiced` bool, 
	`CreatedById` longtext, 
	`ModifiedById` longtext, 
	`CreatedOn` datetime, 
	`LastModifiedOn` datetime, 
	`MatchedProperty` longtext, 
	`IsDuplicate` bool, 
	`OriginalOrder` int, 
	`ContractId` CHAR(36) BINARY, 
	`ContractDetailId` CHAR(36) BINARY, 
	`MemberBenefitActionId` CHAR(36) BINARY, 
	`PartyId` CHAR(36) BINARY);

ALTER TABLE `MemberBenefitRecord` ADD PRIMARY KEY (Id);


CREATE TABLE `TariffRule`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Name` longtext, 
	`TariffTableId` CHAR(36) BINARY, 
	`TariffGroupId` CHAR(36) BINARY, 
	`Year` decimal( 18, 2 ) , 
	`ClassBegin` decimal( 18, 2 ) , 
	`ClassEnd` decimal( 18, 2 ) , 
	`Amount` decimal( 18, 2 ) , 
	`ProductId` CHAR(36) BINARY, 
	`CharacteristicDefinitionId` CHAR(36) BINARY, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext, 
	`Divider` decimal( 18, 2 ) , 
	`StartDate` datetime, 
	`EndDate` datetime, 
	`DiscountPercentage` decimal( 18, 2 ) , 
	`IsRetailPrice` bool NOT NULL, 
	`BaseAmount` decimal( 18, 2 ) );

ALTER TABLE `TariffRule` ADD PRIMARY KEY (Id);


CREATE TABLE `CharacteristicDefinition`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Name` longtext, 
	`CharacteristicType` longtext, 
	`DefaultValue` longtext, 
	`IsMandatory` bool NOT NULL, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext, 
	`Order` int, 
	`LedgerAccountId` CHAR(36) BINARY, 
	`CostCenterId` CHAR(36) BINARY, 
	`CostCarrierId` CHAR(36) BINARY, 
	`ProjectCodeId` CHAR(36) BINARY, 
	`VatCodeId` CHAR(36) BINARY, 
	`DependantCharacteristicId` CHAR(36) BINARY, 
	`CharacteristicGroupId` CHAR(36) BINARY, 
	`IsRequirement` bool NOT NULL, 
	`GraphicalRepresentation` longtext, 
	`ShowOnNegativeRequirementResult` bool NOT NULL, 
	`MultipleValues` bool NOT NULL, 
	`MimimumValueCount` int, 
	`MaximumOccurencesCount` int, 
	`ChoicePresentationChangeThreshold` int NOT NULL, 
	`ShowCheckBoxListInPopup` bool NOT NULL, 
	`MultipleCheckBoxListValues` bool NOT NULL, 
	`RegisterId` CHAR(36) BINARY, 
	`RegisterCharacteristicType` longtext, 
	`Discriminator` varchar (128) NOT NULL);

ALTER TABLE `CharacteristicDefinition` ADD PRIMARY KEY (Id);


CREATE TABLE `CharacteristicChoiceDefinition`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Value` longtext, 
	`CharacteristicDefinitionId` CHAR(36) BINARY NOT NULL, 
	`MaximumOccurencesCount` int, 
	`Order` int, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext);

ALTER TABLE `CharacteristicChoiceDefinition` ADD PRIMARY KEY (Id);


CREATE TABLE `CharacteristicGroup`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Name` longtext, 
	`Order` int NOT NULL, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext, 
	`SelfService` bool NOT NULL, 
	`CharacteristicValuePeriod` longtext, 
	`ProductUse` longtext, 
	`DisplayAsQuestionList` bool);

ALTER TABLE `CharacteristicGroup` ADD PRIMARY KEY (Id);


CREATE TABLE `InvoiceDetail`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`InvoiceId` CHAR(36) BINARY, 
	`OrderDetail` CHAR(36) BINARY, 
	`ExternalId` longtext, 
	`Value` decimal( 18, 2 ) , 
	`VATcode` decimal( 18, 2 ) , 
	`Description` longtext, 
	`LedgerAccount` longtext, 
	`CostCenter` longtext, 
	`CostCarrier` longtext, 
	`Discount` decimal( 18, 2 ) , 
	`StartDate` datetime, 
	`PartyName` longtext, 
	`Text1` longtext, 
	`Text2` longtext, 
	`ReferenceCode` longtext, 
	`Sortering` int, 
	`AmountVATHigh` decimal( 18, 2 ) , 
	`AmountVATLow` decimal( 18, 2 ) , 
	`ProjectCode` longtext, 
	`ContractDetailId` CHAR(36) BINARY, 
	`BillingExceptionId` CHAR(36) BINARY, 
	`IsCredited` bool NOT NULL);

ALTER TABLE `InvoiceDetail` ADD PRIMARY KEY (Id);


CREATE TABLE `Invoice`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Date` datetime, 
	`Number` int, 
	`ContractId` CHAR(36) BINARY, 
	`AdministrationId` CHAR(36) BINARY NOT NULL, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext, 
	`ExternalId` longtext, 
	`InvoiceState` longtext, 
	`DebNumber` decimal( 18, 2 ) , 
	`Year` decimal( 18, 2 ) , 
	`PaymentDate` datetime, 
	`DueDate` datetime, 
	`NameDebtor` longtext, 
	`AddressLine1` longtext, 
	`AddressLine2` longtext, 
	`AddressLine3` longtext, 
	`AddressLine4` longtext, 
	`AddressLine5` longtext, 
	`Amount` decimal( 18, 2 ) , 
	`AmountVATHigh` decimal( 18, 2 ) , 
	`AmountVATLow` decimal( 18, 2 ) , 
	`AdministrationName` longtext, 
	`AdministrationNumber` decimal( 18, 2 ) , 
	`BankAccount` longtext, 
	`PaymentFeature` longtext, 
	`Debit` longtext, 
	`DebitDone` longtext, 
	`SendState` longtext, 
	`AmountPayed` decimal( 18, 2 ) , 
	`NumberRecollections` decimal( 18, 2 ) , 
	`DiscountValue` decimal( 18, 2 ) , 
	`BasicValue` decimal( 18, 2 ) , 
	`MinimumValue` decimal( 18, 2 ) , 
	`MaximumValue` decimal( 18, 2 ) , 
	`Period` decimal( 18, 2 ) , 
	`ProductType` longtext, 
	`Text1` longtext, 
	`Text2` longtext, 
	`Text3` longtext, 
	`LedgerAccountBasic` longtext, 
	`CostCenterBasic` longtext, 
	`CostCarrierBasic` longtext, 
	`LedgerAccountDiscount` longtext, 
	`CostCenterDiscount` longtext, 
	`CostCarrierDiscount` longtext, 
	`MaximumValueDescription` longtext, 
	`DiscountValueDescription` longtext, 
	`ReferenceCode` longtext, 
	`AmountExclLow` decimal( 18, 2 ) , 
	`AmountExclHigh` decimal( 18, 2 ) , 
	`AmountExclZero` decimal( 18, 2 ) , 
	`ContractType` longtext, 
	`OriginalInvoice` int, 
	`IncassoText` longtext, 
	`Incasso` longtext, 
	`VatNumber` longtext, 
	`ProjectCodeBasic` longtext, 
	`ProjectCodeDiscount` longtext, 
	`SentOn` datetime, 
	`CopySentOn` datetime, 
	`PDFUrl` longtext, 
	`Text4` longtext, 
	`PaymentApiExternalId` longtext, 
	`PaymentMethod` longtext, 
	`PaymentApiResponse` longtext, 
	`PaymentApiTransactionKey` longtext);

ALTER TABLE `Invoice` ADD PRIMARY KEY (Id);


CREATE TABLE `TariffTable`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Name` longtext, 
	`BillingMethod` longtext, 
	`AdministrationId` CHAR(36) BINARY, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext, 
	`BaseTypeId` CHAR(36) BINARY, 
	`IsFinal` bool NOT NULL, 
	`Target` longtext);

ALTER TABLE `TariffTable` ADD PRIMARY KEY (Id);


CREATE TABLE `PurchaseOrder`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`WarehouseInventoryId` CHAR(36) BINARY NOT NULL, 
	`SupplierId` CHAR(36) BINARY, 
	`ContactPersonId` CHAR(36) BINARY, 
	`DeliveredQuantity` int, 
	`CurrentInventoryQuantity` int, 
	`Quantity` int, 
	`StartDate` datetime, 
	`EndDate` datetime, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext);

ALTER TABLE `PurchaseOrder` ADD PRIMARY KEY (Id);


CREATE TABLE `WarehouseInventory`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`InventoryId` CHAR(36) BINARY NOT NULL, 
	`WarehouseId` CHAR(36) BINARY NOT NULL, 
	`Location` longtext, 
	`Quantity` int, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext);

ALTER TABLE `WarehouseInventory` ADD PRIMARY KEY (Id);


CREATE TABLE `Inventory`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`ShopProductId` CHAR(36) BINARY NOT NULL, 
	`EconomicQuantity` int, 
	`MinimumQuantity` int, 
	`Quantity` int, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext);

ALTER TABLE `Inventory` ADD PRIMARY KEY (Id);


CREATE TABLE `MessageType`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Name` longtext, 
	`Description` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`AdministrationId` CHAR(36) BINARY);

ALTER TABLE `MessageType` ADD PRIMARY KEY (Id);


CREATE TABLE `Status`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`InvoiceDescription` longtext, 
	`Name` longtext, 
	`StatusType` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext, 
	`StartDate` datetime, 
	`EndDate` datetime, 
	`AdministrationId` CHAR(36) BINARY, 
	`BillKind` longtext);

ALTER TABLE `Status` ADD PRIMARY KEY (Id);


CREATE TABLE `StatusReason`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`StatusId` CHAR(36) BINARY NOT NULL, 
	`ReasonId` CHAR(36) BINARY NOT NULL);

ALTER TABLE `StatusReason` ADD PRIMARY KEY (Id);


CREATE TABLE `FlexObjectType`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Name` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext, 
	`ImageType` longtext);

ALTER TABLE `FlexObjectType` ADD PRIMARY KEY (Id);


CREATE TABLE `Image`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`FlexObjectId` CHAR(36) BINARY, 
	`ImageBase64` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext);

ALTER TABLE `Image` ADD PRIMARY KEY (Id);


CREATE TABLE `DistributionDetail`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`DistributionLists` longtext, 
	`SubscriptionId` longtext, 
	`Subject` longtext, 
	`SelectedCommunicationChannel` longtext, 
	`SqlView` longtext, 
	`MeetingId` CHAR(36) BINARY, 
	`CreateDistribution` bool, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext, 
	`IsInvoiceDistribution` bool NOT NULL, 
	`AttachInvoicePdf` bool NOT NULL, 
	`SelectionId` CHAR(36) BINARY, 
	`AdministrationId` CHAR(36) BINARY, 
	`IgnoreDenyDuplicateMemberMailing` bool NOT NULL, 
	`OverruleBlockMailing` bool NOT NULL, 
	`Handled` bool NOT NULL, 
	`ViewUsesCharacteristics` bool NOT NULL, 
	`DateForFilteringCharacterictics` datetime, 
	`IsTestDistribution` bool NOT NULL, 
	`AddressForTestDistribution` longtext, 
	`MaximumNoOfMailsTestDistribution` int, 
	`DistributionKind` longtext, 
	`MailAllMembersWithNoMailingAddress` bool NOT NULL, 
	`StoreLocation` longtext, 
	`SubjectDossierSavePath` longtext);

ALTER TABLE `DistributionDetail` ADD PRIMARY KEY (Id);


CREATE TABLE `ExternalSystem`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Name` longtext, 
	`SortName` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext);

ALTER TABLE `ExternalSystem` ADD PRIMARY KEY (Id);


CREATE TABLE `MailingDetail`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`AdministrationId` CHAR(36) BINARY, 
	`MailingCaseKind` longtext, 
	`MailingCaseType` longtext, 
	`SenderAddress` longtext, 
	`SqlView` longtext, 
	`Subject` longtext, 
	`Text` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext, 
	`BccAddress` longtext);

ALTER TABLE `MailingDetail` ADD PRIMARY KEY (Id);


CREATE TABLE `DistributionListRelation`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`ChildId` CHAR(36) BINARY NOT NULL, 
	`ParentId` CHAR(36) BINARY NOT NULL);

ALTER TABLE `DistributionListRelation` ADD PRIMARY KEY (Id);


CREATE TABLE `DistributionListSelection`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`DistributionListId` CHAR(36) BINARY NOT NULL, 
	`SelectionId` CHAR(36) BINARY NOT NULL);

ALTER TABLE `DistributionListSelection` ADD PRIMARY KEY (Id);


CREATE TABLE `Predicate`(
	`Id` int NOT NULL AUTO_INCREMENT UNIQUE, 
	`Code` longtext, 
	`Description` longtext, 
	`Expression` longtext, 
	`Type` longtext);

ALTER TABLE `Predicate` ADD PRIMARY KEY (Id);


CREATE TABLE `ExternalSyncStatus`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`ExternalSystemId` CHAR(36) BINARY, 
	`InvoiceId` CHAR(36) BINARY, 
	`PartyId` CHAR(36) BINARY, 
	`SyncStatus` longtext, 
	`SyncTimestamp` datetime, 
	`ApiResponse` longtext, 
	`ExternalId` longtext, 
	`BusinessObjectId` CHAR(36) BINARY, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Description` longtext);

ALTER TABLE `ExternalSyncStatus` ADD PRIMARY KEY (Id);


CREATE TABLE `LogMutation`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`TimeStamp` datetime, 
	`Customer` longtext, 
	`User` longtext, 
	`Url` longtext, 
	`Operation` longtext, 
	`Type` longtext, 
	`TypeName` longtext, 
	`BusinessObjectId` CHAR(36) BINARY NOT NULL, 
	`DisplayName` longtext, 
	`MutationDetails` longtext, 
	`SessionId` CHAR(36) BINARY, 
	`CurrentUserId` CHAR(36) BINARY);

ALTER TABLE `LogMutation` ADD PRIMARY KEY (Id);


CREATE TABLE `WelreroPartDefinition`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Name` longtext, 
	`Description` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`CreatedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`ViewDefinitionSql` longtext, 
	`Type` longtext, 
	`SortColumnName` longtext, 
	`SortDirection` longtext);

ALTER TABLE `WelreroPartDefinition` ADD PRIMARY KEY (Id);


CREATE TABLE `WelreroPartField`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Name` longtext, 
	`ParameterName` longtext, 
	`Description` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`CreatedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`ListItemsSql` longtext, 
	`SearchQuerySql` longtext, 
	`WelreroPartDefinitionId` CHAR(36) BINARY NOT NULL, 
	`Position` int, 
	`DataType` longtext, 
	`ControlType` longtext, 
	`IsBetween` bool NOT NULL);

ALTER TABLE `WelreroPartField` ADD PRIMARY KEY (Id);


CREATE TABLE `SubsetDefinition`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Name` longtext, 
	`Type` longtext, 
	`SqlQuery` longtext, 
	`Description` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL);

ALTER TABLE `SubsetDefinition` ADD PRIMARY KEY (Id);


CREATE TABLE `UserPageAuthorization`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`PageDefinitionId` CHAR(36) BINARY NOT NULL, 
	`RoleName` longtext, 
	`SubsetDefinitionId` CHAR(36) BINARY NOT NULL, 
	`Description` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL);

ALTER TABLE `UserPageAuthorization` ADD PRIMARY KEY (Id);


CREATE TABLE `PageDefinition`(
	`Id` CHAR(36) BINARY NOT NULL, 
	`Name` longtext, 
	`Type` longtext, 
	`Url` longtext, 
	`Description` longtext, 
	`CreatedById` longtext, 
	`CreatedOn` datetime NOT NULL, 
	`ModifiedById` longtext, 
	`LastModifiedOn` datetime NOT NULL, 
	`Location` longtext, 
	`PageName` longtext, 
	`QueryString` longtext, 
	`ParentId` CHAR(36) BINARY);

ALTER TABLE `PageDefinition` ADD PRIMARY KEY (Id);


CREATE TABLE `ProductCategoryContractType`(
	`ProductCategoryId` CHAR(36) BINARY NOT NULL, 
	`ContractTypeId` CHAR(36) BINARY NOT NULL);

ALTER TABLE `ProductCategoryContractType` ADD PRIMARY KEY (ProductCategoryId, ContractTypeId);


CREATE TABLE `PartyAdministration`(
	`PartyId` CHAR(36) BINARY NOT NULL, 
	`AdministrationId` CHAR(36) BINARY NOT NULL);

ALTER TABLE `PartyAdministration` ADD PRIMARY KEY (PartyId, AdministrationId);


CREATE TABLE `PartyFlexObject`(
	`PartyId` CHAR(36) BINARY NOT NULL, 
	`FlexObjectId` CHAR(36) BINARY NOT NULL);

ALTER TABLE `PartyFlexObject` ADD PRIMARY KEY (PartyId, FlexObjectId);


ALTER TABLE `Address` ADD KEY (`AddressTypeId`);
ALTER TABLE `Address` ADD CONSTRAINT Address_AddressType
	 FOREIGN KEY (AddressTypeId)
	REFERENCES `AddressType` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ApplicationSetting` ADD KEY (`AdministrationId`);
ALTER TABLE `ApplicationSetting` ADD CONSTRAINT ApplicationSetting_Administration
	 FOREIGN KEY (AdministrationId)
	REFERENCES `Administration` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ApplicationSettingGroup` ADD KEY (`ParentId`);
ALTER TABLE `ApplicationSettingGroup` ADD CONSTRAINT ApplicationSettingGroup_Parent
	 FOREIGN KEY (ParentId)
	REFERENCES `ApplicationSettingGroup` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ApplicationSetting` ADD KEY (`GroupId`);
ALTER TABLE `ApplicationSetting` ADD CONSTRAINT ApplicationSetting_ApplicationSettingGroup
	 FOREIGN KEY (GroupId)
	REFERENCES `ApplicationSettingGroup` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Classification` ADD KEY (`AdministrationId`);
ALTER TABLE `Classification` ADD CONSTRAINT Classification_Administration
	 FOREIGN KEY (AdministrationId)
	REFERENCES `Administration` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `BusinessObjectClassification` ADD KEY (`ClassificationId`);
ALTER TABLE `BusinessObjectClassification` ADD CONSTRAINT BusinessObjectClassification_Classification
	 FOREIGN KEY (ClassificationId)
	REFERENCES `Classification` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `AssignedStatus` ADD KEY (`AssessmentPeriodId`);
ALTER TABLE `AssignedStatus` ADD CONSTRAINT AssignedStatus_AssessmentPeriod
	 FOREIGN KEY (AssessmentPeriodId)
	REFERENCES `AssessmentPeriod` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Reason` ADD KEY (`AdministrationId`);
ALTER TABLE `Reason` ADD CONSTRAINT Reason_Administration
	 FOREIGN KEY (AdministrationId)
	REFERENCES `Administration` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `AssignedStatus` ADD KEY (`ReasonId`);
ALTER TABLE `AssignedStatus` ADD CONSTRAINT Reason_AssignedStatus
	 FOREIGN KEY (ReasonId)
	REFERENCES `Reason` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `TariffGroup` ADD KEY (`AdministrationId`);
ALTER TABLE `TariffGroup` ADD CONSTRAINT TariffGroup_Administration
	 FOREIGN KEY (AdministrationId)
	REFERENCES `Administration` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Party` ADD KEY (`TariffGroupId`);
ALTER TABLE `Party` ADD CONSTRAINT TariffGroup_Parties
	 FOREIGN KEY (TariffGroupId)
	REFERENCES `TariffGroup` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Role` ADD KEY (`AdministrationId`);
ALTER TABLE `Role` ADD CONSTRAINT Role_Administration
	 FOREIGN KEY (AdministrationId)
	REFERENCES `Administration` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Contract` ADD KEY (`AlternateDebtorId`);
ALTER TABLE `Contract` ADD CONSTRAINT Contract_AlternateDebtor
	 FOREIGN KEY (AlternateDebtorId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Contract` ADD KEY (`ContactPersonId`);
ALTER TABLE `Contract` ADD CONSTRAINT Contract_ContactPerson
	 FOREIGN KEY (ContactPersonId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Contract` ADD KEY (`ContracteeId`);
ALTER TABLE `Contract` ADD CONSTRAINT Contract_Contractee
	 FOREIGN KEY (ContracteeId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ContractType` ADD KEY (`AdministrationId`);
ALTER TABLE `ContractType` ADD CONSTRAINT ContractType_Administration
	 FOREIGN KEY (AdministrationId)
	REFERENCES `Administration` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ProductCategory` ADD KEY (`AdministrationId`);
ALTER TABLE `ProductCategory` ADD CONSTRAINT ProductCategory_Administration
	 FOREIGN KEY (AdministrationId)
	REFERENCES `Administration` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ProductCategoryContractType` ADD CONSTRAINT ProductCategory_ContractTypes_Source
	 FOREIGN KEY (ProductCategoryId)
	REFERENCES `ProductCategory` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ProductCategoryContractType` ADD CONSTRAINT ProductCategory_ContractTypes_Target
	 FOREIGN KEY (ContractTypeId)
	REFERENCES `ContractType` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Product` ADD KEY (`AdministrationId`);
ALTER TABLE `Product` ADD CONSTRAINT Product_Administration
	 FOREIGN KEY (AdministrationId)
	REFERENCES `Administration` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `BusinessObjectClassification` ADD KEY (`ProductId`);
ALTER TABLE `BusinessObjectClassification` ADD CONSTRAINT Product_BusinessObjectClassification
	 FOREIGN KEY (ProductId)
	REFERENCES `Product` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Product` ADD KEY (`DefaultContractTypeId`);
ALTER TABLE `Product` ADD CONSTRAINT Product_ContractType
	 FOREIGN KEY (DefaultContractTypeId)
	REFERENCES `ContractType` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Product` ADD KEY (`DefaultRoleId`);
ALTER TABLE `Product` ADD CONSTRAINT Product_DefaultRole
	 FOREIGN KEY (DefaultRoleId)
	REFERENCES `Role` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Message` ADD KEY (`AdministrationId`);
ALTER TABLE `Message` ADD CONSTRAINT Message_Administration
	 FOREIGN KEY (AdministrationId)
	REFERENCES `Administration` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `BusinessObjectClassification` ADD KEY (`MessageId`);
ALTER TABLE `BusinessObjectClassification` ADD CONSTRAINT Message_BusinessObjectClassifications
	 FOREIGN KEY (MessageId)
	REFERENCES `Message` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Message` ADD KEY (`DepartmentId`);
ALTER TABLE `Message` ADD CONSTRAINT Department_Messages
	 FOREIGN KEY (DepartmentId)
	REFERENCES `Department` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Distribution` ADD KEY (`DistributionListId`);
ALTER TABLE `Distribution` ADD CONSTRAINT Distribution_DistributionList
	 FOREIGN KEY (DistributionListId)
	REFERENCES `DistributionList` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `CharacteristicValue` ADD KEY (`MeetingId`);
ALTER TABLE `CharacteristicValue` ADD CONSTRAINT Meeting_CharacteristicValues
	 FOREIGN KEY (MeetingId)
	REFERENCES `Product` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Product` ADD KEY (`DistributionListId`);
ALTER TABLE `Product` ADD CONSTRAINT Meeting_DistributionList
	 FOREIGN KEY (DistributionListId)
	REFERENCES `DistributionList` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Distribution` ADD KEY (`MeetingId`);
ALTER TABLE `Distribution` ADD CONSTRAINT Meeting_Distributions
	 FOREIGN KEY (MeetingId)
	REFERENCES `Product` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Dossier` ADD KEY (`AssociatedParty`);
ALTER TABLE `Dossier` ADD CONSTRAINT Dossier_Party
	 FOREIGN KEY (AssociatedParty)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ExternalSupplierParty` ADD KEY (`ExternalSupplierId`);
ALTER TABLE `ExternalSupplierParty` ADD CONSTRAINT ExternalSupplierParty_ExternalSupplier
	 FOREIGN KEY (ExternalSupplierId)
	REFERENCES `ExternalSupplier` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ExternalSupplierParty` ADD KEY (`PartyId`);
ALTER TABLE `ExternalSupplierParty` ADD CONSTRAINT ExternalSupplierParty_Party
	 FOREIGN KEY (PartyId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Party` ADD KEY (`GroupId`);
ALTER TABLE `Party` ADD CONSTRAINT GroupMembership_Group
	 FOREIGN KEY (GroupId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Party` ADD KEY (`PartyId`);
ALTER TABLE `Party` ADD CONSTRAINT GroupMembership_Party
	 FOREIGN KEY (PartyId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `PartyVerifier` ADD KEY (`PartyId`);
ALTER TABLE `PartyVerifier` ADD CONSTRAINT PartyVerifier_Party
	 FOREIGN KEY (PartyId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Party` ADD KEY (`RoleId1`);
ALTER TABLE `Party` ADD CONSTRAINT GroupMembership_Role
	 FOREIGN KEY (RoleId1)
	REFERENCES `Role` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Product` ADD KEY (`GroupId`);
ALTER TABLE `Product` ADD CONSTRAINT Meeting_Group
	 FOREIGN KEY (GroupId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Product` ADD KEY (`LocationPartyId`);
ALTER TABLE `Product` ADD CONSTRAINT Meeting_LocationParty
	 FOREIGN KEY (LocationPartyId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `MemberBenefitAction` ADD KEY (`ContractId`);
ALTER TABLE `MemberBenefitAction` ADD CONSTRAINT MemberBenefitAction_Contract
	 FOREIGN KEY (ContractId)
	REFERENCES `Contract` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `MemberBenefitAction` ADD KEY (`OriginalId`);
ALTER TABLE `MemberBenefitAction` ADD CONSTRAINT MemberBenefitAction_Original
	 FOREIGN KEY (OriginalId)
	REFERENCES `MemberBenefitAction` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `MemberBenefitAction` ADD KEY (`ProductId`);
ALTER TABLE `MemberBenefitAction` ADD CONSTRAINT MemberBenefitAction_Product
	 FOREIGN KEY (ProductId)
	REFERENCES `Product` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `MemberBenefitRecord` ADD KEY (`ContractId`);
ALTER TABLE `MemberBenefitRecord` ADD CONSTRAINT MemberBenefitRecord_Contract
	 FOREIGN KEY (ContractId)
	REFERENCES `Contract` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `MemberBenefitRecord` ADD KEY (`ContractDetailId`);
ALTER TABLE `MemberBenefitRecord` ADD CONSTRAINT MemberBenefitRecord_ContractDetail
	 FOREIGN KEY (ContractDetailId)
	REFERENCES `ContractDetail` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `MemberBenefitRecord` ADD KEY (`MemberBenefitActionId`);
ALTER TABLE `MemberBenefitRecord` ADD CONSTRAINT MemberBenefitRecord_MemberBenefitAction
	 FOREIGN KEY (MemberBenefitActionId)
	REFERENCES `MemberBenefitAction` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `MemberBenefitRecord` ADD KEY (`PartyId`);
ALTER TABLE `MemberBenefitRecord` ADD CONSTRAINT MemberBenefitRecord_Party
	 FOREIGN KEY (PartyId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Product` ADD KEY (`OrganizingPartyId`);
ALTER TABLE `Product` ADD CONSTRAINT Meeting_OrganizingParty
	 FOREIGN KEY (OrganizingPartyId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Product` ADD KEY (`ParentId`);
ALTER TABLE `Product` ADD CONSTRAINT Meeting_ParentMeeting
	 FOREIGN KEY (ParentId)
	REFERENCES `Product` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Party` ADD KEY (`MeetingId`);
ALTER TABLE `Party` ADD CONSTRAINT Participant_Meeting
	 FOREIGN KEY (MeetingId)
	REFERENCES `Product` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Party` ADD KEY (`PartyId1`);
ALTER TABLE `Party` ADD CONSTRAINT Participant_RelatedParty
	 FOREIGN KEY (PartyId1)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Party` ADD KEY (`RoleId2`);
ALTER TABLE `Party` ADD CONSTRAINT Participant_Role
	 FOREIGN KEY (RoleId2)
	REFERENCES `Role` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `CharacteristicChoiceDefinition` ADD KEY (`CharacteristicDefinitionId`);
ALTER TABLE `CharacteristicChoiceDefinition` ADD CONSTRAINT CharacteristicChoiceDefinition_Definition
	 FOREIGN KEY (CharacteristicDefinitionId)
	REFERENCES `CharacteristicDefinition` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `CharacteristicDefinition` ADD KEY (`CharacteristicGroupId`);
ALTER TABLE `CharacteristicDefinition` ADD CONSTRAINT CharacteristicGroup_CharacteristicDefinitions
	 FOREIGN KEY (CharacteristicGroupId)
	REFERENCES `CharacteristicGroup` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `CharacteristicValue` ADD KEY (`CharacteristicDefinitionId`);
ALTER TABLE `CharacteristicValue` ADD CONSTRAINT CharacteristicDefinition_CharacteristicValues
	 FOREIGN KEY (CharacteristicDefinitionId)
	REFERENCES `CharacteristicDefinition` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `CharacteristicDefinition` ADD KEY (`DependantCharacteristicId`);
ALTER TABLE `CharacteristicDefinition` ADD CONSTRAINT CharacteristicDefinition_DependantFromCharacteristic
	 FOREIGN KEY (DependantCharacteristicId)
	REFERENCES `CharacteristicDefinition` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `TariffRule` ADD KEY (`CharacteristicDefinitionId`);
ALTER TABLE `TariffRule` ADD CONSTRAINT CharacteristicDefinition_TariffRules
	 FOREIGN KEY (CharacteristicDefinitionId)
	REFERENCES `CharacteristicDefinition` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `CharacteristicDefinition` ADD KEY (`RegisterId`);
ALTER TABLE `CharacteristicDefinition` ADD CONSTRAINT Register_RegisterCharacteristics
	 FOREIGN KEY (RegisterId)
	REFERENCES `Product` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `AssessmentPeriod` ADD KEY (`RegisterSubscriptionId`);
ALTER TABLE `AssessmentPeriod` ADD CONSTRAINT RegisterSubscription_AssessmentPeriods
	 FOREIGN KEY (RegisterSubscriptionId)
	REFERENCES `ContractDetail` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `AssignedStatus` ADD KEY (`RegisterSubscriptionId`);
ALTER TABLE `AssignedStatus` ADD CONSTRAINT RegisterSubscription_AssignedStatus
	 FOREIGN KEY (RegisterSubscriptionId)
	REFERENCES `ContractDetail` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `InvoiceDetail` ADD KEY (`ContractDetailId`);
ALTER TABLE `InvoiceDetail` ADD CONSTRAINT InvoiceDetail_ContractDetail
	 FOREIGN KEY (ContractDetailId)
	REFERENCES `ContractDetail` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Invoice` ADD KEY (`AdministrationId`);
ALTER TABLE `Invoice` ADD CONSTRAINT Invoice_Administration
	 FOREIGN KEY (AdministrationId)
	REFERENCES `Administration` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Invoice` ADD KEY (`ContractId`);
ALTER TABLE `Invoice` ADD CONSTRAINT Invoice_Contract
	 FOREIGN KEY (ContractId)
	REFERENCES `Contract` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `DistributionListMember` ADD KEY (`InvoiceId`);
ALTER TABLE `DistributionListMember` ADD CONSTRAINT Invoice_DistributionListMembers
	 FOREIGN KEY (InvoiceId)
	REFERENCES `Invoice` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `InvoiceDetail` ADD KEY (`InvoiceId`);
ALTER TABLE `InvoiceDetail` ADD CONSTRAINT Invoice_InvoiceDetails
	 FOREIGN KEY (InvoiceId)
	REFERENCES `Invoice` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ContractDetail` ADD KEY (`RegisterId`);
ALTER TABLE `ContractDetail` ADD CONSTRAINT RegisterSubscription_Register
	 FOREIGN KEY (RegisterId)
	REFERENCES `Product` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `TariffTable` ADD KEY (`AdministrationId`);
ALTER TABLE `TariffTable` ADD CONSTRAINT TariffTable_Administration
	 FOREIGN KEY (AdministrationId)
	REFERENCES `Administration` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Product` ADD KEY (`TariffTableId`);
ALTER TABLE `Product` ADD CONSTRAINT TariffTable_Products
	 FOREIGN KEY (TariffTableId)
	REFERENCES `TariffTable` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `TariffGroup` ADD KEY (`TariffTableId`);
ALTER TABLE `TariffGroup` ADD CONSTRAINT TariffTable_TariffGroups
	 FOREIGN KEY (TariffTableId)
	REFERENCES `TariffTable` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `TariffRule` ADD KEY (`TariffTableId`);
ALTER TABLE `TariffRule` ADD CONSTRAINT TariffTable_TariffRules
	 FOREIGN KEY (TariffTableId)
	REFERENCES `TariffTable` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `TariffRule` ADD KEY (`ProductId`);
ALTER TABLE `TariffRule` ADD CONSTRAINT TariffRule_Product
	 FOREIGN KEY (ProductId)
	REFERENCES `Product` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `TariffRule` ADD KEY (`TariffGroupId`);
ALTER TABLE `TariffRule` ADD CONSTRAINT TariffRule_TariffGroup
	 FOREIGN KEY (TariffGroupId)
	REFERENCES `TariffGroup` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Distribution` ADD KEY (`Sender`);
ALTER TABLE `Distribution` ADD CONSTRAINT Distribution_Party
	 FOREIGN KEY (Sender)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `PurchaseOrder` ADD KEY (`ContactPersonId`);
ALTER TABLE `PurchaseOrder` ADD CONSTRAINT PurchaseOrder_Employee
	 FOREIGN KEY (ContactPersonId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `PurchaseOrder` ADD KEY (`SupplierId`);
ALTER TABLE `PurchaseOrder` ADD CONSTRAINT PurchaseOrder_Organization
	 FOREIGN KEY (SupplierId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Product` ADD KEY (`ContactPersonId`);
ALTER TABLE `Product` ADD CONSTRAINT ShopProduct_ContactPerson
	 FOREIGN KEY (ContactPersonId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Inventory` ADD KEY (`ShopProductId`);
ALTER TABLE `Inventory` ADD CONSTRAINT ShopProduct_Inventories
	 FOREIGN KEY (ShopProductId)
	REFERENCES `Product` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Product` ADD KEY (`ManagerId`);
ALTER TABLE `Product` ADD CONSTRAINT ShopProduct_Manager
	 FOREIGN KEY (ManagerId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ContractDetail` ADD KEY (`ShopProductId`);
ALTER TABLE `ContractDetail` ADD CONSTRAINT ShopOrderDetail_ShopProduct
	 FOREIGN KEY (ShopProductId)
	REFERENCES `Product` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Product` ADD KEY (`SupplierId`);
ALTER TABLE `Product` ADD CONSTRAINT ShopProduct_Supplier
	 FOREIGN KEY (SupplierId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Product` ADD KEY (`TariffGroupId`);
ALTER TABLE `Product` ADD CONSTRAINT ShopProduct_TariffGroup
	 FOREIGN KEY (TariffGroupId)
	REFERENCES `TariffGroup` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `WarehouseInventory` ADD KEY (`InventoryId`);
ALTER TABLE `WarehouseInventory` ADD CONSTRAINT Inventory_WarehouseInventories
	 FOREIGN KEY (InventoryId)
	REFERENCES `Inventory` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `PurchaseOrder` ADD KEY (`WarehouseInventoryId`);
ALTER TABLE `PurchaseOrder` ADD CONSTRAINT WarehouseInventory_PurchaseOrders
	 FOREIGN KEY (WarehouseInventoryId)
	REFERENCES `WarehouseInventory` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Department` ADD KEY (`OrganizationId`);
ALTER TABLE `Department` ADD CONSTRAINT Department_Organization
	 FOREIGN KEY (OrganizationId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Document` ADD KEY (`MessageId`);
ALTER TABLE `Document` ADD CONSTRAINT Message_Documents
	 FOREIGN KEY (MessageId)
	REFERENCES `Message` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `MessageType` ADD KEY (`AdministrationId`);
ALTER TABLE `MessageType` ADD CONSTRAINT MessageType_Administration
	 FOREIGN KEY (AdministrationId)
	REFERENCES `Administration` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Message` ADD KEY (`MessageTypeId`);
ALTER TABLE `Message` ADD CONSTRAINT MessageType_Messages
	 FOREIGN KEY (MessageTypeId)
	REFERENCES `MessageType` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Message` ADD KEY (`ParentId`);
ALTER TABLE `Message` ADD CONSTRAINT Message_Parent
	 FOREIGN KEY (ParentId)
	REFERENCES `Message` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Message` ADD KEY (`PartyIdReceiver`);
ALTER TABLE `Message` ADD CONSTRAINT Message_Party
	 FOREIGN KEY (PartyIdReceiver)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Message` ADD KEY (`PartyIdSender`);
ALTER TABLE `Message` ADD CONSTRAINT Message_Sender
	 FOREIGN KEY (PartyIdSender)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Document` ADD KEY (`ProductId`);
ALTER TABLE `Document` ADD CONSTRAINT Document_Product
	 FOREIGN KEY (ProductId)
	REFERENCES `Product` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Product` ADD KEY (`OrganizationId`);
ALTER TABLE `Product` ADD CONSTRAINT Product_Organization
	 FOREIGN KEY (OrganizationId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Product` ADD KEY (`ProductCategoryId`);
ALTER TABLE `Product` ADD CONSTRAINT Product_ProductCategory
	 FOREIGN KEY (ProductCategoryId)
	REFERENCES `ProductCategory` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ContractDetail` ADD KEY (`MembershipTypeId`);
ALTER TABLE `ContractDetail` ADD CONSTRAINT Membership_MembershipType
	 FOREIGN KEY (MembershipTypeId)
	REFERENCES `Product` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Status` ADD KEY (`AdministrationId`);
ALTER TABLE `Status` ADD CONSTRAINT Status_Administration
	 FOREIGN KEY (AdministrationId)
	REFERENCES `Administration` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `AssignedStatus` ADD KEY (`StatusId`);
ALTER TABLE `AssignedStatus` ADD CONSTRAINT Status_AssignedStatus
	 FOREIGN KEY (StatusId)
	REFERENCES `Status` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ContractDetail` ADD KEY (`StatusId`);
ALTER TABLE `ContractDetail` ADD CONSTRAINT Status_Memberships
	 FOREIGN KEY (StatusId)
	REFERENCES `Status` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `StatusReason` ADD KEY (`ReasonId`);
ALTER TABLE `StatusReason` ADD CONSTRAINT StatusReason_Reason
	 FOREIGN KEY (ReasonId)
	REFERENCES `Reason` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `StatusReason` ADD KEY (`StatusId`);
ALTER TABLE `StatusReason` ADD CONSTRAINT StatusReason_Status
	 FOREIGN KEY (StatusId)
	REFERENCES `Status` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Contract` ADD KEY (`ContractTypeId`);
ALTER TABLE `Contract` ADD CONSTRAINT Contract_ContractType
	 FOREIGN KEY (ContractTypeId)
	REFERENCES `ContractType` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Contract` ADD KEY (`InvoiceAddressId`);
ALTER TABLE `Contract` ADD CONSTRAINT Contract_InvoiceAddress
	 FOREIGN KEY (InvoiceAddressId)
	REFERENCES `Address` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Contract` ADD KEY (`InvoiceEmailAddressId`);
ALTER TABLE `Contract` ADD CONSTRAINT Contract_InvoiceEmailAddress
	 FOREIGN KEY (InvoiceEmailAddressId)
	REFERENCES `Address` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Party` ADD KEY (`DepartmentId`);
ALTER TABLE `Party` ADD CONSTRAINT Employee_Department
	 FOREIGN KEY (DepartmentId)
	REFERENCES `Department` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Party` ADD KEY (`OrganizationId`);
ALTER TABLE `Party` ADD CONSTRAINT Employee_Organization
	 FOREIGN KEY (OrganizationId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Party` ADD KEY (`PersonId`);
ALTER TABLE `Party` ADD CONSTRAINT Employee_Person
	 FOREIGN KEY (PersonId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Party` ADD KEY (`RoleId`);
ALTER TABLE `Party` ADD CONSTRAINT Employee_Role
	 FOREIGN KEY (RoleId)
	REFERENCES `Role` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Role` ADD KEY (`TariffGroupId`);
ALTER TABLE `Role` ADD CONSTRAINT Role_TariffGroup
	 FOREIGN KEY (TariffGroupId)
	REFERENCES `TariffGroup` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ContractDetail` ADD KEY (`CalculatedTariffGroupId`);
ALTER TABLE `ContractDetail` ADD CONSTRAINT ContractDetail_CalculatedTariffGroup
	 FOREIGN KEY (CalculatedTariffGroupId)
	REFERENCES `TariffGroup` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `CharacteristicValue` ADD KEY (`ContractDetailId`);
ALTER TABLE `CharacteristicValue` ADD CONSTRAINT ContractDetail_CharacteristicValues
	 FOREIGN KEY (ContractDetailId)
	REFERENCES `ContractDetail` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ContractDetail` ADD KEY (`ContactPartyId`);
ALTER TABLE `ContractDetail` ADD CONSTRAINT ContractDetail_ContactParty
	 FOREIGN KEY (ContactPartyId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ContractDetail` ADD KEY (`ContractId`);
ALTER TABLE `ContractDetail` ADD CONSTRAINT ContractDetail_Contract
	 FOREIGN KEY (ContractId)
	REFERENCES `Contract` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ContractDetail` ADD KEY (`DepartmentId`);
ALTER TABLE `ContractDetail` ADD CONSTRAINT ContractDetail_Department
	 FOREIGN KEY (DepartmentId)
	REFERENCES `Department` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ContractDetail` ADD KEY (`MailAddressId`);
ALTER TABLE `ContractDetail` ADD CONSTRAINT ContractDetail_MailAddress
	 FOREIGN KEY (MailAddressId)
	REFERENCES `Address` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ContractDetail` ADD KEY (`ManualTariffGroupId`);
ALTER TABLE `ContractDetail` ADD CONSTRAINT ContractDetail_ManualTariffGroup
	 FOREIGN KEY (ManualTariffGroupId)
	REFERENCES `TariffGroup` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ContractDetail` ADD KEY (`ReasonRegistrationId`);
ALTER TABLE `ContractDetail` ADD CONSTRAINT ContractDetail_Reason
	 FOREIGN KEY (ReasonRegistrationId)
	REFERENCES `Reason` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ContractDetail` ADD KEY (`ReasonSignoutId`);
ALTER TABLE `ContractDetail` ADD CONSTRAINT ContractDetail_ReasonSignout
	 FOREIGN KEY (ReasonSignoutId)
	REFERENCES `Reason` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ContractDetail` ADD KEY (`ReceiverId`);
ALTER TABLE `ContractDetail` ADD CONSTRAINT ContractDetail_Receiver
	 FOREIGN KEY (ReceiverId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `CharacteristicValue` ADD KEY (`AssessmentPeriodId`);
ALTER TABLE `CharacteristicValue` ADD CONSTRAINT AssessmentPeriod_CharacteristicValues
	 FOREIGN KEY (AssessmentPeriodId)
	REFERENCES `AssessmentPeriod` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `CharacteristicValue` ADD KEY (`FlexObjectId`);
ALTER TABLE `CharacteristicValue` ADD CONSTRAINT CharacteristicValue_FlexObject
	 FOREIGN KEY (FlexObjectId)
	REFERENCES `FlexObject` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `CharacteristicValue` ADD KEY (`PartyId`);
ALTER TABLE `CharacteristicValue` ADD CONSTRAINT CharacteristicValue_Party
	 FOREIGN KEY (PartyId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `BusinessObjectClassification` ADD KEY (`FlexObjectId`);
ALTER TABLE `BusinessObjectClassification` ADD CONSTRAINT FlexObject_Classifications
	 FOREIGN KEY (FlexObjectId)
	REFERENCES `FlexObject` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `FlexObject` ADD KEY (`FlexObjectTypeId`);
ALTER TABLE `FlexObject` ADD CONSTRAINT FlexObjectType_FlexObjects
	 FOREIGN KEY (FlexObjectTypeId)
	REFERENCES `FlexObjectType` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Image` ADD KEY (`FlexObjectId`);
ALTER TABLE `Image` ADD CONSTRAINT Image_FlexObject
	 FOREIGN KEY (FlexObjectId)
	REFERENCES `FlexObject` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `BusinessObjectClassification` ADD KEY (`PartyId`);
ALTER TABLE `BusinessObjectClassification` ADD CONSTRAINT BusinessObjectClassification_Party
	 FOREIGN KEY (PartyId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Classification` ADD KEY (`ParentId`);
ALTER TABLE `Classification` ADD CONSTRAINT Classification_Children
	 FOREIGN KEY (ParentId)
	REFERENCES `Classification` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `DistributionDetail` ADD KEY (`AdministrationId`);
ALTER TABLE `DistributionDetail` ADD CONSTRAINT DistributionDetail_Administration
	 FOREIGN KEY (AdministrationId)
	REFERENCES `Administration` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `DistributionList` ADD KEY (`AdministrationId`);
ALTER TABLE `DistributionList` ADD CONSTRAINT Administration_DistributionLists
	 FOREIGN KEY (AdministrationId)
	REFERENCES `Administration` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Administration` ADD KEY (`FinancialSoftwareId`);
ALTER TABLE `Administration` ADD CONSTRAINT ExternalSystem_Administrations
	 FOREIGN KEY (FinancialSoftwareId)
	REFERENCES `ExternalSystem` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `MailingDetail` ADD KEY (`AdministrationId`);
ALTER TABLE `MailingDetail` ADD CONSTRAINT MailingDetail_Administration
	 FOREIGN KEY (AdministrationId)
	REFERENCES `Administration` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `DistributionListRelation` ADD KEY (`ChildId`);
ALTER TABLE `DistributionListRelation` ADD CONSTRAINT DistributionListRelation_ChildDistributionList
	 FOREIGN KEY (ChildId)
	REFERENCES `DistributionList` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `DistributionListRelation` ADD KEY (`ParentId`);
ALTER TABLE `DistributionListRelation` ADD CONSTRAINT DistributionListRelation_ParentDistributionList
	 FOREIGN KEY (ParentId)
	REFERENCES `DistributionList` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `DistributionListMember` ADD KEY (`DistributionListId`);
ALTER TABLE `DistributionListMember` ADD CONSTRAINT DistributionList_DistributionListMembers
	 FOREIGN KEY (DistributionListId)
	REFERENCES `DistributionList` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `DistributionListSelection` ADD KEY (`DistributionListId`);
ALTER TABLE `DistributionListSelection` ADD CONSTRAINT DistributionListSelection_DistributionList
	 FOREIGN KEY (DistributionListId)
	REFERENCES `DistributionList` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `DistributionList` ADD KEY (`MeetingId`);
ALTER TABLE `DistributionList` ADD CONSTRAINT DistributionList_Meeting
	 FOREIGN KEY (MeetingId)
	REFERENCES `Product` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `DistributionListMember` ADD KEY (`EmailAddressToSentId`);
ALTER TABLE `DistributionListMember` ADD CONSTRAINT DistributionListMember_EmailAddressToSend
	 FOREIGN KEY (EmailAddressToSentId)
	REFERENCES `Address` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `DistributionListMember` ADD KEY (`EmailCustomAddressId`);
ALTER TABLE `DistributionListMember` ADD CONSTRAINT DistributionListMember_EmailCustomAddress
	 FOREIGN KEY (EmailCustomAddressId)
	REFERENCES `Address` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `DistributionListMember` ADD KEY (`MailingAddressToSentId`);
ALTER TABLE `DistributionListMember` ADD CONSTRAINT DistributionListMember_MailingAddressToSend
	 FOREIGN KEY (MailingAddressToSentId)
	REFERENCES `Address` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `DistributionListMember` ADD KEY (`MailingCustomAddressId`);
ALTER TABLE `DistributionListMember` ADD CONSTRAINT DistributionListMember_MailingCustomAddress
	 FOREIGN KEY (MailingCustomAddressId)
	REFERENCES `Address` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `DistributionListMember` ADD KEY (`PartyId`);
ALTER TABLE `DistributionListMember` ADD CONSTRAINT DistributionListMember_Party
	 FOREIGN KEY (PartyId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `Address` ADD KEY (`PartyId`);
ALTER TABLE `Address` ADD CONSTRAINT Address_Party
	 FOREIGN KEY (PartyId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `PartyAdministration` ADD CONSTRAINT Party_Administrations_Source
	 FOREIGN KEY (PartyId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `PartyAdministration` ADD CONSTRAINT Party_Administrations_Target
	 FOREIGN KEY (AdministrationId)
	REFERENCES `Administration` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `PartyFlexObject` ADD CONSTRAINT Party_FlexObjects_Source
	 FOREIGN KEY (PartyId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `PartyFlexObject` ADD CONSTRAINT Party_FlexObjects_Target
	 FOREIGN KEY (FlexObjectId)
	REFERENCES `FlexObject` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ExternalSyncStatus` ADD KEY (`ExternalSystemId`);
ALTER TABLE `ExternalSyncStatus` ADD CONSTRAINT ExternalSyncStatus_ExternalSystem
	 FOREIGN KEY (ExternalSystemId)
	REFERENCES `ExternalSystem` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ExternalSyncStatus` ADD KEY (`InvoiceId`);
ALTER TABLE `ExternalSyncStatus` ADD CONSTRAINT ExternalSyncStatus_Invoice
	 FOREIGN KEY (InvoiceId)
	REFERENCES `Invoice` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `ExternalSyncStatus` ADD KEY (`PartyId`);
ALTER TABLE `ExternalSyncStatus` ADD CONSTRAINT ExternalSyncStatus_Party
	 FOREIGN KEY (PartyId)
	REFERENCES `Party` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `WelreroPartField` ADD KEY (`WelreroPartDefinitionId`);
ALTER TABLE `WelreroPartField` ADD CONSTRAINT WelreroPartField_Definition
	 FOREIGN KEY (WelreroPartDefinitionId)
	REFERENCES `WelreroPartDefinition` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `PageDefinition` ADD KEY (`ParentId`);
ALTER TABLE `PageDefinition` ADD CONSTRAINT PageDefinition_Children
	 FOREIGN KEY (ParentId)
	REFERENCES `PageDefinition` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `UserPageAuthorization` ADD KEY (`PageDefinitionId`);
ALTER TABLE `UserPageAuthorization` ADD CONSTRAINT PageDefinition_UserPageAuthorizations
	 FOREIGN KEY (PageDefinitionId)
	REFERENCES `PageDefinition` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

ALTER TABLE `UserPageAuthorization` ADD KEY (`SubsetDefinitionId`);
ALTER TABLE `UserPageAuthorization` ADD CONSTRAINT UserPageAuthorization_SubsetDefinition
	 FOREIGN KEY (SubsetDefinitionId)
	REFERENCES `SubsetDefinition` (Id)
 ON DELETE NO ACTION ON UPDATE NO ACTION;

-- Named by the part's own SQL only.

-- MailingDetailHelpers.SendMail writes its steps here.
CREATE TABLE `tbl_log`(
	`Id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
	`omschrijving` longtext);

-- The characteristic definitions that apply to parties of a type (HelperMethods.GetCharacteristicDefinitions).
CREATE TABLE `PartyCharacteristic`(
	`Id` CHAR(36) BINARY NOT NULL PRIMARY KEY,
	`PartyCharacteristicType` longtext,
	CONSTRAINT PartyCharacteristic_CharacteristicDefinition FOREIGN KEY (Id) REFERENCES CharacteristicDefinition (Id));

-- The characteristic definitions that apply to flex objects of a type.
CREATE TABLE `FlexObjectTypeCharacteristic`(
	`Id` CHAR(36) BINARY NOT NULL PRIMARY KEY,
	`FlexObjectTypeId` CHAR(36) BINARY NOT NULL,
	CONSTRAINT FlexObjectTypeCharacteristic_CharacteristicDefinition FOREIGN KEY (Id) REFERENCES CharacteristicDefinition (Id),
	CONSTRAINT FlexObjectTypeCharacteristic_FlexObjectType FOREIGN KEY (FlexObjectTypeId) REFERENCES FlexObjectType (Id));

-- SQL Server's getdate(), called as is by the part's SQL.
CREATE FUNCTION getdate() RETURNS datetime NOT DETERMINISTIC RETURN NOW();

-- The profiles that SQLFunctionHelper.GetViewByFunction reads as dbo.{kind}Profile(@id, @supplierName):
-- the object's own row as a JSON object (its properties, not its image or password); a person's
-- also holds the id that the external supplier named by supplierName knows it by.
CREATE FUNCTION personProfile(objectId CHAR(36), supplierName longtext) RETURNS longtext READS SQL DATA
RETURN (SELECT JSON_OBJECT(
	'Id', o.`Id`, 'StartDate', o.`StartDate`, 'EndDate', o.`EndDate`, 'FlexElements', o.`FlexElements`,
	'Number', o.`Number`, 'ExternalId', o.`ExternalId`, 'SecurityDescriptor', o.`SecurityDescriptor`,
	'SecurityIdentifier', o.`SecurityIdentifier`, 'UserId', o.`UserId`, 'Description', o.`Description`,
	'BankAccountNumber', o.`BankAccountNumber`, 'CreatedById', o.`CreatedById`,
	'ModifiedById', o.`ModifiedById`, 'CreatedOn', o.`CreatedOn`, 'LastModifiedOn', o.`LastModifiedOn`,
	'ObjectName', o.`ObjectName`, 'BlockMailing', o.`BlockMailing`, 'Type', o.`Type`,
	'TariffGroupId', o.`TariffGroupId`, 'SortName', o.`SortName`,
	'PartyVerifierId', o.`PartyVerifierId`, 'IBAN', o.`IBAN`, 'BIC', o.`BIC`,
	'AnonymousCreated', o.`AnonymousCreated`, 'SwiftCode', o.`SwiftCode`,
	'AuthorizationAttribute', o.`AuthorizationAttribute`, 'AuthorizationType', o.`AuthorizationType`,
	'SepaStartDate', o.`SepaStartDate`, 'InvoiceEmailAddress', o.`InvoiceEmailAddress`,
	'UpdatedOn', o.`UpdatedOn`, 'UpdatedById', o.`UpdatedById`, 'Gender', o.`Gender`,
	'FinancialStatus', o.`FinancialStatus1`, 'BirthDate', o.`BirthDate`, 'Surname', o.`Surname`,
	'SurnamePrefix', o.`SurnamePrefix`, 'FirstName', o.`FirstName`, 'Initials', o.`Initials`,
	'Names', o.`Names`, 'BirthName', o.`BirthName`, 'BirthNamePrefix', o.`BirthNamePrefix`,
	'PrefixTitles', o.`PrefixTitles`, 'SuffixTitles', o.`SuffixTitles`,
	'SupplierExternalId', (SELECT s.ExternalId FROM ExternalSupplierParty s JOIN ExternalSupplier e ON e.Id = s.ExternalSupplierId
		WHERE s.PartyId = o.Id AND e.Name = supplierName LIMIT 1))
	FROM `Party` o WHERE o.Id = objectId);

CREATE FUNCTION organizationProfile(objectId CHAR(36), supplierName longtext) RETURNS longtext READS SQL DATA
RETURN (SELECT JSON_OBJECT(
	'Id', o.`Id`, 'StartDate', o.`StartDate`, 'EndDate', o.`EndDate`, 'FlexElements', o.`FlexElements`,
	'Number', o.`Number`, 'ExternalId', o.`ExternalId`, 'SecurityDescriptor', o.`SecurityDescriptor`,
	'SecurityIdentifier', o.`SecurityIdentifier`, 'UserId', o.`UserId`, 'Description', o.`Description`,
	'BankAccountNumber', o.`BankAccountNumber`, 'CreatedById', o.`CreatedById`,
	'ModifiedById', o.`ModifiedById`, 'CreatedOn', o.`CreatedOn`, 'LastModifiedOn', o.`LastModifiedOn`,
	'ObjectName', o.`ObjectName`, 'BlockMailing', o.`BlockMailing`, 'Type', o.`Type`,
	'TariffGroupId', o.`TariffGroupId`, 'SortName', o.`SortName`,
	'PartyVerifierId', o.`PartyVerifierId`, 'IBAN', o.`IBAN`, 'BIC', o.`BIC`,
	'AnonymousCreated', o.`AnonymousCreated`, 'SwiftCode', o.`SwiftCode`,
	'AuthorizationAttribute', o.`AuthorizationAttribute`, 'AuthorizationType', o.`AuthorizationType`,
	'SepaStartDate', o.`SepaStartDate`, 'InvoiceEmailAddress', o.`InvoiceEmailAddress`,
	'UpdatedOn', o.`UpdatedOn`, 'UpdatedById', o.`UpdatedById`, 'Name', o.`Name`,
	'FormalName', o.`FormalName`, 'FinancialStatus', o.`FinancialStatus`,
	'ChamberOfCommerceNumber', o.`ChamberOfCommerceNumber`, 'VatNumber', o.`VatNumber`,
	'Keywords', o.`Keywords`,
	'EstablishmentChamberOfCommerceNumber', o.`EstablishmentChamberOfCommerceNumber`,
	'SortName1', o.`SortName1`)
	FROM `Party` o WHERE o.Id = objectId);

CREATE FUNCTION groupProfile(objectId CHAR(36), supplierName longtext) RETURNS longtext READS SQL DATA
RETURN (SELECT JSON_OBJECT(
	'Id', o.`Id`, 'StartDate', o.`StartDate`, 'EndDate', o.`EndDate`, 'FlexElements', o.`FlexElements`,
	'Number', o.`Number`, 'ExternalId', o.`ExternalId`, 'SecurityDescriptor', o.`SecurityDescriptor`,
	'SecurityIdentifier', o.`SecurityIdentifier`, 'UserId', o.`UserId`, 'Description', o.`Description`,
	'BankAccountNumber', o.`BankAccountNumber`, 'CreatedById', o.`CreatedById`,
	'ModifiedById', o.`ModifiedById`, 'CreatedOn', o.`CreatedOn`, 'LastModifiedOn', o.`LastModifiedOn`,
	'ObjectName', o.`ObjectName`, 'BlockMailing', o.`BlockMailing`, 'Type', o.`Type`,
	'TariffGroupId', o.`TariffGroupId`, 'SortName', o.`SortName`,
	'PartyVerifierId', o.`PartyVerifierId`, 'IBAN', o.`IBAN`, 'BIC', o.`BIC`,
	'AnonymousCreated', o.`AnonymousCreated`, 'SwiftCode', o.`SwiftCode`,
	'AuthorizationAttribute', o.`AuthorizationAttribute`, 'AuthorizationType', o.`AuthorizationType`,
	'SepaStartDate', o.`SepaStartDate`, 'InvoiceEmailAddress', o.`InvoiceEmailAddress`,
	'UpdatedOn', o.`UpdatedOn`, 'UpdatedById', o.`UpdatedById`, 'Name', o.`Name1`,
	'Targets', o.`Targets`, 'NotifyMembers', o.`NotifyMembers`, 'TeamEnabled', o.`TeamEnabled`,
	'TeamId', o.`TeamId`, 'TeamLink', o.`TeamLink`, 'TeamName', o.`TeamName`)
	FROM `Party` o WHERE o.Id = objectId);

CREATE FUNCTION meetingProfile(objectId CHAR(36), supplierName longtext) RETURNS longtext READS SQL DATA
RETURN (SELECT JSON_OBJECT(
	'Id', o.`Id`, 'Name', o.`Name`, 'ProductCategoryId', o.`ProductCategoryId`,
	'FlexElements', o.`FlexElements`, 'ExternalId', o.`ExternalId`,
	'AdministrationId', o.`AdministrationId`, 'Description', o.`Description`,
	'StartDate', o.`StartDate`, 'EndDate', o.`EndDate`, 'CreatedById', o.`CreatedById`,
	'CreatedOn', o.`CreatedOn`, 'ModifiedById', o.`ModifiedById`, 'LastModifiedOn', o.`LastModifiedOn`,
	'InvoiceDescription', o.`InvoiceDescription`, 'LedgerAccountId', o.`LedgerAccountId`,
	'CostCenterId', o.`CostCenterId`, 'CostCarrierId', o.`CostCarrierId`, 'VatCodeId', o.`VatCodeId`,
	'TariffTableId', o.`TariffTableId`, 'ProjectCodeId', o.`ProjectCodeId`,
	'DefaultContractTypeId', o.`DefaultContractTypeId`, 'DefaultRoleId', o.`DefaultRoleId`,
	'AllowAttachments', o.`AllowAttachments`, 'AttachmentUse', o.`AttachmentUse`,
	'ShortName', o.`ShortName`, 'OrganizationId', o.`OrganizationId`, 'MultiProduct', o.`MultiProduct`,
	'RelationType', o.`RelationType`, 'NumberAssignment', o.`NumberAssignment`,
	'Availability', o.`Availability`, 'OrganizationAllocation', o.`OrganizationAllocation`,
	'DependantProductType', o.`DependantProductType`,
	'InvoiceDescriptionEntrance', o.`InvoiceDescriptionEntrance`,
	'InvoiceExplanation', o.`InvoiceExplanation`, 'TimeProportion', o.`TimeProportion`,
	'Number', o.`Number`, 'NextContractDetailNumber', o.`NextContractDetailNumber`,
	'UpdatedOn', o.`UpdatedOn`, 'UpdatedById', o.`UpdatedById`,
	'CalendarNameGraphical', o.`CalendarNameGraphical`, 'CalendarNameList', o.`CalendarNameList`,
	'Date', o.`Date`, 'NumberOfDays', o.`NumberOfDays`, 'StartTime', o.`StartTime`,
	'EndDateRegistration', o.`EndDateRegistration`, 'EndTime', o.`EndTime`,
	'StartDateRegistration', o.`StartDateRegistration`, 'LatestSignOutDate', o.`LatestSignOutDate`,
	'ExternalRemarks', o.`ExternalRemarks`, 'InternalRemarks', o.`InternalRemarks`,
	'IntroduceeAllowed', o.`IntroduceeAllowed`, 'MaximumParticipants', o.`MaximumParticipants`,
	'MaximumNumberOfIntroducees', o.`MaximumNumberOfIntroducees`,
	'SubstitutionAllowed', o.`SubstitutionAllowed`, 'Portal', o.`Portal`,
	'RouteDescription', o.`RouteDescription`, 'Programme', o.`Programme`, 'Status', o.`Status`,
	'LocationString', o.`LocationString`, 'LocationPartyId', o.`LocationPartyId`,
	'OrganizingPartyId', o.`OrganizingPartyId`, 'DossierId', o.`DossierId`, 'ParentId', o.`ParentId`,
	'DistributionListId', o.`DistributionListId`, 'CalendarVisibility', o.`CalendarVisibility`,
	'ShowOnParticipationList', o.`ShowOnParticipationList`, 'ConfirmationMail', o.`ConfirmationMail`,
	'EndDateMeeting', o.`EndDateMeeting`, 'IsMeetingBase', o.`IsMeetingBase`,
	'MinimumParticipants', o.`MinimumParticipants`, 'ParticipationMode', o.`ParticipationMode`,
	'ShowCosts', o.`ShowCosts`, 'VariantEmailAddress', o.`VariantEmailAddress`, 'Type', o.`Type`,
	'QueueKind', o.`QueueKind`, 'Locked', o.`Locked`, 'GroupId', o.`GroupId`,
	'ShowInGroupPortal', o.`ShowInGroupPortal`)
	FROM `Product` o WHERE o.Id = objectId);

CREATE FUNCTION membershipProfile(objectId CHAR(36), supplierName longtext) RETURNS longtext READS SQL DATA
RETURN (SELECT JSON_OBJECT(
	'Id', o.`Id`, 'ContractId', o.`ContractId`, 'MailAddressId', o.`MailAddressId`,
	'ReceiverId', o.`ReceiverId`, 'StartDate', o.`StartDate`, 'EndDate', o.`EndDate`,
	'RegistrationDate', o.`RegistrationDate`, 'SignoutDate', o.`SignoutDate`,
	'ExternalId', o.`ExternalId`, 'ContactPartyId', o.`ContactPartyId`,
	'ReasonSignoutId', o.`ReasonSignoutId`, 'ReasonRegistrationId', o.`ReasonRegistrationId`,
	'Description', o.`Description`, 'CreatedById', o.`CreatedById`, 'CreatedOn', o.`CreatedOn`,
	'ModifiedById', o.`ModifiedById`, 'LastModifiedOn', o.`LastModifiedOn`,
	'ManualTariffGroupId', o.`ManualTariffGroupId`,
	'CalculatedTariffGroupId', o.`CalculatedTariffGroupId`, 'ReferenceCode', o.`ReferenceCode`,
	'DepartmentId', o.`DepartmentId`, 'ObjectName', o.`ObjectName`,
	'InvoiceDescription', o.`InvoiceDescription`, 'Type', o.`Type`, 'Number', o.`Number`,
	'InvoiceExplanation', o.`InvoiceExplanation`, 'UpdatedOn', o.`UpdatedOn`,
	'UpdatedById', o.`UpdatedById`, 'MembershipTypeId', o.`MembershipTypeId`, 'StatusId', o.`StatusId`)
	FROM `ContractDetail` o WHERE o.Id = objectId);
