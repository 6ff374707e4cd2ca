/*
 * Builds on BaseFacade for RoleDTO and Role, and adds only a Role repository that it creates in
 * the constructor.
 */
using System.Diagnostics.CodeAnalysis;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Repository;


namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
    [ExcludeFromCodeCoverage]
    public class RoleFacade : BaseFacade<RoleDTO, Role>
    {
        private readonly Repository<Role> roleRepository;

        public RoleFacade()
        {
            roleRepository = new Repository<Role>();
        }

    }
}
