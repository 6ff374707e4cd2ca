namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
    using global::Welrero.CommunicationCentre.Core.EntityCore.Models;
    using global::Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
    using global::Welrero.CommunicationCentre.Core.EntityCore.Repository;

    using AutoMapper;

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// This facade connects to the database with the Administration repository.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AdministrationFacade : BaseFacade<AdministrationDTO, Administration>
    {
        #region fields

        private Repository<Administration> administrationRepository;

        #endregion fields

        #region constructors

        /// <summary>
        /// Constructor for the AdministrationFacade.
        /// </summary>
        public AdministrationFacade()
        {
            administrationRepository = new Repository<Administration>();
        }

        #endregion constructors

        #region functionality

        /// <summary>
        /// Returns administration which is set to be the default administration.
        /// </summary>
        /// <returns>The default administration or null.</returns>
        public AdministrationDTO GetDefaultAdministration()
        {
            // Find the default based on the IsDefault property being set.
            Administration administration = administrationRepository.Search(adm => adm.IsDefault).FirstOrDefault();

            if (administration != null)
            {
                return Mapper.Map<AdministrationDTO>(administration);
            }

            return null;
        }

        /// <summary>
        /// Returns administration which is set to be the default administration.
        /// </summary>
        /// <returns>The default administration or null.</returns>
        public async Task<AdministrationDTO> GetDefaultAdministrationAsync()
        {
            AdministrationDTO administrationDTO = null;

            // Find the default based on the IsDefault property being set.
            Administration administration = await administrationRepository.FirstOrDefault(adm => adm.IsDefault);

            if (administration != null)
            {
                administrationDTO = Mapper.Map<AdministrationDTO>(administration);
            }

            return administrationDTO;
        }
        #endregion functionality

        public AdministrationFacade(string overrideConnectionString) : base(overrideConnectionString)
        {
            administrationRepository = new Repository<Administration>(overrideConnectionString);
        }
    }
}
