/*
 * Adds characteristic lookups to the generic facade for characteristic values. Characteristic
 * definitions and groups are reached through their own repositories, and results are mapped to
 * DTOs with AutoMapper. The base constructor runs before this one, so the inherited value
 * repository is also created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Repository;

namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
    [ExcludeFromCodeCoverage]
    public class CharacteristicFacade : BaseFacade<CharacteristicValueDTO, CharacteristicValue>
    {
        #region Constructor
        public CharacteristicFacade()
        {
            characteristicDefinitionRepository = new Repository<CharacteristicDefinition>();
            characteristicGroupRepository = new Repository<CharacteristicGroup>();
            employeeRepository = new Repository<Employee>();
            organizationRepository = new Repository<Organization>();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Flattens the values of the definition with the given Id, so an unknown Id gives an empty
        /// list.
        /// </summary>
        public async Task<List<CharacteristicValueDTO>> GetCharacteristicValuesByCharacteristicDefinition(Guid characteristicDefinitionId)
        {
            return Mapper.Map<List<CharacteristicValueDTO>>
                (characteristicDefinitionRepository.SearchNoTracking(cd => cd.Id == characteristicDefinitionId).
                SelectMany(cd => cd.CharacteristicValues));
        }

        /// <summary>
        /// Returns a list holding every group whose Id matches the given one.
        /// </summary>
        public async Task<List<CharacteristicGroupDTO>> GetCharacteristicGroupById(Guid characteristicGroupId)
        {
            return Mapper.Map<List<CharacteristicGroupDTO>>(characteristicGroupRepository.SearchNoTracking(cg => cg.Id == characteristicGroupId));
        }

        /// <summary>
        /// Substring search on definition names, not values. Its parameter list matches the
        /// inherited GetByName, so it hides it, and a call through a BaseFacade reference runs the
        /// base equality search instead. A null searchTerm throws when ToString is called on it.
        /// </summary>
        public List<CharacteristicDefinitionDTO> GetByName(object searchTerm)
        {
            return Mapper.Map<List<CharacteristicDefinitionDTO>>(characteristicDefinitionRepository
                .Search(characteristic => characteristic.Name.Contains(searchTerm.ToString())));
        }
        #endregion

        #region Private Member
        private Repository<CharacteristicDefinition> characteristicDefinitionRepository;
        private Repository<CharacteristicGroup> characteristicGroupRepository;
        private Repository<Employee> employeeRepository;
        private Repository<Organization> organizationRepository;
        #endregion
    }
}
