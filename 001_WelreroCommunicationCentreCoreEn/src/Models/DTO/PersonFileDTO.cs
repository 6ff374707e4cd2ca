using System;
using Welrero.CommunicationCentre.Core.EntityCore.Models.ModelBase;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class PersonFileDTO : BusinessObjectDTO
    {
        public System.Guid PersonId;

        public string FolderPath;
    }
}
