/*
 * Configures one kind of mailing for an optional administration: sender and BCC addresses, subject
 * and text, a SqlView string, and a case kind and type. ToString labels it by MailingCaseType.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    using System;
    using Extensions;

    [IgnoreInCodeCoverage]
    public partial class MailingDetail : BaseEntity, IBusinessObject, IAdministrationHolder
    {
        public System.Guid Id { get; set; }
        /// <summary>
        /// AdministrationId is nullable, so a mailing detail may belong to no administration.
        /// </summary>
        public Guid? AdministrationId { get; set; }
        public string MailingCaseKind { get; set; }
        public string MailingCaseType { get; set; }
        public string SenderAddress { get; set; }
        public string SqlView { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public string CreatedById { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedById { get; set; }
        public System.DateTime LastModifiedOn { get; set; }
        public string Description { get; set; }
        public string BccAddress { get; set; }

        public virtual Administration Administration { get; set; }

        /// <summary>
        /// Uses MailingCaseType when it is not null or empty; otherwise it uses object's ToString,
        /// because BaseEntity does not override it, which gives the runtime type name.
        /// </summary>
        public override string ToString()
        {
            string result;

            if (!string.IsNullOrEmpty(this.MailingCaseType))
            {
                result = this.MailingCaseType;
            }
            else
            {
                result = base.ToString();
            }

            return result;
        }
    }
}
