/*
 * Extends the person facade with a lookup of one group's memberships, mapped to DTOs. It creates
 * its own repositories and disposes them before the base.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Repository;

namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
   [ExcludeFromCodeCoverage]
   public class GroupMembershipFacade : PartyFacade<PersonDTO, Person>
   {
      private Repository<GroupMembership> groupMembershipRepository;
      private Repository<Employee> employeeRepository;

      public GroupMembershipFacade() : base()
      {
         groupMembershipRepository = new Repository<GroupMembership>();
         employeeRepository = new Repository<Employee>();
      }

      public List<GroupMembershipDTO> GetGroupMembershipsByGroupId(Guid groupId)
      {
         // The repository's Search does the filtering by group id. AutoMapper then maps each
         // GroupMembership found into a GroupMembershipDTO.
         return Mapper.Map<List<GroupMembershipDTO>>(groupMembershipRepository.Search(x => x.GroupId == groupId));
      }

      public override void Dispose(bool disposing)
      {
         // Both repositories get the same disposing flag. The base call comes last so it releases
         // what the base facade holds.
         groupMembershipRepository.Dispose(disposing);
         employeeRepository.Dispose(disposing);
         base.Dispose(disposing);
      }
   }
}
