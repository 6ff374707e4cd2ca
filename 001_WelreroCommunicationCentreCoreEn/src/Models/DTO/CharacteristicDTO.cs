using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
	/// <summary>
    /// Data transfer object for Characteristite Definition objects <see cref="CharacteristicDTO"/>
    /// </summary>
	public class CharacteristicDTO
	{
		/// <summary>
        /// Instance of a business object accosiated with this characteristic value
        /// </summary>
        public Guid BusinessObjectId;

        /// <summary>
        /// Type name of a business object accosiated with this characteristic value
        /// </summary>
        public string BusinessObjectType;

        /// <summary>
        /// Name of a characteristic defenition that is being used
        /// </summary>
        public string DefinitionName;

        /// <summary>
        /// Value that needs to be stored
        /// </summary>
        public string Value;
	}
}
