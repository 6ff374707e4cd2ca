/*
 * Attaches a required Classification to a business object. Each possible target has its own
 * nullable key: party, dossier, project, customer parameters, education, product, message or flex
 * object. Only Party, FlexObject, Product and Message have navigation properties here, and the
 * other keys are plain Guids with no loadable object. The class does not limit how many target
 * keys are set.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [IgnoreInCodeCoverage]
    public class BusinessObjectClassification : BaseEntity
    {
        public string ExternalId { get; set; }
        public System.Guid ClassificationId { get; set; }
        public Nullable<System.Guid> PartyId { get; set; }
        public Nullable<System.Guid> DossierId { get; set; }
        public Nullable<System.Guid> ProjectId { get; set; }
        public Nullable<System.Guid> CustomerParametersId { get; set; }
        public Nullable<System.Guid> EducationId { get; set; }
        public Nullable<System.Guid> ProductId { get; set; }
        public Nullable<System.Guid> MessageId { get; set; }
        public System.Guid Id { get; set; }
        public Nullable<System.Guid> FlexObjectId { get; set; }

        public virtual Classification Classification { get; set; }
        public virtual Party Party { get; set; }
        public virtual FlexObject FlexObject { get; set; }
        public virtual Product Product { get; set; }
        public virtual Message Message { get; set; }
    }
}
