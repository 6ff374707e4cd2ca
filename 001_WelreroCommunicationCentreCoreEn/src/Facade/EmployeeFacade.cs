/*
 * Serves Employee records as EmployeeDTOs, using AutoMapper for conversion and searching by
 * surname, organization or person. Reads go through the inherited repository or this class's own
 * employeeRepository. Add and Update write through employeeRepository. When the
 * MutationLoggingEnabled setting is on, they diff the record against a before-state and pass the
 * changes to the mutation logger.
 */
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using AutoMapper;
using System.Web;
using System.Data.Entity;
using static Welrero.CommunicationCentre.Core.EntityCore.Extensions.GlobalExtensions.MutationLogging;

namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
    [ExcludeFromCodeCoverage]
    public class EmployeeFacade : PartyFacade<EmployeeDTO, Employee>
    {
        private readonly MutationLogger mutationLogger;

        private Repository<Employee> employeeRepository;

        public EmployeeFacade()
        {
            this.employeeRepository = new Repository<Employee>();
            mutationLogger = MutationLoggerFactory.GetInstance();
        }

        public override List<EmployeeDTO> GetByName(object searchTerm)
        {
            // Outside an HTTP request there is no current user, so -1 is passed in place of a
            // supplier id.
            var externalSupplierId = HttpContext.Current == null ? -1 : HttpContext.Current.User.Identity.GetExternalSupplierId();

            IEnumerable<EmployeeDTO> listEmp = Mapper.Map<List<EmployeeDTO>>(this.repository.Search(x => x.Person.Surname.Contains(searchTerm.ToString())));
            this.UpdateExternalIdsForExternalSupplier(ref listEmp, externalSupplierId);

            // Since listEmp is passed by ref, the cast returns the list only if it is still a List
            // afterwards; any other sequence yields null.
            return listEmp as List<EmployeeDTO>;
        }

        public List<EmployeePagedDTO> GetByNameForTable(string searchTerm)
        {            
            return Mapper.Map <List<EmployeePagedDTO>>(this.employeeRepository.Search(x => x.Person.Surname.Contains(searchTerm)));            
        }

        public List<EmployeeDTO> GetByOrganizationId(Guid organizationId)
        {
            return Mapper.Map<List<EmployeeDTO>>(repository.Search(e => e.OrganizationId == organizationId));
        }

        public List<EmployeeDTO> GetByPersonId(Guid personId)
        {
            return Mapper.Map<List<EmployeeDTO>>(repository.Search(e => e.PersonId == personId));
        }

        public override async Task<EmployeeDTO> Add(EmployeeDTO dto)
        {
            dto.InitializeScalarProperties();
            // These fixed values overwrite whatever the caller put in the DTO.
            dto.AuthorizationType = "None";
            dto.Type = "Employee";
            var employeeToAdd = Mapper.Map<Employee>(dto);
            // An empty image array is stored as null, so a missing image has a single
            // representation.
            if (employeeToAdd.Image != null && employeeToAdd.Image.Length == 0)
            {
                employeeToAdd.Image = null;
            }

            await this.employeeRepository.Add(employeeToAdd);

            if (Properties.Settings.Default.MutationLoggingEnabled)
            {
                // A blank Employee holding only the Id is the before-state, so every populated
                // property of the new record is logged as a change.
                Employee nullEmployee = new Employee { Id = employeeToAdd.Id };
                employeeToAdd.PropertyMutations.AddRange(GenericHelpers.ProcessPropertyMutations(nullEmployee, employeeToAdd));
                this.mutationLogger.ProcessMutationsForLogging(employeeToAdd, Operation.Insert, Guid.Empty.ToString(), employeeToAdd.Id);
            }

            return dto;
        }

        public override async Task Update(EmployeeDTO dto)
        {
            // This untracked snapshot must be taken before Mapper.Map alters originalEmployee,
            // because it is the before-state for the mutation diff.
            Employee oldEmployee = this.repository.GetCurrentContext().Employees.AsNoTracking().FirstOrDefault(x => x.Id == dto.Id);
            Employee originalEmployee = await this.employeeRepository.GetByIdNoTracking(e => e.Id == dto.Id);
            // An empty Guid in the DTO means the value was not supplied, so the stored value is
            // kept. A stored null RoleId leaves it as Guid.Empty.
            if (dto.RoleId == Guid.Empty)
            {
                dto.RoleId = originalEmployee.RoleId ?? Guid.Empty;
            }

            if (dto.OrganizationId == Guid.Empty)
            {
                dto.OrganizationId = originalEmployee.OrganizationId;
            }

            if (dto.PersonId == Guid.Empty)
            {
                dto.PersonId = originalEmployee.PersonId;
            }

            // This copies the DTO onto the loaded entity in place rather than creating a new one.
            Employee employeeToUpdate = Mapper.Map(dto, originalEmployee);

            await this.employeeRepository.Update(employeeToUpdate);
            if (Properties.Settings.Default.MutationLoggingEnabled)
            {
                // The record is re-read after saving, so the diff reflects what was actually
                // stored.
                var newEmployee = this.repository.GetCurrentContext().Employees.AsNoTracking().FirstOrDefault(x => x.Id == dto.Id);
                employeeToUpdate.PropertyMutations.AddRange(GenericHelpers.ProcessPropertyMutations(oldEmployee, newEmployee));
                this.mutationLogger.ProcessMutationsForLogging(employeeToUpdate, Operation.Update, Guid.Empty.ToString(), dto.Id);
            }

        }

        public override void Dispose(bool disposing)
        {
            // This class's own repository is released first, then the base releases the inherited
            // one.
            this.employeeRepository.Dispose(disposing);
            base.Dispose(disposing);
        }
    }
}
