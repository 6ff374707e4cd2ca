/*
 * Holds one address of a party as XML text in AddressElements, with its AddressType, optional
 * coordinates and priority, and the contracts and distribution list members that refer to it. The
 * constructor starts every collection navigation as an empty HashSet, so callers can add to them
 * without null checks. ToString turns the XML into display text only once AddressType has been
 * loaded.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    public class Address : BaseEntity, IBusinessObject
    { 
        public Address()
        {
            this.InvoiceAddressContracts = new HashSet<Contract>();
            this.InvoiceEmailAddressContracts = new HashSet<Contract>();
            this.MailAddressContractDetails = new HashSet<ContractDetail>();
            this.DistributionListMembers = new HashSet<DistributionListMember>();
        }
        public System.Guid Id { get; set; }
        public System.Guid AddressTypeId { get; set; }
        public Nullable<System.Guid> AddressDefinitionId { get; set; }
        public System.Guid PartyId { get; set; }
        /// <summary>
        /// ToString parses this text with XmlDocument.LoadXml whenever AddressType is set, so in
        /// that case it must hold well-formed XML.
        /// </summary>
        public string AddressElements { get; set; }
        public Nullable<int> Priority { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
        public string ObjectName { get; set; }
    
       public virtual AddressType AddressType { get; set; }
        public virtual Party Party { get; set; }
        public virtual ICollection<Contract> InvoiceAddressContracts { get; set; }
        public virtual ICollection<Contract> InvoiceEmailAddressContracts { get; set; }
        public virtual ICollection<ContractDetail> MailAddressContractDetails { get; set; }
        public virtual ICollection<DistributionListMember> DistributionListMembers { get; set; }

        public override string ToString()
        {
            string ret = "-";
            // With no loaded AddressType the result stays "-" and AddressElements is never parsed.
            // Otherwise the type's Name and the parsed document both go to
            // AddressExtensions.FormatAddress.
            if (this.AddressType != null)
            {
                var xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.LoadXml(this.AddressElements);

                ret = AddressExtensions.FormatAddress(this.AddressType.Name, xmlDoc);
            }

            return ret;
        }
    } 
}
