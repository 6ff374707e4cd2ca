namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
    using global::Welrero.CommunicationCentre.Core.EntityCore.Extensions;
    using global::Welrero.CommunicationCentre.Core.EntityCore.Models;
    using global::Welrero.CommunicationCentre.Core.EntityCore.Repository;

    using AutoMapper;

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;

    /// <summary>
    /// A facade for authorization functionality.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AuthorizationFacade : BaseFacade<UserPageAuthorizationDTO, UserPageAuthorization>
    {
        #region fields

        private Repository<Party> partyRepository;
        private Repository<UserPageAuthorization> userPageAuthorizationRepository;

        #endregion fields

        #region constructors

        /// <summary>
        /// Constructor for the AuthorizationFacade.
        /// </summary>
        public AuthorizationFacade()
        {
            partyRepository = new Repository<Party>();
            userPageAuthorizationRepository = new Repository<UserPageAuthorization>();
        }

        #endregion constructors

        #region functionality

        /// <summary>
        /// Gets an overview of the pages the given user is authorized for.
        /// </summary>
        /// <param name="securityIdentifier">The security identifier of the user to check against.</param>
        /// <param name="businessObjectType">The business object type, for example: Party.Medewerker</param>
        /// <param name="businessObjectId">The id of the business object to check authorization against.</param>
        /// <returns>An overview of pages the given user is authorized for.</returns>
        /// <exception cref="ArgumentNullException">When one of the parameters is not set.</exception>
        /// <exception cref="Exception">When the stored procedure returns with a non successful error code.</exception>
        public async Task<List<PageDefinitionDTO>> GetPageDefinitions(string securityIdentifier, string businessObjectType, Guid businessObjectId)
        {
            if(string.IsNullOrEmpty(securityIdentifier))
            {
                throw new ArgumentNullException(nameof(securityIdentifier));
            }

            if(string.IsNullOrEmpty(businessObjectType))
            {
                throw new ArgumentNullException(nameof(businessObjectType));
            }

            if(businessObjectId == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(businessObjectId));
            }

            DataTable data;

            // Call the stored procedure responsible for determining which pages the user is allowed to view.
            try
            {
                string statement = "exec [dbo].[proc_PagesUserIsAuthorizedFor] @securityIdentifier, @businessObjectType, @businessObjectId";
                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    { "securityIdentifier", securityIdentifier },
                    { "businessObjectType", businessObjectType },
                    { "businessObjectId", businessObjectId }
                };

                data = SqlHelper.ExecuteSqlStatement(statement, parameters);
            }
            catch (Exception ex)
            {
                string innerExceptionMessage = ex.InnerException?.Message;
                throw new Exception("Something went wrong while trying to determine the pages the user is authorized for | " + ex.Message + " | " + innerExceptionMessage, ex);
            }

            return Mapper.Map<List<PageDefinitionDTO>>(data.Select());
        }

        /// <summary>
        /// Check if the given user is authorized for the given page.
        /// </summary>
        /// <param name="pageIdentifier">The unique identifier belonging to the page to check authorization for.</param>
        /// <param name="securityIdentifier">The security identifier of the user to check against.</param>
        /// <param name="businessObjectId">The id of the business object to check authorization against.</param>
        /// <returns>True if the user is authorized to view the page, otherwise false.</returns>
        /// <exception cref="ArgumentNullException">When one of the parameters is not set.</exception>
        /// <exception cref="Exception">When the stored procedure returns with a non successful error code.</exception>
        public bool? IsAuthorizedForPage(string pageIdentifier, string securityIdentifier, Guid businessObjectId)
        {
            if (string.IsNullOrEmpty(pageIdentifier))
            {
                throw new ArgumentNullException(nameof(pageIdentifier));
            }

            if (string.IsNullOrEmpty(securityIdentifier))
            {
                throw new ArgumentNullException(nameof(securityIdentifier));
            }

            if (businessObjectId == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(businessObjectId));
            }

            DataTable data;

            // Call the stored procedure responsible for determining if the user is allowed to view the page.
            try
            {
                string statement = "exec [dbo].[proc_IsAuthorizedForPage] @pageIdentifier, @securityIdentifier, @businessObjectId";
                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    { "pageIdentifier", pageIdentifier },
                    { "securityIdentifier", securityIdentifier },
                    { "businessObjectId", businessObjectId }
                };

                data = SqlHelper.ExecuteSqlStatement(statement, parameters);
            }
            catch (Exception ex)
            {
                string innerExceptionMessage = ex.InnerException?.Message;
                throw new Exception("Something went wrong while trying to determine the pages the user is authorized for | " + ex.Message + " | " + innerExceptionMessage, ex);
            }

            // Default response.
            bool? respons = null;

            // Check if any rows were returned, the first item is what is returned from the stored procedure. False, True or -1 for Not found/Undecisive
            if (data.Rows.Count > 0)
            {
                switch ((int)data.Select().First().ItemArray.First())
                {
                    case 0:
                        respons = false;
                        break;
                    case 1:
                        respons = true;
                        break;
                    case -1:
                        break;
                }
            }

            return respons;
        }

        #endregion functionality
    }
}
