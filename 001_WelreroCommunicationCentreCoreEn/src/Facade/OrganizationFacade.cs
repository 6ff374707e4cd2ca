/*
 * Serves organizations: lookups by id, number and name, adding new ones, and releasing the
 * repository. Lookups map the stored entity to a DTO. The id lookup then fills Profile from a SQL
 * function view, while name and number lookups pass their results through
 * UpdateExternalIdsForExternalSupplier with the current web user's supplier id, or -1 when there
 * is no HTTP context. Adding sets fixed type fields, saves, and, when logging is on, records every
 * set property against a blank organization.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Repository;
using System.Threading.Tasks;
using System.Linq;
using System.Web;
using Welrero.CommunicationCentre.Core.EntityCore.Properties;

namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
    [ExcludeFromCodeCoverage]
    public class OrganizationFacade : PartyFacade<OrganizationDTO, Organization>
    {
        /// <summary>
        /// Repository dedicated to organizations, used by every method here.
        /// </summary>
        private Repository<Organization> organizationRepository;
        private readonly MutationLogger mutationLogger;

        public OrganizationFacade()
        {
            organizationRepository = new Repository<Organization>();
            mutationLogger = GlobalExtensions.MutationLogging.MutationLoggerFactory.GetInstance();
        }


        public async Task<OrganizationDTO> GetProfile(Guid id)
        {
            var organizationDTO = Mapper.Map<OrganizationDTO>(await organizationRepository.GetById(id));

            // Null when no organization has this id; the profile lookup is then skipped and null
            // is returned.
            if (organizationDTO != null)
            {                 
                var sqlFunctionHelper = new SQLFunctionHelper();
                organizationDTO.Profile = sqlFunctionHelper.GetViewByFunction("organization", "", organizationDTO.Id);
            }

            return organizationDTO;
        }

        public override List<OrganizationDTO> GetByName(object searchTerm)
        {
            // If there is an http context then it might be nicer to
            // put this in a base class, so the other ones can be extended
            var ExternalSupplierId = HttpContext.Current != null ?
                HttpContext.Current.User.Identity.GetExternalSupplierId() :
                 -1;
            // Case-insensitive substring match, made by lowercasing both sides; searchTerm is an
            // object whose ToString result is used, so a null term throws.
            IEnumerable<OrganizationDTO> organizations = Mapper.Map<List<OrganizationDTO>>(organizationRepository.Search(x => x.Name.ToLower().Contains(searchTerm.ToString().ToLower())));
            // Passed by ref, so the helper can replace the sequence; the as-cast below gives null
            // if the replacement is not a List.
            this.UpdateExternalIdsForExternalSupplier<OrganizationDTO>(ref organizations, ExternalSupplierId);
            
            return organizations as List<OrganizationDTO>;
        }

        public async Task<OrganizationDTO> GetByNumber(int number)
        {
            // If there is an http context then it might be nicer to
            // put this in a base class, so the other ones can be extended
            var ExternalSupplierId = HttpContext.Current != null ?
                HttpContext.Current.User.Identity.GetExternalSupplierId() :
                 -1;
            Organization entityClasses;
            try
            {
                entityClasses = await organizationRepository.FirstOrDefault(x => x.Number.Value == number);
            }
            catch (Exception ex)
            {
                // Rethrown with a descriptive message, keeping the database error as the inner
                // exception.
                throw new Exception("Something went wrong while trying to get the organization from the database", ex);
            }



            var organization = Mapper.Map<OrganizationDTO>(entityClasses);
            if (organization != null)
            {
                // The single result is wrapped in a one-element list so the sequence-based helper
                // can be reused, then unwrapped.
                IEnumerable<OrganizationDTO> organizations = new List<OrganizationDTO> { organization };
                this.UpdateExternalIdsForExternalSupplier<OrganizationDTO>(ref organizations, ExternalSupplierId);
                organization = organizations.FirstOrDefault();
            }

            return organization;
        }

        public List<OrganizationPagedDTO> GetByNameForTable(string searchTerm)
        {
            return Mapper.Map<List<OrganizationPagedDTO>>(organizationRepository.Search(x => x.Name.Contains(searchTerm)));
        }

        public override async Task<OrganizationDTO> Add(OrganizationDTO dto)
        {
            // initialize scalar value management info
            GenericHelpers.InitializeScalarProperties(dto);
            // Set the fields that shouldn't be there for organization
            dto.AuthorizationType = "None";
            dto.Type = "Organization";
            // First we set the DTO to an Organization entity
            var organizationToAdd = Mapper.Map<Organization>(dto);
            // An empty image array is stored as null, so "no image" and "empty image" are saved
            // the same way.
            if (organizationToAdd.Image != null && organizationToAdd.Image.Length == 0)
            {
                organizationToAdd.Image = null;
            }
             
            await organizationRepository.Add(organizationToAdd);

            if (Settings.Default.MutationLoggingEnabled)
            {
                // Blank organization with only the Id, used as the before state so that the logged
                // mutations list each new value.
                var FlexObjectFromDbForMutation = new Organization { Id = organizationToAdd.Id };
                organizationToAdd.PropertyMutations.AddRange(GenericHelpers.
                    ProcessPropertyMutations(FlexObjectFromDbForMutation, organizationToAdd));
                mutationLogger.ProcessMutationsForLogging(organizationToAdd, Operation.FlexObjectAdd, Guid.Empty.ToString(), organizationToAdd.Id);
            }

            // Returns the input DTO, carrying the Type and AuthorizationType set above, rather
            // than a mapping of the saved entity.
            return dto;
        }

        public void Dispose(bool disposing)
        {
            // Disposes only the organization repository created in this class.
            organizationRepository.Dispose(disposing);
        }
    }
}
