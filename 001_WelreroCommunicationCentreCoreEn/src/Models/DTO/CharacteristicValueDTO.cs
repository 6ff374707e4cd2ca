/*
 * Stores one value of a characteristic definition for an owner, which may be a contract detail, a
 * flex object, a meeting or a party. The value can be held as one string, a collection or selected
 * values, with period, year and date. All owner back-references are excluded from JSON.
 * Serializing a value therefore includes its Definition but never walks back into its owner.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
    public class CharacteristicValueDTO : BusinessObjectDTO
    {
        /// <summary>
        /// ConvertEmptyStringToNull = false keeps a submitted empty string as "" instead of null
        /// during MVC model binding.
        /// </summary>
        [WelreroHTML]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ActualValue { get; set; }

        public ICollection<string> ActualValues { get; set; }

        public string[] SelectedValues { get; set; }
        public int Period { get; set; }

        public DateTime ValueDate { get; set; }

        public int Year { get; set; }

        public string Description { get; set; }

        public virtual CharacteristicDefinitionDTO Definition { get; set; }

        [JsonIgnore]
        public virtual ContractDetailDTO ContractDetail { get; set; }

        [JsonIgnore]
        public virtual FlexObjectDTO FlexObject { get; set; }

        [JsonIgnore]
        public virtual MeetingDTO Meeting { get; set; }

        [JsonIgnore]
        public virtual PartyDTO Party { get; set; }

        /// <summary>
        /// Null-conditional access leaves a missing part empty instead of throwing. For example,
        /// group "A", definition "B" and value "C" give "Group: A| Definition: B| Value: C".
        /// </summary>
        public override string ToString()
        {
            string groepName = Definition?.CharacteristicGroup?.Name;
            string result = "Group: " + groepName + "| Definition: " + Definition?.Name + "| Value: " + ActualValue;

            return result;
        }
    }
}
