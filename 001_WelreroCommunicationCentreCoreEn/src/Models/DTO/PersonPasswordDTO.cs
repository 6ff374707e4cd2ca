using System.ComponentModel.DataAnnotations;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
	/// <summary>
    /// DTO model for setting the password of a person <see cref="PersonPasswordDTO"/>
    /// </summary>
	public class PersonPasswordDTO  {
        
        /// <summary>
        /// Identifier of a person
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Password for a person
        /// </summary>
        [DataType(DataType.Password)]
        public string Password { get; set; }

        /// <summary>
        /// Repeated password for a person (to confirm the first password is OK)
        /// </summary>
        [DataType(DataType.Password)]
        public string RepeatPassword { get; set; }
	}
}
