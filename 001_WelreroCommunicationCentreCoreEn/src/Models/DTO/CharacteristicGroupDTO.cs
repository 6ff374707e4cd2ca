/*
 * A named group of characteristic definitions. CharacteristicValueDTO.ToString reads this Name,
 * and so does the inherited ToString.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class CharacteristicGroupDTO : BusinessObjectDTO
    {
        public string Name { get; set; }

        public bool SelfService { get; set; }

        public int? Order { get; set; }

        public bool? DisplayAsQuestionList { get; set; }
    }
}
