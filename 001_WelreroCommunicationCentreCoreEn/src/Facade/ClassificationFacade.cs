/*
 * Serves classification lookups over its own classification repository, which is separate from the
 * inherited one, and over a person repository, mapping every result to DTOs with AutoMapper.
 */
using AutoMapper;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Repository;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System;
using System.Threading.Tasks;

namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
    [ExcludeFromCodeCoverage]
    public class ClassificationFacade : BaseFacade<ClassificationDTO, Classification>
    {
        #region Constructor
        public ClassificationFacade()
        {
            classificationRepository = new Repository<Classification>();
            personRepository = new Repository<Person>();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// A classification is active when StartDate and EndDate are each null or on the inclusive
        /// correct side of the local current time, so a null bound is open. It must also be
        /// self-service, and its Targets must contain the given target.
        /// </summary>
        public List<ClassificationDTO> GetAllSelfServiceByTarget(string target)
        {
            return Mapper.Map<List<ClassificationDTO>>(classificationRepository.SearchNoTracking(x => x.SelfService == true && x.Targets.Contains(target)
            && (x.StartDate == null || x.StartDate <= DateTime.Now) && (x.EndDate == null || x.EndDate >= DateTime.Now)));
        }

        public List<ClassificationDTO> GetChildrenByParentId(Guid Id)
        {
            // Copying the rows into a list runs the query at that point, and an Id with no
            // children gives an empty list.
            var result = classificationRepository.Search(x => x.ParentId == Id);

            List<Classification> classifications = new List<Classification>();
            foreach(var classification in result)
            {
                classifications.Add(classification);
            }
            return Mapper.Map<List<ClassificationDTO>>(classifications);
        }

        public async Task<List<ClassificationDTO>> GetClassificationsByUserId(string userId)
        {
            // The person is mapped first and Classifications is read from the DTO. No matching
            // user gives an empty list rather than null.
            var person = Mapper.Map<PersonDTO>(await personRepository.FirstOrDefault(x => x.UserId == userId));
            return person == null ? new List<ClassificationDTO>() : Mapper.Map<List<ClassificationDTO>>(person.Classifications);
        }

        public List<ClassificationDTO> GetByName(object searchTerm)
        {
            // Uses the same substring search as the characteristic facade, and hides the inherited
            // GetByName in the same way.
            return Mapper.Map<List<ClassificationDTO>>(classificationRepository.Search(classification => classification.Name.Contains(searchTerm.ToString())));
        }
        #endregion

        #region Private Member
        private Repository<Classification> classificationRepository;
        private Repository<Person> personRepository;
        #endregion
    }
}
