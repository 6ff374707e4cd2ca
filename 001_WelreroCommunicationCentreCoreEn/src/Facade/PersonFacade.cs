/*
 * Serves person records: searches and lookups map Person entities to DTOs via AutoMapper. Some
 * also attach a Profile from SQLFunctionHelper and adjust external ids for the external supplier
 * of the current HTTP user. It also adds persons, optionally logging their property mutations, and
 * sets and checks login credentials. Files are uploaded to a person's Relation dossier through
 * SOAP document-management calls. The four repositories are created together in the constructor
 * and disposed together before the base Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using AutoMapper;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using System.Linq;
using System.IO;

namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
    [ExcludeFromCodeCoverage]
    public class PersonFacade : PartyFacade<PersonDTO, Person>
    {
        #region fields

        /// <summary>
        /// Obtained once from the factory; used only by Add, and only when mutation logging is
        /// enabled in settings.
        /// </summary>
        private readonly MutationLogger mutationLogger;
        private Repository.Repository<Administration> administrationRepository;
        private Repository.Repository<Dossier> dossierRepository;
        private Repository.Repository<Person> personRepository;
        private Repository.Repository<Party> partyRepository;
        #endregion

        public PersonFacade()
        {
            administrationRepository = new Repository.Repository<Administration>();
            dossierRepository = new Repository.Repository<Dossier>();
            personRepository = new Repository.Repository<Person>();
            partyRepository = new Repository.Repository<Party>();
            mutationLogger = GlobalExtensions.MutationLogging.MutationLoggerFactory.GetInstance();
            
        }

        public override List<PersonDTO> GetByName(object searchTerm)
        {
            // Without an HttpContext (e.g. outside a web request) the supplier id falls back to
            // -1.
            int externalSupplierId = HttpContext.Current != null ? HttpContext.Current.User.Identity.GetExternalSupplierId() : -1;
            // Declared as IEnumerable because the ref parameter below needs that exact type; the
            // mapper still produces a List, so the cast on return succeeds.
            IEnumerable<PersonDTO> personDTOList = Mapper.Map<List<PersonDTO>>(personRepository.Search(x => x.Surname.Contains(searchTerm.ToString())));
            UpdateExternalIdsForExternalSupplier(ref personDTOList, externalSupplierId);
            return personDTOList as List<PersonDTO>;
        }

        public async Task<PersonDTO> GetByUserId(string userId, string supplierName)
        {
            int externalSupplierId = HttpContext.Current != null ? HttpContext.Current.User.Identity.GetExternalSupplierId() : -1;
            // Returns null, with no profile or id adjustment, when no person has this UserId.
            var personDTO = Mapper.Map<PersonDTO>(await personRepository.FirstOrDefault(x => x.UserId == userId));
            if (personDTO != null)
            {
                // The caller's supplierName is passed through to the profile view, unlike group
                // lookups, which pass an empty string.
                personDTO.Profile = new SQLFunctionHelper().GetViewByFunction("person", supplierName, personDTO.Id);
                UpdateExternalIdForExternalSupplier(ref personDTO, externalSupplierId);
            }
            return personDTO;
        }
        public async Task<PersonDTO> GetByMD5(string md5hash)
        {
            var sqlHelper = new SQLFunctionHelper();

            // The query first takes welrero_uid from the UserImport row with this MD5. If there is
            // none, it takes the party whose Id, hashed with MD5 as lowercase hex, equals the
            // parameter.
            var userIdResult = sqlHelper.ExecuteSQLQuery("select isnull((select top 1 welrero_uid from UserImport where MD5 = @param),(select top 1 party.id from party where LOWER(CONVERT(VARCHAR(32), HashBytes('MD5', CONVERT(varchar(36), Party.Id)), 2)) = @param))", md5hash, false);
            Guid userId;
            // Any result that is not a Guid, including no row from either subquery, ends the
            // lookup with null.
            if (!Guid.TryParse(Convert.ToString(userIdResult), out userId))
            {
                return null;
            }
            var personDto = Mapper.Map<PersonDTO>(await personRepository.FirstOrDefault(x => x.Id == userId));            
            
            if (personDto == null)
            {
                return null;
            }
            // The profile here is requested with a null supplier name.
            personDto.Profile = sqlHelper.GetViewByFunction("person", null, personDto.Id);
            return personDto;
        }

        public List<PersonPagedDTO> GetByNameForTable(string searchTerm)
        {

            // Unlike GetByName, this neither loads profiles nor adjusts external ids.
            return Mapper.Map<List<PersonPagedDTO>>(personRepository.Search(person => person.Surname.Contains(searchTerm)));
        }

        public override async Task<PersonDTO> Add(PersonDTO dto)
        {
            // Scalar defaults are set before the forced values below, so those two assignments
            // win.
            dto.InitializeScalarProperties();
            dto.AuthorizationType = "None";
            dto.Type = "Person";
            var personToAdd = Mapper.Map<Person>(dto);
            // An empty image array is stored as null, so "no image" has a single representation in
            // the database.
            if (personToAdd.Image != null && personToAdd.Image.Length == 0)
            {
                personToAdd.Image = null;
            }
            await personRepository.Add(personToAdd);
            if (Properties.Settings.Default.MutationLoggingEnabled)
            {
                // Diffing against a Person that has only the Id set records every other populated
                // property as a mutation.
                var emptyPerson = new Person() { Id = personToAdd.Id };
                personToAdd.PropertyMutations.AddRange(emptyPerson.ProcessPropertyMutations(personToAdd));
                // Guid.Empty's string form is passed to the logger for this Add operation.
                mutationLogger.ProcessMutationsForLogging(personToAdd, Operation.Add, Guid.Empty.ToString(), personToAdd.Id);
            }
            // The incoming DTO is returned, not a fresh mapping of the saved entity.
            return dto;
        }

        public async Task<PersonDTO> CreateLogin(CredentialsDTO personCredentialsDto)
        {
            Person personToUpdate;
            PersonDTO personDTO;
            // The first phase loads the person and hashes the password; its failures are wrapped
            // separately from persistence failures below.
            try {
                personToUpdate = await repository.GetByIdNoTracking(person => person.Id == personCredentialsDto.PersonId);
                personDTO = new PersonDTO();
                // A throwaway DTO is used only to produce the hashed Password, which is then
                // copied to the entity.
                personDTO.SetPassword(personCredentialsDto.Password);
                personToUpdate.UserId = personCredentialsDto.UserId;
                personToUpdate.Password = personDTO.Password;
            } catch (Exception err) {
                throw new Exception("Could not set Login credentials", err);
            }

            try {
                await personRepository.Update(personToUpdate);
                personDTO = Mapper.Map<PersonDTO>(personToUpdate);
            }
            catch (Exception err) {
                throw new Exception("Could not persist Login credentials", err);
            }

            return personDTO;
        }

        public async Task<PartyDTO> ValidateLogin(CredentialsDTO credentialsDto)
        {
            PartyDTO partyDTO = null;
            try { 
                // Only a party with this UserId that is active now matches: StartDate null or in
                // the past, and EndDate null or in the future.
                var partyToValidate = await partyRepository.GetByIdNoTracking(party => party.UserId == credentialsDto.UserId && (party.StartDate == null || party.StartDate <= DateTime.Now) && (party.EndDate == null ||party.EndDate >= DateTime.Now));

                // An unknown or inactive user yields null rather than an exception.
                if (partyToValidate != null)
                {
                    if (partyToValidate.Type == "Person")
                    {
                        partyDTO = Mapper.Map<PersonDTO>(partyToValidate);
                    }
                    else if (partyToValidate.Type == "Organization")
                    {
                        partyDTO = Mapper.Map<OrganizationDTO>(partyToValidate);
                    }
                    
                    // A mismatch throws InvalidOperationException, but the surrounding catch
                    // rewraps it, so callers receive a plain Exception with it as the inner
                    // exception.
                    if (!partyDTO.ComparePasswords(credentialsDto.Password))
                    {
                        throw new InvalidOperationException("The given combination of user name and password doesn't match");
                    }
                }
            } catch (Exception err) {
                throw new Exception("Something went wrong while validating the login", err);
            }
            return partyDTO;
        }

        public async Task ChangePassword(PersonPasswordDTO personPasswordDto)
        {
            // The repeat check runs before any database access, so a mismatch never touches the
            // person.
            if (personPasswordDto.Password != personPasswordDto.RepeatPassword)
            {
                throw new Exception("The supplied passwords do not match");
            }
            Person personToUpdate;
            PersonDTO personDTO;
            try
            {
                // The person is found by UserId here, whereas CreateLogin looks it up by PersonId.
                personToUpdate = await repository.GetByIdNoTracking(person => person.UserId == personPasswordDto.UserId);
                personDTO = new PersonDTO();
                personDTO.SetPassword(personPasswordDto.Password);
                personToUpdate.Password = personDTO.Password;
            }
            catch (Exception err)
            {
                throw new Exception("Could not set Login credentials", err);
            }

            try
            {
                await personRepository.Update(personToUpdate);
                personDTO = Mapper.Map<PersonDTO>(personToUpdate);
            }
            catch (Exception err)
            {
                throw new Exception("Could not persist Login credentials", err);
            }
        }

        public async Task UploadFileToRelationDossier(PersonDTO personDto, string folderPath, HttpPostedFile file)
        {
            Person person = Mapper.Map<Person>(personDto);
            Administration administration = await administrationRepository.FirstOrDefault(adm => adm.IsDefault == true);
            var administrationUri = new Uri(administration.DefaultRelationDossierWebUrl);
            string defaultSiteURL = "https://" + administrationUri.Authority;
            IQueryable<Dossier> existingPersonDossiers = dossierRepository.Search(d => d.AssociatedParty == person.Id);
            Dossier existingRelationDossier = null;
            // Only the first dossier of type "Relation" among the party's dossiers is used.
            foreach (Dossier dossier in existingPersonDossiers)
            {
                if (dossier.Type == "Relation")
                {
                    existingRelationDossier = dossier;
                    break;
                }
            }
            if (existingRelationDossier == null)
            {
                var parameters = new Dictionary<string, string>();
                parameters.Add("partyId", person.Id.ToString());
                parameters.Add("administrationId", administration.Id.ToString());
                // When none exists, the document-management service is asked to create one, and it
                // is then reloaded from the repository.
                GlobalExtensions.WebServiceMethods.CallSoapWebService(defaultSiteURL, GlobalExtensions.WebServices.DocumentManagement, "CreatePartyDossier", parameters);
                existingRelationDossier = dossierRepository.FirstNoTracking(d => d.AssociatedParty == person.Id && d.Type == "Relation");
            }
            
            string fileName = file.FileName;
            string fileContents;
            using (var memoryStream = new MemoryStream())
            {
                file.InputStream.CopyTo(memoryStream);
                // The whole upload is buffered in memory and sent as Base64 text.
                fileContents = Convert.ToBase64String(memoryStream.ToArray());
            }

            try
            {
                // A failed upload is retried once after the dossier is reloaded. A second failure
                // throws with the file name, the Base64 length, the folder and the library URL.
                AddFileToDocumentLibrary(existingRelationDossier, defaultSiteURL, folderPath, fileName, fileContents);
            }
            catch
            {
                try
                {
                    existingRelationDossier = dossierRepository.FirstNoTracking(d => d.AssociatedParty == person.Id && d.Type == "Relation");
                    AddFileToDocumentLibrary(existingRelationDossier, defaultSiteURL, folderPath, fileName, fileContents);
                }
                catch (Exception newErr)
                {
                    throw new Exception($"Error while uploading file {fileName} ({fileContents.Length} bytes) to folder {folderPath} in {existingRelationDossier?.DocumentLibraryUrl} | {newErr.Message}");
                }
            }
        }

        private void AddFileToDocumentLibrary(Dossier existingDossier, string siteUrl, string folderPath, string fileName, string fileContents) 
        {
            string uploadPath = siteUrl + existingDossier.DocumentLibraryUrl;
            if (folderPath != null)
            {
                if (!uploadPath.EndsWith("/") && !folderPath.StartsWith("/"))
                {
                    uploadPath += "/";
                }
                uploadPath += folderPath;
            }
            var addFileToDocumentLibraryParameters = new Dictionary<string, string>();
            addFileToDocumentLibraryParameters.Add("uploadPath", uploadPath);
            addFileToDocumentLibraryParameters.Add("fileName", fileName);
            addFileToDocumentLibraryParameters.Add("fileContents", fileContents);
            try
            {
                GlobalExtensions.WebServiceMethods.CallSoapWebService(siteUrl, GlobalExtensions.WebServices.DocumentManagement, "AddFileToDocumentLibrary", addFileToDocumentLibraryParameters);
            } catch (Exception err)
            {
                // The wrapping message records the computed path and the Base64 length, so a
                // failed call can be traced to its target.
                throw new Exception($"uploadPath: {uploadPath} | fileName: {fileName} | fileContents.Length: {fileContents.Length}", err);
            }
        } 
            

        public override void Dispose(bool disposing)
        {
            personRepository.Dispose(disposing);
            administrationRepository.Dispose(disposing);
            dossierRepository.Dispose(disposing);
            partyRepository.Dispose(disposing);
            base.Dispose(disposing);
        }


    }
}
