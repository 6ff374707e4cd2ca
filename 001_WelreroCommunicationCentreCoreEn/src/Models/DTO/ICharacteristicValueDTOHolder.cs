using System.Collections.Generic;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    /// <summary>
    /// A DTO that holds characteristic values (see HelperMethods.InitializeCharacteristics).
    /// </summary>
    public interface ICharacteristicValueDTOHolder
    {
        ICollection<CharacteristicValueDTO> CharacteristicValues { get; set; }
    }
}
