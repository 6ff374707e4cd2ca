/*
 * Carries a password with the person id and user id it belongs to. It does not derive from
 * BusinessObjectDTO.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class CredentialsDTO
    {
        /// <summary>
        /// A rendering hint for password input; the attribute does no validation.
        /// </summary>
        [DataType(DataType.Password)]
        public string Password { get; set; }

        public Guid PersonId { get; set; }

        public string UserId { get; set; }
    }
}
