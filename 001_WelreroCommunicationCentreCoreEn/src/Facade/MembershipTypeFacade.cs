/*
 * Reads and updates Membership records and maps the entities to DTOs. On each membership it
 * returns, it attaches a Profile view to the MembershipType. Every read path maps first and then
 * calls SQLFunctionHelper.GetViewByFunction once per membership Id, so a page of n memberships
 * makes n helper calls. An update takes a snapshot of the stored row before saving. When
 * Settings.Default.MutationLoggingEnabled is set, it takes a second snapshot afterwards, diffs the
 * two with GenericHelpers.ProcessPropertyMutations, and passes the result to the MutationLogger
 * that the constructor got from MutationLoggerFactory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using static Welrero.CommunicationCentre.Core.EntityCore.Extensions.GlobalExtensions.MutationLogging;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Properties;
using Welrero.CommunicationCentre.Core.EntityCore.Repository;

namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
    [ExcludeFromCodeCoverage]
    public class MembershipTypeFacade<TMembershipTypeDTO, TMembershipTypeEntity> : 
        BaseFacade<TMembershipTypeDTO, TMembershipTypeEntity> 
        where TMembershipTypeDTO : MembershipTypeDTO
        where TMembershipTypeEntity : MembershipType 
    {
        private readonly Repository<Membership> membershipRepository;
        private readonly Repository<MembershipType> membershipTypeRepository;
        private readonly MutationLogger mutationLogger;

        public MembershipTypeFacade()
        {
            membershipRepository = new Repository<Membership>();
            membershipTypeRepository = new Repository<MembershipType>();
            mutationLogger = MutationLoggerFactory.GetInstance();
        }

        public List<MembershipDTO> GetMembershipsByMembershipTypeId(Guid membershipTypeId, int page, int pageSize)
        {
            List<MembershipDTO> membershipsByMemberShipTypeIdPaged = new List<MembershipDTO>();

            int skip = (page - 1) * pageSize;

            // All rows here share one MembershipTypeId and so one MembershipType.Name. The ThenBy
            // on Id is therefore what actually fixes the order between pages.
            membershipsByMemberShipTypeIdPaged = Mapper.Map<List<MembershipDTO>>(membershipRepository.Search(x => x.MembershipTypeId == membershipTypeId).OrderBy(x => x.MembershipType.Name).ThenBy(x => x.Id)
            .Skip(skip).Take(pageSize).ToList());

            // Profile is filled after mapping, one item at a time, and is keyed by the
            // membership's own Id rather than by the type's Id.
            foreach (MembershipDTO membershipDTO in membershipsByMemberShipTypeIdPaged)
            {
                SQLFunctionHelper sqlFunctionHelper = new SQLFunctionHelper();

                membershipDTO.MembershipType.Profile = sqlFunctionHelper.GetViewByFunction("membership", "", membershipDTO.Id);

            }

            return membershipsByMemberShipTypeIdPaged;
        }

        public async Task<MembershipDTO> GetMembershipById(Guid membershipId)
        {
            Membership membership = await membershipRepository.GetByIdNoTracking(m => m.Id == membershipId);

            MembershipDTO membershipDTO = null;


            // A missing membership returns null, and the profile helper is not called.
            if (membership != null)
            {
                membershipDTO = Mapper.Map<MembershipDTO>(membership);

                SQLFunctionHelper sqlFunctionHelper = new SQLFunctionHelper();

                membershipDTO.MembershipType.Profile = sqlFunctionHelper.GetViewByFunction("membership", "", membershipDTO.Id);
            }

            return membershipDTO;

        }

        public async Task<PagedResults<MembershipPagedDTO>> GetAllPagedWithProfile(int page = 1,
          int pageSize = 10,
          string orderBy = "Id", bool ascending = true, bool isCurrent=false, Guid? administrationId = null)
        {
            
            PagedResults<MembershipPagedDTO> results;
            // The context is disposed at the end of this block, so the awaited helper finishes
            // reading before it closes. The profile loop below runs afterwards and works only on
            // the mapped DTOs.
            using (var context = new TalvoLixEntities())
            {
                // A null or empty administrationId keeps all memberships. Any other value keeps
                // only those whose type belongs to that administration. The page, pageSize,
                // orderBy, ascending and isCurrent values pass unchanged to
                // CreateMappedPagedResults.
                results = await HelperMethods.CreateMappedPagedResults<Membership ,MembershipPagedDTO>(context.Memberships.Where(m => administrationId == null || administrationId == Guid.Empty || m.MembershipType.AdministrationId == administrationId),
                page, pageSize, orderBy, ascending, isCurrent);
            }

            foreach (MembershipPagedDTO membershipPagedDTO in results.Results)
            {
                SQLFunctionHelper sqlFunctionHelper = new SQLFunctionHelper();

                membershipPagedDTO.MembershipType.Profile = sqlFunctionHelper.GetViewByFunction("membership", "", membershipPagedDTO.Id);

            }

            return results;


        }

        public List<MembershipDTO> GetMembershipsByContractId(Guid contractId)
        {
            List<MembershipDTO> membershipsByContractId = new List<MembershipDTO>();

            // Not paged or ordered, so every membership on the contract is returned.
            membershipsByContractId = Mapper.Map<List<MembershipDTO>>(membershipRepository.Search(x => x.ContractId == contractId).ToList());

            foreach (MembershipDTO membershipDTO in membershipsByContractId)
            {
                SQLFunctionHelper sqlFunctionHelper = new SQLFunctionHelper();

                membershipDTO.MembershipType.Profile = sqlFunctionHelper.GetViewByFunction("membership", "", membershipDTO.Id);
            }

            return membershipsByContractId;
        }

        public virtual async Task<MembershipDTO> AddMembership(MembershipDTO membershipDTO)
        {
            Membership membershipToBeAdded = Mapper.Map<Membership>(membershipDTO);

            // Returns the same DTO instance it was given; nothing from the stored entity is mapped
            // back into it.
            await membershipRepository.Add(membershipToBeAdded);

            return membershipDTO;
        }

        public virtual async Task<MembershipDTO> UpdateMembership(MembershipDTO membershipDTO)
        {

            Membership membership = await membershipRepository.GetByIdNoTracking(c => c.Id == membershipDTO.Id);

            try
            {
                // Copies the DTO's values onto the loaded entity instead of creating a new one.
                Membership membershipToBeUpdated = Mapper.Map(membershipDTO, membership);

                // This snapshot must be read here, before Update. Read any later, the diff would
                // compare the new values with themselves and find no changes.
                Membership oldMembership = Mapper.Map<Membership>(membershipRepository.GetCurrentContext().Memberships.AsNoTracking().FirstOrDefault(x => x.Id == membershipDTO.Id));

                await membershipRepository.Update(membershipToBeUpdated);

                if (Settings.Default.MutationLoggingEnabled)
                {

                    // Read again without tracking after Update, so the snapshot shows what was
                    // stored rather than the in-memory entity.
                    Membership newMembership = Mapper.Map<Membership>(membershipRepository.GetCurrentContext().Memberships.AsNoTracking().FirstOrDefault(x => x.Id == membershipDTO.Id));

                    newMembership.PropertyMutations.AddRange(GenericHelpers.ProcessPropertyMutations(oldMembership, newMembership));

                    mutationLogger.ProcessMutationsForLogging(newMembership, Operation.Update, Guid.Empty.ToString(), membershipDTO.Id);
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

            return membershipDTO;

        }
    }
}
