/*
 * Represents an administration: the owner that groups roles, parties, products, tariffs, contract
 * types, invoices, classifications, settings, distribution and mailing data, messages, reasons and
 * statuses. It also holds its invoice layout, currency, dossier URLs and financial software links.
 * The constructor fills each of the seventeen collection navigations with an empty HashSet, so a
 * new instance can gather children before it is saved. FinancialSoftware, the only single-valued
 * navigation, stays null until it is set or loaded. DBSettingsProvider reads IsDefault to choose
 * the administration for a setting it seeds.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public class Administration : BaseEntity, ITransientBusinessObject, IBusinessObject
    {
        public Administration()
        {
            this.Roles = new HashSet<Role>();
            this.Parties = new HashSet<Party>();
            this.Products = new HashSet<Product>();
            this.TariffGroups = new HashSet<TariffGroup>();
            this.TariffTables = new HashSet<TariffTable>();
            this.ContractTypes = new HashSet<ContractType>();
            this.Invoices = new HashSet<Invoice>();
            this.Classifications = new HashSet<Classification>();
            this.ApplicationSettings = new HashSet<ApplicationSetting>();
            this.DistributionDetails = new HashSet<DistributionDetail>();
            this.DistributionLists = new HashSet<DistributionList>();
            this.MailingDetails = new HashSet<MailingDetail>();
            this.ProductCategories = new HashSet<ProductCategory>();
            this.Messages = new HashSet<Message>();
            this.MessageTypes = new HashSet<MessageType>();
            this.Reasons = new HashSet<Reason>();
            this.Status = new HashSet<Status>();
        }
    
        public System.Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// DBSettingsProvider picks an administration by this flag. Through a logged-on person it
        /// uses Single, so that person must have exactly one administration with IsDefault true or
        /// the lookup throws. Without a user it takes any matching row through FirstOrDefault.
        /// </summary>
        public bool IsDefault { get; set; }
        public string ExternalId { get; set; }
        public string DefaultRelationDossierWebUrl { get; set; }
        public string DefaultSubjectDossierWebUrl { get; set; }
        public string SortName { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// This class only stores the number and nothing in it assigns or advances it. Null means
        /// no number is set.
        /// </summary>
        public Nullable<int> NextInvoiceNumber { get; set; }
        public Nullable<System.Guid> ExternalSystemId { get; set; }
        public Nullable<System.Guid> DefaultVatCodeId { get; set; }
        public Nullable<int> CodeFinancialSoftware { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        /// <summary>
        /// StartDate and EndDate are nullable, so a null leaves that end of the period unset.
        /// </summary>
        public Nullable<System.DateTime> StartDate { get; set; }
        public Nullable<System.DateTime> EndDate { get; set; }
        public Nullable<System.Guid> CustomerParametersId { get; set; }
        public string InvoiceReportUrl { get; set; }
        public string InvoiceReportLogoUrl { get; set; }
        public string InvoiceReportLogoLocation { get; set; }
        public string InvoiceReportAddressblockLocation { get; set; }
        public string InvoiceHeader { get; set; }
        public string InvoiceSubHeader { get; set; }
        public string InvoiceFooter { get; set; }
        public string CreditInvoiceFooter { get; set; }
        public string SenderAddress { get; set; }
        public string JournalCode { get; set; }
        public string DossierTemplate { get; set; }
        public string OrganizationDossierUse { get; set; }
        public string PersonDossierUse { get; set; }
        public string EmployeeDossierUse { get; set; }
        public string GroupDossierUse { get; set; }
        /// <summary>
        /// Raw image bytes, null when no image is stored.
        /// </summary>
        public byte[] Image { get; set; }
        public Nullable<int> ScoreThreshold { get; set; }
        public string FromAddress { get; set; }
        public Nullable<System.Guid> FinancialSoftwareId { get; set; }
        public string InternalGroupDossierWebUrl { get; set; }

        public virtual ICollection<Role> Roles { get; set; }
        public virtual ICollection<Party> Parties { get; set; }
        public virtual ICollection<Product> Products { get; set; }
        public virtual ICollection<TariffGroup> TariffGroups { get; set; }
        public virtual ICollection<TariffTable> TariffTables { get; set; }
        public virtual ICollection<ContractType> ContractTypes { get; set; }
        public virtual ICollection<Invoice> Invoices { get; set; }
        public virtual ICollection<Classification> Classifications { get; set; }
        public virtual ICollection<ApplicationSetting> ApplicationSettings { get; set; }
        /// <summary>
        /// The only reference navigation in this class, so the constructor leaves it null.
        /// </summary>
        public virtual ExternalSystem FinancialSoftware { get; set; }
        public virtual ICollection<DistributionDetail> DistributionDetails { get; set; }
        public virtual ICollection<DistributionList> DistributionLists { get; set; }
        public virtual ICollection<MailingDetail> MailingDetails { get; set; }
        public virtual ICollection<ProductCategory> ProductCategories { get; set; }
        public virtual ICollection<Message> Messages { get; set; }
        public virtual ICollection<MessageType> MessageTypes { get; set; }
        public virtual ICollection<Reason> Reasons { get; set; }
        public virtual ICollection<Status> Status { get; set; }

        /// <summary>
        /// Shows Name, or BaseEntity's ToString when Name is null or empty.
        /// </summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? base.ToString() : Name;
        }
    }
}
