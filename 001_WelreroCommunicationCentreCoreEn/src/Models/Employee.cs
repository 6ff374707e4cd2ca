/*
 * Holds an employee as a party that ties a person to an organization, with an optional role and
 * department, a function text and a default flag. It lists the contracts where the employee is
 * contact person, the shop products where it is contact person or manager, and its purchase
 * orders, all starting empty. Its display text joins the person, organization and role texts with
 * " - ".
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// This class represents a Employee
    /// </summary>
    [IgnoreInCodeCoverage]
    public class Employee:Party
    {
        public Employee() {
            ContactPersonContracts = new HashSet<Contract>();
            ContactPersonShopProducts = new HashSet<ShopProduct>();
            ManagerShopProducts = new HashSet<ShopProduct>();
            PurchaseOrders = new HashSet<PurchaseOrder>();
        }

        /// <summary>
        /// Chains to the parameterless constructor first so the collections exist. It sets the
        /// Role, Person and Organization references but not RoleId, PersonId or OrganizationId.
        /// </summary>
        public Employee(Guid id, Role role, Person person, Organization organization, string function, bool isDefault) : this()
        {
            this.Id = id;
            this.Role = role;
            this.Person = person;
            this.Organization = organization;
            this.Function = function;
            this.IsDefault = isDefault;
        }

        public Nullable<System.Guid> RoleId { get; set; }
        public System.Guid PersonId { get; set; }
        public System.Guid OrganizationId { get; set; }
        public Nullable<System.Guid> DepartmentId { get; set; }
        public string Function { get; set; }
        public string InternalAddress { get; set; }
        public string Remark { get; set; }
        public Nullable<System.Guid> TimeReportingEmployeeDetailsId { get; set; }
        public bool IsDefault { get; set; }
    
        public virtual Organization Organization { get; set; }
        public virtual Person Person { get; set; }
        public virtual Role Role { get; set; }
        public virtual ICollection<Contract> ContactPersonContracts { get; set; }
        public virtual ICollection<ShopProduct> ContactPersonShopProducts { get; set; }
        public virtual ICollection<ShopProduct> ManagerShopProducts { get; set; }
        public virtual ICollection<PurchaseOrder> PurchaseOrders { get; set; }
        public virtual Department Department { get; set; }

        /// <summary>
        /// Gets a displayable string for this employee
        /// </summary>
        /// <returns>Person name - Organization name - RoleName, else default to object.ToString()</returns>
        public override string ToString()
        {
            string displayName = "";

            if(this.Person != null)
            {
                displayName = displayName + this.Person.ToString() + " - ";
            }

            if(this.Organization != null && this.Organization != null)
            {
                displayName = displayName + this.Organization.ToString() + " - ";
            }

            if (this.Role != null)
            {
                displayName = displayName + this.Role.ToString() + " - ";
            }

            // Removes the last " - " separator. For example, with person "P", organization "O" and
            // no role, the text is "P - O - " (8 characters) and becomes "P - O". If the only
            // present part gives empty text, the string is " - " of length 3, which is kept as is.
            if (displayName.Length > 3)
            {
                displayName = displayName.Substring(0, displayName.Length - 3);
            }

            // The text is empty here only when Person, Organization and Role are all null, and
            // then the base class text is returned.
            if (string.IsNullOrEmpty(displayName))
            {
                return base.ToString();
            }
            else
            {
                return displayName;
            }
        }
    }
}
