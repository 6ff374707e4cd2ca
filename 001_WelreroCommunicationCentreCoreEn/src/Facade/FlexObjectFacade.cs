/*
 * Provides data access for flex objects and for their images, types and classification links,
 * mapping between entities and DTOs with AutoMapper. Read methods query a repository and map the
 * results to DTO lists. Update methods first load the stored row without tracking, then apply
 * changes through the inherited repository. When the MutationLoggingEnabled setting is on, they
 * reread the row to compare the before and after states and pass the differences to the mutation
 * logger. Classification and image changes are saved one item at a time, and each item reloads the
 * flex object with the relevant collection included before adding to it and saving.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Repository;
using Welrero.CommunicationCentre.Core.EntityCore.Properties;

namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
    /// <summary>
    /// Generic over the DTO and entity types, so one implementation of update, classification,
    /// image and delete handling serves any pair of FlexObjectDTO and FlexObject subtypes, using
    /// the repository supplied by the base class for the flex objects themselves.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class FlexObjectFacade<TFlexObjectDTO, TFlexObjectEntity>
        : BaseFacade<TFlexObjectDTO, TFlexObjectEntity>
        where TFlexObjectDTO : FlexObjectDTO
        where TFlexObjectEntity : FlexObject
    {

        /// <summary>
        /// Used only to delete classification links by the link's own Id when a classification is
        /// removed.
        /// </summary>
        private Repository<BusinessObjectClassification> businessObjectClassificationRepository;

        private Repository<FlexObjectType> flexObjectTypeRepository;
        private Repository<Image> imageRepository;
        /// <summary>
        /// Receives each changed entity with its recorded mutations when logging is enabled;
        /// obtained once per facade from the shared factory.
        /// </summary>
        private readonly MutationLogger mutationLogger;

        public FlexObjectFacade()
        {
            // Each facade instance creates its own repositories for links, types and images.
            businessObjectClassificationRepository = new Repository<BusinessObjectClassification>();
            flexObjectTypeRepository = new Repository<FlexObjectType>();
            imageRepository = new Repository<Image>();
            mutationLogger = GlobalExtensions.MutationLogging.MutationLoggerFactory.GetInstance();
        }

        public async Task<IEnumerable<FlexObjectTypeDTO>> GetFlexObjectTypes()
        {
            // Loads every flex object type and maps the whole set; an empty table gives an empty
            // list.
            return
                Mapper.Map<List<FlexObjectTypeDTO>>(await flexObjectTypeRepository.GetAll());
        }

        public async Task DeleteImageById(Guid imageId)
        {
            await imageRepository.DeleteById(imageId);
        }

        public async Task<ImageDTO> GetImageById(Guid imageId)
        {
            // The image is read without change tracking, so the mapped DTO is not tied to the
            // context.
            return
                Mapper.Map<ImageDTO>(await imageRepository.GetByIdNoTracking(x => x.Id == imageId));
        }

        public List<ImageDTO> GetImagesForFlexObject(Guid flexObjectId)
        {
            return
                Mapper.Map<List<ImageDTO>>(imageRepository.Search(x => x.FlexObjectId == flexObjectId));
        }

        public async Task<IEnumerable<FlexObjectDTO>> GetByFlexObjectType(string type)
        {
            // Matches any type whose name contains the given text, so "Car" also matches
            // "Carrier". The method contains no await, so the search runs synchronously and a
            // completed task is returned.
            return
                Mapper.Map<List<FlexObjectDTO>>(repository.Search(x => x.FlexObjectType.Name.Contains(type)));
        }

        public List<FlexObjectPagedDTO> GetByNameForTable(string searchTerm)
        {
            // Substring match on the name, mapped to the table-row DTO.
            return
                Mapper.Map<List<FlexObjectPagedDTO>>(repository.Search(x => x.Name.Contains(searchTerm)));
        }

        public override async Task Update(TFlexObjectDTO dto)
        {
            try
            {
                // Untracked copy of the stored entity that serves as the mapping target.
                var flexObject = await repository.GetByIdNoTracking(p => p.Id == dto.Id);
                // Maps the DTO onto the stored entity, so any field the mapping does not set keeps
                // its stored value.
                var flexObjectToUpdate = Mapper.Map<TFlexObjectDTO, TFlexObjectEntity>(dto, flexObject);
                // Snapshot of the stored state taken before the save, read directly from the
                // context without tracking, for comparison with a second read after the save.
                var oldFlexObject = Mapper.Map<TFlexObjectEntity>(repository.GetCurrentContext().FlexObject.
                    AsNoTracking().FirstOrDefault(x => x.Id == dto.Id));
                await repository.Update(flexObjectToUpdate);

                if (Settings.Default.MutationLoggingEnabled)
                {
                    // Reread after saving, so the comparison is against what the database now
                    // holds.
                    var flexObjectFromDb =
                        Mapper.Map<TFlexObjectEntity>(repository.GetCurrentContext().FlexObject.
                            AsNoTracking().FirstOrDefault(x => x.Id == dto.Id));
                    // Property-level differences between the pre-save snapshot and the fresh read
                    // are attached to the fresh read before it is logged.
                    flexObjectFromDb.PropertyMutations.AddRange(GenericHelpers.
                        ProcessPropertyMutations(oldFlexObject, flexObjectFromDb));
                    mutationLogger.ProcessMutationsForLogging(flexObjectFromDb, Operation.FlexObjectUpdateSelf, Guid.Empty.ToString(), dto.Id);
                }
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        public virtual async Task UpdateWithClassifications(FlexObjectDTO flexObject, List<ClassificationDTO> classificationsToRemove, List<ClassificationDTO> classificationsToAdd)
        {
            // Snapshot taken before any change; it supplies the existing classifications and the
            // old state for the collection comparison at the end.
            var flexObjectFromDb  = await repository.GetByIdNoTracking(p => p.Id == flexObject.Id);
            var flexObjectToUpdate = Mapper.Map<TFlexObjectEntity>(flexObject);
            // As this is a put request, it doesn't include the classifications
            flexObjectToUpdate.Classifications = flexObjectFromDb.Classifications;
            // Are there classifications that need to be added
            if (classificationsToAdd.Count != 0)
            {
                for (var i = 0; i < classificationsToAdd.Count; i++)
                {
                    var classificationId = classificationsToAdd[i].Id;// As we need to add a new relationship, we need to get the classification object, that way EF knows it already exists and only creates a new BusinessObjectClassification
                    var flexObjectId = flexObjectFromDb.Id;   // We must also get the flex object from the database, adding the new relationship and saving. This way EF doesn't try to create a new classification object
                    // Reloaded on every pass with Classifications included, so the new link joins
                    // a tracked collection.
                    var flexObjectCurrentState = await repository.GetWithIncludedCollection(p => p.Id == flexObjectId, nameof(FlexObject.Classifications));
                    // Single throws if no classification, or more than one, has this id.
                    var classificationObject = repository.GetCurrentContext().Classification.Single(c => c.Id == classificationId);
                    var newClassificationRelationship = new BusinessObjectClassification();
                    // Each link gets a fresh Guid as its own key, separate from the flex object
                    // and classification ids.
                    newClassificationRelationship.Id = Guid.NewGuid();
                    newClassificationRelationship.Classification = classificationObject;
                    newClassificationRelationship.FlexObject = flexObjectCurrentState;
                    flexObjectCurrentState.Classifications.Add(newClassificationRelationship);
                    // One save per classification; adding three classifications means three
                    // reloads and three saves.
                    await repository.SaveAsync();
                }
            }
            // Are there classifications that need to be removed?
            if (classificationsToRemove.Count != 0)
            {
                for (var i = 0; i < classificationsToRemove.Count; i++)
                {
                    var classificationId = classificationsToRemove[i].Id;
                    var flexObjectId = flexObjectFromDb.Id;
                    var flexObjectCurrentState = await repository.GetWithIncludedCollection(p => p.Id == flexObjectId, nameof(FlexObject.Classifications));
                    // SingleOrDefault gives null when the object has no link to this
                    // classification, so removing an unlinked one does nothing. It throws if two
                    // links point to the same classification.
                    var currentClassificationRelationship = flexObjectCurrentState.Classifications.SingleOrDefault(p => p.Classification.Id == classificationId);
                    if (currentClassificationRelationship != null)
                    {
                        // The link row is deleted by its own Id through the link repository.
                        await businessObjectClassificationRepository.DeleteById(currentClassificationRelationship.Id);
                    }
                }
            }
            if (Settings.Default.MutationLoggingEnabled)
            {
                // Fresh untracked read taken after all adds and removals; compared with the
                // opening snapshot to find which collection entries changed.
                var flexObjectFromDbForMutation = Mapper.Map<TFlexObjectEntity>(repository.GetCurrentContext().FlexObject.
                    AsNoTracking().FirstOrDefault(x => x.Id == flexObject.Id));
                flexObjectToUpdate.CollectionMutations.AddRange(GenericHelpers.
                    ProcessCollectionMutations(flexObjectFromDb, flexObjectFromDbForMutation));
                mutationLogger.ProcessMutationsForLogging(flexObjectToUpdate, Operation.FlexObjectUpdateSelf, Guid.Empty.ToString(), flexObject.Id);
            }
        }

        /// <summary>
        /// Same sequence as UpdateWithClassifications, but for at most one classification to add
        /// and one to remove. A null argument skips that step, and the work is done on the base
        /// FlexObject type.
        /// </summary>
        public virtual async Task UpdateWithSingleClassification(FlexObjectDTO flexObject, ClassificationDTO classificationToRemove,
                        ClassificationDTO classificationToAdd)
        {
            var flexObjectFromDb = await repository.GetByIdNoTracking(fo => fo.Id == flexObject.Id) as FlexObject;
            var flexObjectToUpdate = Mapper.Map<FlexObject>(flexObject);
            // As this is a put request, it doesn't include the classifications
            flexObjectToUpdate.Classifications = flexObjectFromDb.Classifications;
            // Are there classifications that need to be added
            if (classificationToAdd != null)
            {
                var classificationId = classificationToAdd.Id;// As we need to add a new relationship, we need to get the classification object, that way EF knows it already exists and only creates a new BusinessObjectClassification
                var flexObjectId = flexObjectFromDb.Id;   // We must also get the flex object from the database, adding the new relationship and saving. This way EF doesn't try to create a new classification object
                // Reloaded with Classifications included, so the new link is added to a tracked
                // collection.
                var flexObjectCurrentState = await repository.GetWithIncludedCollection(fo => fo.Id == flexObjectId, nameof(FlexObject.Classifications)) as FlexObject;
                var classificationObject = repository.GetCurrentContext().Classification.Single(c => c.Id == classificationId);
                var newClassificationRelationship = new BusinessObjectClassification();
                newClassificationRelationship.Id = Guid.NewGuid();
                newClassificationRelationship.Classification = classificationObject;
                newClassificationRelationship.FlexObject = flexObjectCurrentState;
                flexObjectCurrentState.Classifications.Add(newClassificationRelationship);
                await repository.SaveAsync();
            }
            // Are there classifications that need to be removed?
            if (classificationToRemove != null)
            {
                var classificationId = classificationToRemove.Id;
                var flexObjectId = flexObjectFromDb.Id;
                var flexObjectCurrentState = await repository.GetWithIncludedCollection(fo => fo.Id == flexObjectId, nameof(FlexObject.Classifications)) as FlexObject;
                // Null when the object has no link to this classification, in which case nothing
                // is deleted.
                var currentClassificationRelationship = flexObjectCurrentState.Classifications.SingleOrDefault(p => p.Classification.Id == classificationId);
                if (currentClassificationRelationship != null)
                {
                    await businessObjectClassificationRepository.DeleteById(currentClassificationRelationship.Id);
                }
            }
            if (Settings.Default.MutationLoggingEnabled)
            {
                var flexObjectFromDbForMutation = Mapper.Map<FlexObject>(repository.GetCurrentContext().FlexObject.
                    AsNoTracking().FirstOrDefault(x => x.Id == flexObject.Id));
                // Collection differences between the opening snapshot and the fresh read are
                // attached to the fresh read itself, which is then logged.
                flexObjectFromDbForMutation.CollectionMutations.AddRange(GenericHelpers.
                    ProcessCollectionMutations(flexObjectFromDb, flexObjectFromDbForMutation));
                mutationLogger.ProcessMutationsForLogging(flexObjectFromDbForMutation, Operation.FlexObjectUpdateSelf, Guid.Empty.ToString(), flexObject.Id);
            }
        }

        /// <summary>
        /// Each image DTO becomes a new Image added to the reloaded Images collection, with one
        /// save per image; two images mean two reloads and two saves.
        /// </summary>
        public virtual async Task UpdateAddImages(FlexObjectDTO flexObject, List<ImageDTO> imagesToAdd)
        {
            var flexObjectFromDb = await repository.GetByIdNoTracking(p => p.Id == flexObject.Id);
            var flexObjectToUpdate = Mapper.Map<TFlexObjectEntity>(flexObject);
            // As this is a put request, it doesn't include the images
            flexObjectToUpdate.Images = flexObjectFromDb.Images;
            // Update images
            if (imagesToAdd.Count != 0)
            {
                for (var i = 0; i < imagesToAdd.Count; i++)
                {
                    var imageId = imagesToAdd[i].Id;
                    var flexObjectId = flexObjectFromDb.Id;   // We must also get the flex object from the database, because we would be adding a new "unique" image
                    // Reloaded with Images included, so the added image is tracked as part of the
                    // collection.
                    var organizationCurrentState = await repository.GetWithIncludedCollection(p => p.Id == flexObjectId, nameof(FlexObject.Images));
                    organizationCurrentState.Images.Add(Mapper.Map<Image>(imagesToAdd[i]));
                    await repository.SaveAsync();
                }
            }
            if (Settings.Default.MutationLoggingEnabled)
            {
                var flexObjectFromDbForMutation = Mapper.Map<TFlexObjectEntity>(repository.GetCurrentContext().FlexObject.
                    AsNoTracking().FirstOrDefault(x => x.Id == flexObject.Id));
                flexObjectToUpdate.CollectionMutations.AddRange(GenericHelpers.
                    ProcessCollectionMutations(flexObjectFromDb, flexObjectFromDbForMutation));
                mutationLogger.ProcessMutationsForLogging(flexObjectToUpdate, Operation.FlexObjectUpdateSelf, Guid.Empty.ToString(), flexObject.Id);
            }
        }

        public virtual async Task Delete(TFlexObjectDTO entity)
        {
            // The object is loaded with its characteristic values, parties and classifications
            // included, so those collections are tracked together with it when it is deleted.
            var entityToDelete =
                await repository.GetWithIncludedCollections(fo => fo.Id == entity.Id,
                new string[] { nameof(FlexObject.CharacteristicValues),
                               nameof(FlexObject.Parties),
                               nameof(FlexObject.Classifications)});
            await repository.Delete(entityToDelete);
            if (Settings.Default.MutationLoggingEnabled)
            {
                // Represents the after state for the log: a blank FlexObject carrying only the
                // deleted object's Id.
                var flexObjectFromDbForMutation = new FlexObject { Id = entityToDelete.Id };
                entityToDelete.PropertyMutations.AddRange(GenericHelpers.
                    ProcessPropertyMutations(entityToDelete, flexObjectFromDbForMutation));
                mutationLogger.ProcessMutationsForLogging(entityToDelete, Operation.FlexObjectDelete, Guid.Empty.ToString(), entityToDelete.Id);
            }
        }
    }
}
