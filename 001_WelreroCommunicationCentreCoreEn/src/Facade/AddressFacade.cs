namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
    using global::
Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using global::Welrero.CommunicationCentre.Core.EntityCore.Models;
using global::Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using global::Welrero.CommunicationCentre.Core.EntityCore.Repository;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

    /// <summary>
    /// Facade that handles the address.
    /// </summary>
    public class AddressFacade
    {
        private Repository<Administration> administrationRepository;

        /// <summary>
        /// Constructor for the AddressFacade.
        /// </summary>
        public AddressFacade()
        {
            administrationRepository = new Repository<Administration>();
        }
        #region functionality

        /// <summary>
        /// Function that retrieves an address based on the zipcode and streetnumber given.
        /// </summary>
        /// <param name="postalCode">The zipcode of the address.</param>
        /// <param name="streetNumber">The streetnumber of the address.</param>
        /// <returns>Returns a physicalAddressDTO object which represents the address.</returns>
        public virtual async Task<PhysicalAddressDTO> GetAddressByPostcode(string postalCode, int streetNumber)
        {
            // Default, then try to fill it.
            PhysicalAddressDTO foundAddress = new PhysicalAddressDTO();

            var administration = await administrationRepository.FirstOrDefault(adm => adm.IsDefault == true);

            Uri uri = new Uri(administration.DefaultRelationDossierWebUrl);

            var welreroWebserverUrl = string.Concat("https://", uri.Authority);

            try
            {
                var addressEditorId = "WelreroWebAPI";
                var parameters = new Dictionary<string, string>
                {
                    { "addressEditorId", addressEditorId },
                    { "postalCode", postalCode },
                    { "streetNumber", streetNumber.ToString() }
                };

                string response = GlobalExtensions.WebServiceMethods.CallRestWebService(welreroWebserverUrl, GlobalExtensions.WebServices.Control, "GetAddress", parameters);

                if (response != addressEditorId)
                {
                    var values = response.Split(new[] { ";#" }, StringSplitOptions.None);

                    foundAddress.StreetName = values[1];
                    foundAddress.PostalCode = values[2];
                    foundAddress.Place = values[3];
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error invoking ControlService method GetAddress", ex);
            }
            
            // Return the address - or an empty one.
            return foundAddress;
        }
        #endregion functionality
    }
}
