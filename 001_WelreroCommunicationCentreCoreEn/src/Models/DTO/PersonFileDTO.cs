/*
 * Ties a folder path to a person; both are public fields, which Newtonsoft serializes like
 * properties.
 */
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class PersonFileDTO : BusinessObjectDTO
    {
        public System.Guid PersonId;

        public string FolderPath;
    }
}
