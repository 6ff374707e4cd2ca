/*
 * Mailing template settings: kind, type, sender, subject, text and an SqlView string. The mailing
 * is scoped to the administration held in Administration, and the class also implements
 * IAdministrationDTOHolder.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    [IgnoreInCodeCoverage]
    public class MailingDetailDTO : BusinessObjectDTO, IAdministrationDTOHolder
    {
        public string MailingCaseKind { get; set; }
        public string MailingCaseType { get; set; }
        public string SenderAddress { get; set; }
        public string SqlView { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
        public AdministrationDTO Administration { get; set; }
    }   
}
