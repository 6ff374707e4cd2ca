/*
 * Looks up groups, maps them to DTOs through AutoMapper and attaches a Profile to each result.
 * Entities come from the group repository or, for paging, from a short-lived TalvoLixEntities
 * context. Every returned DTO then gets its Profile from SQLFunctionHelper.GetViewByFunction with
 * kind "group", an empty second argument and the group's Id. That costs one extra lookup per
 * result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
    [ExcludeFromCodeCoverage]
    public class GroupFacade : PartyFacade<GroupDTO, Group>
    {
        #region fields

        private readonly Repository.Repository<Group> groupRepository;
        #endregion

        public GroupFacade()
        {
            groupRepository = new Repository.Repository<Group>();
        }

        public override List<GroupDTO> GetByName(object searchTerm)
        {
            // Matches groups whose Name contains the term's ToString() text, so a term of 12 finds
            // a group named "Team 12B".
            var groupDTOList = Mapper.Map<List<GroupDTO>>(groupRepository.Search(x => x.Name.Contains(searchTerm.ToString())));
            // Profiles are filled per group after mapping, so five matches cause five separate
            // GetViewByFunction calls.
            foreach (GroupDTO groupDTO in groupDTOList)
            {
                SQLFunctionHelper functionHelper = new SQLFunctionHelper();
                groupDTO.Profile = functionHelper.GetViewByFunction("group", "", groupDTO.Id);
            }

            return groupDTOList as List<GroupDTO>;
        }

        public override async Task<GroupDTO> GetById(Guid Id)
        {
            var groupDTO = Mapper.Map<GroupDTO>(await groupRepository.GetById(Id));
            // A missing Id maps to a null DTO, which is returned without a profile lookup.
            if(groupDTO != null)
            {
                SQLFunctionHelper functionHelper = new SQLFunctionHelper();
                groupDTO.Profile = functionHelper.GetViewByFunction("group", "", groupDTO.Id);
            }

            return groupDTO;
        }

        public async Task<PagedResults<GroupPagedDTO>> GetAllPagedWithProfile(int page = 1, int pageSize = 10, string orderBy = "Id", bool ascending = true, bool isCurrent = false, Guid? administrationId = null)
        {
            PagedResults<GroupPagedDTO> groupDTOList;
            using (TalvoLixEntities context = new TalvoLixEntities())
            {
                // A null or Guid.Empty administrationId disables the filter; any other value keeps
                // only groups linked to that administration.
                groupDTOList = await HelperMethods.CreateMappedPagedResults<Group, GroupPagedDTO>(
                                                                        context.Groups.Where(g => administrationId == null || administrationId == Guid.Empty || g.Administrations.Any(a => a.Id == administrationId)),
                                                                        page, pageSize, orderBy, ascending, isCurrent);
            }
            // Runs after the context is disposed and covers only the current page, so pageSize 10
            // means at most ten profile lookups.
            foreach (GroupPagedDTO groupDTO in groupDTOList.Results)
            {
                SQLFunctionHelper functionHelper = new SQLFunctionHelper();
                groupDTO.Profile = functionHelper.GetViewByFunction("group", "", groupDTO.Id);
            }

            return groupDTOList;
        }
    }
}
