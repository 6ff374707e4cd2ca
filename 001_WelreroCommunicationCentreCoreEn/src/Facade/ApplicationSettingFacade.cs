namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
    using global::Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
    using global::Welrero.CommunicationCentre.Core.EntityCore.Repository;

    using AutoMapper;

    using global::Welrero.CommunicationCentre.Core.EntityCore.Models;

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Facade that handles the application settings.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ApplicationSettingFacade : BaseFacade<ApplicationSettingDTO, ApplicationSetting>
    {
        #region fields

        private Repository<ApplicationSettingGroup> applicationSettingGroupRepository;

        #endregion fields

        #region constructors

        /// <summary>
        /// Constructor of APplicationSettingFacade.
        /// </summary>
        public ApplicationSettingFacade()
        {
            applicationSettingGroupRepository = new Repository<ApplicationSettingGroup>();
        }

        #endregion constructors

        #region functionality

        /// <summary>
        /// Gets all the applicationsettingsgroups based on the given id.
        /// </summary>
        /// <param name="id">The id for the related applicationsettingsgroup.</param>
        /// <returns>A application setting group DTO.</returns>
        public async Task<ApplicationSettingGroupDTO> GetApplicationSettingGroupById(Guid id)
        {
            return Mapper.Map<ApplicationSettingGroupDTO>(await applicationSettingGroupRepository.GetById(id));
        }

        /// <summary>
        /// Gets the application setting groups based upon a administration Id of their settings.
        /// </summary>
        /// <param name="administrationId">The id by which the applicationsettings can be identified.</param>
        /// <returns>A list of applicationsettinggroupdtos which have applicationsettings with the given administrationId.</returns>
        public async Task<List<ApplicationSettingGroupDTO>> GetApplicationSettingGroupByAdministrationId(Guid administrationId)
        {
            return Mapper.Map<List<ApplicationSettingGroupDTO>>((await applicationSettingGroupRepository.GetAll())
                .Where(group => group.ApplicationSettings.Any(setting => setting.AdministrationId == administrationId)).Distinct().ToList());
        }

        /// <summary>
        /// Gets the application setting groups based upon the given parent id.
        /// </summary>
        /// <param name="parentId">The id by which the groups can be identified.</param>
        /// <returns>A list of applicationsettinggroupdtos which have the given parent id.</returns>
        public async Task<List<ApplicationSettingGroupDTO>> GetApplicationSettingGroupByParentId(Guid parentId)
        {
            return Mapper.Map<List<ApplicationSettingGroupDTO>>((await applicationSettingGroupRepository.GetAll()).Where(group => group.ParentId == parentId).Distinct().ToList());
        }

        /// <summary>
        /// Gets the application setting groups based upon the given name.
        /// </summary>
        /// <param name="name">The name by which the application setting groups can be identified.</param>
        /// <returns>A list of application setting group dtos.</returns>
        public async Task<List<ApplicationSettingGroupDTO>> GetApplicationSettingGroupByName(string name)
        {
            return Mapper.Map<List<ApplicationSettingGroupDTO>>(applicationSettingGroupRepository.Search(asg => asg.DisplayName == name));
        }

        /// <summary>
        /// Gets all the application setting groups.
        /// </summary>
        /// <returns>A list of application setting groups.</returns>
        public async Task<List<ApplicationSettingGroupDTO>> GetApplicationSettingGroups()
        {
            return Mapper.Map<List<ApplicationSettingGroupDTO>>(await applicationSettingGroupRepository.GetAll());
        }

        /// <summary>
        /// Adds a application setting group to the database.
        /// </summary>
        /// <param name="applicationSettingGroupDTO"></param>
        /// <returns></returns>
        public virtual async Task<ApplicationSettingGroupDTO> AddApplicationSettingGroup(ApplicationSettingGroupDTO applicationSettingGroupDTO)
        {
            var asg = Mapper.Map<ApplicationSettingGroup>(applicationSettingGroupDTO);
            await applicationSettingGroupRepository.Add(asg);

            return applicationSettingGroupDTO;
        }
        #endregion functionality

        public ApplicationSettingFacade(string overrideConnectionString) : base(overrideConnectionString)
        {
            applicationSettingGroupRepository = new Repository<ApplicationSettingGroup>(overrideConnectionString);
        }
    }
}
