using System;
using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    /// <summary>
    /// This class represents the Department class
    /// </summary>
    public class Department
    {

        ///<summary>   
        /// pk
        ///</summary>
        public Guid Id { get; set; }

        public Nullable<Guid> OrganizationId { get; set; }

        ///<summary>   
        /// Default display
        ///</summary>
        public string Name { get; set; }

        public string ExternalId { get; set; }

        ///<summary>   
        /// FK details for ContractDetail -> Department
        ///</summary>
        public virtual ICollection<ContractDetail> ContractDetail { get; set; }

        ///<summary>   
        /// FK details for Employee -> Department
        ///</summary>
        public virtual ICollection<Employee> Employee { get; set; }

        ///<summary>   
        /// Property representing the FK pair
        ///</summary>
        public virtual Organization Organization { get; set; }

        public virtual Party Party { get; set; }

        ///<summary>   
        /// FK details for Message -> Department
        ///</summary>
        public virtual ICollection<Message> Messages { get; set; }

        /// <summary>
        /// Initializes a new instance of the Department class
        /// </summary>
        public Department()
        {
            this.ContractDetail = new HashSet<ContractDetail>();
            this.Employee = new HashSet<Employee>();
            Messages = new HashSet<Message>();
        }
    }
}
