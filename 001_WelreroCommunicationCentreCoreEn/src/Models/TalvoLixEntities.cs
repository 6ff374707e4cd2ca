/*
 * Entity Framework 6 database-first context that exposes the application's tables as DbSet
 * properties and builds connections from configuration. Both constructors set a 180-second command
 * timeout: one uses the TalvoLixEntities config entry by name, and the other takes a name or
 * connection string from the caller. OnModelCreating refuses code-first model building, so the
 * model must come from the EDMX metadata named in the connection string. GetSqlConnection is a
 * separate static helper that assembles an EntityConnection from a different config entry without
 * creating a context.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Diagnostics.CodeAnalysis;
using System.Configuration;
using Welrero.CommunicationCentre.Core.EntityCore;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [ExcludeFromCodeCoverage]
    public partial class TalvoLixEntities : DbContext
    {
        /// <summary>
        /// The name= form makes EF look up the TalvoLixEntities entry in the config file and throw
        /// if it is absent, rather than treating the text as a database name.
        /// </summary>
        public TalvoLixEntities()
            : base("name=TalvoLixEntities")
        {
            // CommandTimeout is in seconds, so 180 lets a query run three minutes before the
            // provider aborts it, overriding the provider default.
            this.Database.CommandTimeout = 180;
        }

        /// <summary>
        /// Runs only when EF would build the model from code. Throwing here makes a connection
        /// string without EDMX metadata fail at once instead of producing an inferred model.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }

        /// <summary>
        /// Each DbSet is virtual, so a derived class or a mocking library can replace it. Some
        /// names are singular and some plural, and callers use them as they stand.
        /// </summary>
        public virtual DbSet<Party> Party { get; set; }
        public virtual DbSet<Administration> Administration { get; set; }
        public virtual DbSet<CharacteristicChoiceDefinition> CharacteristicChoiceDefinition { get; set; }
        public virtual DbSet<CharacteristicDefinition> CharacteristicDefinition { get; set; }
        public virtual DbSet<CharacteristicGroup> CharacteristicGroup { get; set; }
        public virtual DbSet<CharacteristicValue> CharacteristicValue { get; set; }
        public virtual DbSet<Address> Address { get; set; }
        public virtual DbSet<AddressType> AddressType { get; set; }
        public virtual DbSet<Role> Role { get; set; }
        public virtual DbSet<ExternalSupplier> ExternalSuppliers { get; set; }
        public virtual DbSet<ExternalSupplierParty> ExternalSupplierParties { get; set; }
        public virtual DbSet<Predicate> Predicates { get; set; }
        public virtual DbSet<Contract> Contracts { get; set; }
        public virtual DbSet<ContractDetail> ContractDetails { get; set; }
        public virtual DbSet<Product> Products { get; set; }
        public virtual DbSet<Inventory> Inventories { get; set; }
        public virtual DbSet<TariffGroup> TariffGroups { get; set; }
        public virtual DbSet<TariffRule> TariffRules { get; set; }
        public virtual DbSet<TariffTable> TariffTables { get; set; }
        public virtual DbSet<PurchaseOrder> PurchaseOrders { get; set; }
        public virtual DbSet<WarehouseInventory> WarehouseInventories { get; set; }
        public virtual DbSet<ContractType> ContractTypes { get; set; }
        public virtual DbSet<Invoice> Invoices { get; set; }
        public virtual DbSet<InvoiceDetail> InvoiceDetail { get; set; }
        public virtual DbSet<BusinessObjectClassification> BusinessObjectClassification { get; set; }
        public virtual DbSet<Classification> Classification { get; set; }
        public virtual DbSet<FlexObject> FlexObject { get; set; }
        public virtual DbSet<FlexObjectType> FlexObjectType { get; set; }
        public virtual DbSet<Department> Department { get; set; }
        public virtual DbSet<ApplicationSetting> ApplicationSettings { get; set; }
        public virtual DbSet<ExternalSyncStatus> ExternalSyncStatuses { get; set; }
        public virtual DbSet<ExternalSystem> ExternalSystems { get; set; }
        public virtual DbSet<LogMutation> LogMutations { get; set; }
        public virtual DbSet<PartyVerifier> PartyVerifiers { get; set; }
        public virtual DbSet<MailingDetail> MailingDetails { get; set; }
        public virtual DbSet<WelreroPartDefinition> WelreroPartDefinitions { get; set; }
        public virtual DbSet<WelreroPartField> WelreroPartFields { get; set; }
        public virtual DbSet<Distribution> Distributions { get; set; }
        public virtual DbSet<DistributionDetail> DistributionDetails { get; set; }
        public virtual DbSet<DistributionList> DistributionLists { get; set; }
        public virtual DbSet<DistributionListMember> DistributionListMembers { get; set; }
        public virtual DbSet<DistributionListRelation> DistributionListRelations { get; set; }
        public virtual DbSet<DistributionListSelection> DistributionListSelections { get; set; }
        public virtual DbSet<ApplicationSettingGroup> ApplicationSettingGroups { get; set; }
        public virtual DbSet<Image> Images { get; set; }
        public virtual DbSet<MemberBenefitAction> MemberBenefitActions { get; set; }
        public virtual DbSet<MemberBenefitRecord> MemberBenefitRecords { get; set; }
        public virtual DbSet<ProductCategory> ProductCategories { get; set; }
        public virtual DbSet<Message> Messages { get; set; }
        public virtual DbSet<MessageType> MessageTypes { get; set; }
        public virtual DbSet<Document> Documents { get; set; }
        public virtual DbSet<AssessmentPeriod> AssessmentPeriods { get; set; }
        public virtual DbSet<Reason> Reasons { get; set; }
        public virtual DbSet<Status> Status { get; set; }
        public virtual DbSet<StatusReason> StatusReasons { get; set; }
        public virtual DbSet<SubsetDefinition> SubsetDefinitions { get; set; }
        public virtual DbSet<UserPageAuthorization> UserPageAuthorizations { get; set; }
        public virtual DbSet<PageDefinition> PageDefinitions { get; set; }
        public virtual DbSet<Dossier> Dossiers { get; set; }
        public virtual DbSet<AssignedStatus> AssignedStatus { get; set; }

        // Constructor taking an explicit connection string instead of the one from the config file
        public TalvoLixEntities(string overrideConnectionString) : base(overrideConnectionString)
        {
            // Kept equal to the parameterless constructor's timeout, so a change in one must be
            // repeated here.
            this.Database.CommandTimeout = 180;
        }

        /// <summary>
        /// Returns an unopened EntityConnection that the caller owns and must dispose. It is built
        /// from the Welrero.CommunicationCentre.Settings.Database config entry, not the
        /// TalvoLixEntities entry the constructors use.
        /// </summary>
        public static System.Data.Common.DbConnection GetSqlConnection()
        {
            System.Data.Entity.Core.EntityClient.EntityConnectionStringBuilder entityBuilder = new System.Data.Entity.Core.EntityClient.EntityConnectionStringBuilder();

            //Obtain the connectionstring from the web.config, skipping the 'metadata' parameters
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["Welrero.CommunicationCentre.Settings.Database"];
            // If the config entry is missing, settings is null and this line throws
            // NullReferenceException.
            entityBuilder.Provider = settings.ProviderName;
            entityBuilder.ProviderConnectionString = settings.ConnectionString;
            entityBuilder.Metadata = @"res://*/Models.TestModel.csdl|res://*/Models.TestModel.ssdl|res://*/Models.TestModel.msl";
            // ToString yields the combined metadata, provider and provider connection string that
            // EntityConnection parses.
            return new System.Data.Entity.Core.EntityClient.EntityConnection(entityBuilder.ToString());
        }

        /// <summary>
        /// These sets are declared after the helper but belong to the same model as those above.
        /// </summary>
        public virtual DbSet<Employee> Employees { get; set; }
        public virtual DbSet<Group> Groups { get; set; }
        public virtual DbSet<GroupMembership> GroupMemberships { get; set; }
        public virtual DbSet<Organization> Organizations { get; set; }
        public virtual DbSet<Participant> Participants { get; set; }
        public virtual DbSet<Person> Persons { get; set; }
        public virtual DbSet<Meeting> Meetings { get; set; }
        public virtual DbSet<ShopProduct> ShopProducts { get; set; }
        public virtual DbSet<MembershipType> MembershipTypes { get; set; }
        /// <summary>
        /// Registers and RegisterSubscriptions query the Register and RegisterSubscription subtypes
        /// directly, while Products and ContractDetails above expose their base types.
        /// </summary>
        public virtual DbSet<Register> Registers { get; set; }
        public virtual DbSet<Membership> Memberships { get; set; }
        public virtual DbSet<RegisterSubscription> RegisterSubscriptions { get; set; }
        public virtual DbSet<ShopOrderDetail> ShopOrderDetails { get; set; }
    }
}
