/*
 * Provides a generic service layer between a DTO type and its entity type. Reads go through a
 * Repository<TEntity> and are mapped back to DTOs with AutoMapper. Writes map the DTO to an
 * entity, stamp audit fields, persist it, and can pass property changes to a mutation logger. A
 * second repository over stored Predicate records selects entities by a saved code, either as LINQ
 * expression text or as SQL that yields ids, and the shared paging method then applies it. The
 * MutationLoggingEnabled setting is read on each Add, Update, Delete and DeleteById call and
 * decides whether logging happens.
 */
using AutoMapper;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;
using static Welrero.CommunicationCentre.Core.EntityCore.Extensions.GlobalExtensions.MutationLogging;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Models.DTO;
using Welrero.CommunicationCentre.Core.EntityCore.Models.Query;
using Welrero.CommunicationCentre.Core.EntityCore.Repository;
using Welrero.CommunicationCentre.Core.EntityCore.Properties;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using System.Web;

namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
    /// <summary>
    /// TDTO needs an Id (Update reads dto.Id), and TEntity needs an Id and PropertyMutations, both
    /// reached through its constraints.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class BaseFacade<TDTO, TEntity> : IFacade<TDTO> where TDTO : class, IBusinessObject where TEntity : BaseEntity, IBusinessObject
    {
        #region Constructor
        /// <summary>
        /// Both repositories use their default connection, and the mutation logger comes from the
        /// factory.
        /// </summary>
        public BaseFacade()
        {
            repository = new Repository<TEntity>();
            predicateRepository = new Repository<Predicate>();
            mutationLogger = MutationLoggerFactory.GetInstance();
        }

        /// <summary>
        /// Wired like the parameterless constructor, except that both the entity repository and the
        /// predicate repository receive the given connection string; the logger does not.
        /// </summary>
        public BaseFacade(string overrideConnectionString)
        {
            repository = new Repository<TEntity>(overrideConnectionString);
            predicateRepository = new Repository<Predicate>(overrideConnectionString);
            mutationLogger = MutationLoggerFactory.GetInstance();
        }

        #endregion

        #region Public Methods
        public virtual async Task<List<TDTO>> GetAll()
        {
            var result = await repository.GetAll();
            return Mapper.Map<List<TDTO>>(result);
        }

        /// <summary>
        /// Same as GetAll, but goes through the repository's no-tracking read.
        /// </summary>
        public virtual async Task<List<TDTO>> GetAllNoTracking()
        {
            var result = await repository.GetAllNoTracking();
            return Mapper.Map<List<TDTO>>(result);
        }

        /// <summary>
        /// The search result is mapped straight into a list, so the query runs inside this call and
        /// not later in the caller.
        /// </summary>
        public virtual List<TDTO> GetAllByPredicate(System.Linq.Expressions.Expression<System.Func<TEntity, Boolean>> predicate)
        {
            return Mapper.Map<List<TDTO>>(repository.Search(predicate));
        }

        /// <summary>
        /// Pages are 1-based, and a missing page means the first one. For example, page 3 with
        /// pageSize 10 gives skip 20, which returns rows 21 to 30 after ordering. orderBy is a
        /// System.Linq.Dynamic.Core ordering string, so it must name members of TEntity.
        /// </summary>
        public virtual List<TDTO> GetAllByPredicatePaged(string orderBy, int pageSize = 10, System.Nullable<int> page = null, List<Guid> queryResult = null, System.Linq.Expressions.Expression<System.Func<TEntity, Boolean>> predicate = null)
        {
            if (!page.HasValue)
                page = 1;

            int skip = (page.Value - 1) * pageSize;
            // Without an id list, only the predicate filters, and a null predicate is passed to
            // Search as it is.
            if (null == queryResult)
            {
                return Mapper.Map<List<TDTO>>(repository.Search(predicate).OrderBy(orderBy).Skip(skip).Take(pageSize));
            }

            if(predicate == null)
            {
                // With an id list and no predicate, only rows whose Id appears in queryResult are
                // kept.
                return Mapper.Map<List<TDTO>>(repository.Search(p => queryResult.Contains(p.Id)).OrderBy(orderBy).Skip(skip).Take(pageSize));
            }
            else if(predicate != null && queryResult != null)
            {
                // With both filters, the id restriction comes first and the predicate is added as
                // a further Where, so a row must satisfy both.
                return Mapper.Map<List<TDTO>>(repository
                                              .Search(p => queryResult.Contains(p.Id)).AsQueryable().Where(predicate)
                                              .OrderBy(orderBy)
                                              .Skip(skip).Take(pageSize));
            }
            else
            {
                return Mapper.Map<List<TDTO>>(repository.Search(p => queryResult.Contains(p.Id)).OrderBy(orderBy).Skip(skip).Take(pageSize));
            }
        }

        /// <summary>
        /// Looks up a stored Predicate by Code and runs it according to its Type. It returns null
        /// in three cases: the code is unknown, no branch matches (for example a Linq predicate
        /// combined with a caller predicate), or the SQL result is not a List&lt;Guid&gt;.
        /// </summary>
        public virtual async Task<List<TDTO>> GetAllBySelectionPredicate(string selectionCode, string orderBy, int page, int pageSize = 10, System.Linq.Expressions.Expression<System.Func<TEntity, Boolean>> predicate = null)
        {
            var predicateFromDB = await this.predicateRepository.FirstOrDefault(x => x.Code == selectionCode);
            if(predicateFromDB != null)
            {
                if(predicateFromDB.Type == "Linq" && predicate == null)
                {
                    // GetPredicate turns the stored expression text into an expression over
                    // TEntity, which is then paged without an id list.
                    var queryablePredicate = predicateFromDB.Expression.GetPredicate<TEntity>();
                    var result = GetAllByPredicatePaged(orderBy, pageSize, page, null, queryablePredicate);
                    if (result != null)
                        return result;
                }
                else if(predicate != null && predicateFromDB.Type == "SQL")                                   
                {
                    bool isAggregationPredicate = true;
                    // The stored SQL is run by the helper. The cast with 'as' gives null for any
                    // result that is not a List<Guid>, and that ends the call with null.
                    var selectionResults = new SQLFunctionHelper().ExecuteSQLQuery(predicateFromDB.Expression, null, isAggregationPredicate) as List<System.Guid>;                    
                    if (selectionResults == null)
                        return null;
                    
                    // The paging method combines the ids from SQL with the caller's predicate, so
                    // each returned row must match both.
                    var result = GetAllByPredicatePaged(orderBy, pageSize, page, selectionResults, predicate);
                    if (result != null)
                        return result;
                }
                else if (predicateFromDB.Type == "SQL")
                {
                    bool isAggregationPredicate = true;
                    var selectionResults = new SQLFunctionHelper().ExecuteSQLQuery(predicateFromDB.Expression, null, isAggregationPredicate) as List<System.Guid>;                    
                    if (selectionResults == null)
                        return null;
                    
                    // Only the ids from SQL filter the rows here.
                    var result = GetAllByPredicatePaged(orderBy, pageSize, page, selectionResults);
                    if (result != null)
                        return result;
                }
            }

            return null;
        }

        public virtual async Task<TDTO> GetById(object id)
        {
            var result = await repository.GetById(id);
            return Mapper.Map<TDTO>(result);
        }

        public virtual async Task<TDTO> GetByIdWithNoTracking(Guid id)
        {
            // Builds an equality expression on the property looked up by the name Id, compared as
            // a Guid.
            var linqExpression = typeof(TEntity).GetProperty("Id").PropertyEquals<TEntity, Guid>(id);
            var result = await repository.GetByIdNoTracking(linqExpression);
            return Mapper.Map<TDTO>(result);
        }

        public virtual async Task<bool> Exists(string propertyName, object propertyValue)
        {
            // The property is given by name as a string, so a name TEntity lacks is only noticed
            // at run time.
            var linqExpression = propertyName.PropertyEquals<TEntity>(propertyValue);
            return await repository.Exists(linqExpression);
        }

        public virtual async Task<bool> Exists(System.Linq.Expressions.Expression<System.Func<TEntity, Boolean>> predicate)
        {
            return await repository.Exists(predicate);
        }

        /// <summary>
        /// Resolves an entity from an external id in one of two ways. If the current web user has a
        /// party id and an external supplier id other than -1, the ExternalSupplierParty link for
        /// that supplier and external id is found, and its PartyId is used as the entity Id; if
        /// there is no link, the result stays null. In every other case, including calls outside a
        /// web request, the entity's own ExternalId property is matched.
        /// </summary>
        public virtual TDTO GetByExternalId(string externalId)
        {
            PropertyInfo property = typeof(TEntity).GetProperty("ExternalId");
            var linqExpression = property.PropertyEquals<TEntity, string>(externalId);
            // This repository is created on each call with the default constructor.
            Repository<ExternalSupplierParty> externalSupplierPartyRepository = new Repository<ExternalSupplierParty>();

            TDTO result = null;

            //If the user is part of an External Supplier - pass his Id as a filter
            Guid partyId = System.Web.HttpContext.Current == null ? Guid.Empty : System.Web.HttpContext.Current.User.Identity.GetPartyId();
            // Set as soon as the user has a supplier id, whether or not a link row is found, so
            // the ExternalId match below is skipped.
            bool externalPartySupplierFound = false;

            if (partyId != Guid.Empty)
            {
                // -1 means there is no supplier, and it is also used when no HTTP context exists.
                int externalSupplierId = System.Web.HttpContext.Current == null ? -1 : System.Web.HttpContext.Current.User.Identity.GetExternalSupplierId();
                if(externalSupplierId != -1)
                {
                    externalPartySupplierFound = true;
                    var query = externalSupplierPartyRepository.Search(x => x.ExternalSupplier.Id == externalSupplierId
                        && x.ExternalId == externalId).FirstOrDefault();
                    if(query != null)
                    {
                        var externalIdExpression = typeof(TEntity).GetProperty("Id").PropertyEquals<TEntity, Guid>(query.PartyId);
                        result = Mapper.Map<TDTO>(repository.Search(externalIdExpression).FirstOrDefault());
                    }                    
                }                
            }

            if (partyId == Guid.Empty || externalPartySupplierFound == false)
            {
                result = Mapper.Map<TDTO>(repository.Search(linqExpression).FirstOrDefault());
            }

            return result;
        }

        public virtual List<TDTO> GetByName(object searchTerm)
        {
            PropertyInfo property = typeof(TEntity).GetProperty("Name");
            // Matches Name through the equality expression built by PropertyEquals.
            var linqExpression = property.PropertyEquals<TEntity, object>(searchTerm);
            return Mapper.Map<List<TDTO>>(repository.Search(linqExpression));
        }

        public virtual List<TDTO> GetByNamePaged(object searchTerm, string orderBy, int pageSize = 10, System.Nullable<int> page = null)
        {
            if (!page.HasValue)
                page = 1;

            // Same page math as GetAllByPredicatePaged: page 2 with pageSize 25 gives skip 25.
            int skip = (page.Value - 1) * pageSize;
            PropertyInfo property = typeof(TEntity).GetProperty("Name");
            var nameExpression = property.PropertyEquals<TEntity, object>(searchTerm);
            return Mapper.Map<List<TDTO>>(repository.Search(nameExpression).OrderBy(orderBy).Skip(skip).Take(pageSize));
        }

        public virtual async Task<TDTO> GetByPredicate(System.Linq.Expressions.Expression<System.Func<TEntity, Boolean>> predicate)
        {
            var result = await repository.FirstOrDefault(predicate);
            return Mapper.Map<TDTO>(result);
        }

        /// <summary>
        /// InitializeScalarProperties runs on the DTO before mapping, so whatever it sets reaches
        /// the entity. An IMainObject entity gets UpdatedOn set to local time, and UpdatedById set
        /// to the web user's name, or "Unknown" when any part of the HTTP context chain is null.
        /// </summary>
        public virtual async Task<TDTO> Add(TDTO entity)
        {
            entity.InitializeScalarProperties();
            TEntity entityToAdd = Mapper.Map<TEntity>(entity);

            if(entityToAdd is IMainObject)
            {
                (entityToAdd as IMainObject).UpdatedOn = DateTime.Now;
                (entityToAdd as IMainObject).UpdatedById = System.Web.HttpContext.Current?.User?.Identity?.Name ?? "Unknown";
            }
            await repository.Add(entityToAdd);

            if (Settings.Default.MutationLoggingEnabled)
            {
                // For an add, the before state is a fresh TEntity carrying only the new Id, and
                // ProcessPropertyMutations compares it with the added entity. This runs after
                // repository.Add, so the Id is the one the entity holds after persisting.
                var oldEntity = (TEntity)Activator.CreateInstance(typeof(TEntity)); oldEntity.Id = entityToAdd.Id;
                entityToAdd.PropertyMutations.AddRange(oldEntity.ProcessPropertyMutations<TEntity>(entityToAdd));
                mutationLogger.ProcessMutationsForLogging(entityToAdd, Operation.Add, System.Guid.Empty.ToString(), entityToAdd.Id);
            }
            // The caller's DTO is returned after initialization; the stored entity is not mapped
            // back into it.
            return entity;
        }

        /// <summary>
        /// Loads the stored row by dto.Id and maps the DTO onto it, so entity properties the DTO
        /// does not map keep their stored values. When logging is on, a separate copy is loaded
        /// first as the before state, because mapping overwrites the instance loaded second.
        /// </summary>
        public virtual async Task Update(TDTO dto)
        {  

            try 
            {
                TEntity oldEntity = null;
                if (Settings.Default.MutationLoggingEnabled)
                {
                    oldEntity = await repository.GetByIdNoTracking(o => o.Id == dto.Id);
                }

                TEntity entity = await repository.GetByIdNoTracking(o => o.Id == dto.Id);
                TEntity entityToUpdate = Mapper.Map<TDTO, TEntity>(dto, entity);

                if(entityToUpdate is IMainObject)
                {
                    (entityToUpdate as IMainObject).UpdatedOn = DateTime.Now;
                    (entityToUpdate as IMainObject).UpdatedById = System.Web.HttpContext.Current?.User?.Identity?.Name ?? "Unknown";
                }
             
                await repository.Update(entityToUpdate);

                if (Settings.Default.MutationLoggingEnabled)
                {
                    // Mutations are computed after the repository update, comparing the before
                    // copy with the updated entity.
                    entityToUpdate.PropertyMutations.AddRange(oldEntity.ProcessPropertyMutations<TEntity>(entityToUpdate));
                    mutationLogger.ProcessMutationsForLogging(entityToUpdate, Operation.Update, System.Guid.Empty.ToString(), dto.Id);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// The DTO's values, not the stored row, feed the log. Here the deleted entity is the
        /// receiver and the blank instance with the same Id is the argument, the reverse of Add.
        /// </summary>
        public virtual async Task Delete(TDTO entity)
        {
            TEntity entityToDelete = Mapper.Map<TEntity>(entity);
            if (Settings.Default.MutationLoggingEnabled)
            {
                var oldEntity = (TEntity)Activator.CreateInstance(typeof(TEntity)); oldEntity.Id = entityToDelete.Id;
                entityToDelete.PropertyMutations.AddRange(entityToDelete.ProcessPropertyMutations<TEntity>(oldEntity));
                mutationLogger.ProcessMutationsForLogging(entityToDelete, Operation.Delete, System.Guid.Empty.ToString(), entityToDelete.Id);
            }

            await repository.Delete(entityToDelete);
        }

        /// <summary>
        /// The row is loaded only when logging is on, because the log needs its values. With
        /// logging off, the repository deletes by id directly.
        /// </summary>
        public virtual async Task DeleteById(object id)
        {
            var mutationLoggingEnabled = Settings.Default.MutationLoggingEnabled;

            TEntity entityToDelete = null;
            if (mutationLoggingEnabled)
            {
                entityToDelete = await repository.GetById(id);
            }

            if (mutationLoggingEnabled)
            {
                var oldEntity = (TEntity)Activator.CreateInstance(typeof(TEntity)); oldEntity.Id = entityToDelete.Id;
                entityToDelete.PropertyMutations.AddRange(entityToDelete.ProcessPropertyMutations<TEntity>(oldEntity));
                mutationLogger.ProcessMutationsForLogging(entityToDelete, Operation.Delete, System.Guid.Empty.ToString(), entityToDelete.Id);
            }

            await repository.DeleteById(id);
        }

        public virtual async Task SaveAsync()
        {
            // Saves through the entity repository only; the predicate repository is not saved
            // here.
            await repository.SaveAsync();
        }

        public virtual void Dispose(bool disposing)
        {
            // Disposes only the entity repository.
            repository.Dispose(disposing);
        }
        #endregion

        #region Private Member
        /// <summary>
        /// Public, so code outside the class can reach the entity repository directly.
        /// </summary>
        public Repository<TEntity> repository;
        /// <summary>
        /// Holds the stored selection predicates that GetAllBySelectionPredicate reads by Code.
        /// </summary>
        private Repository<Predicate> predicateRepository;
        /// <summary>
        /// Used by the write methods only while mutation logging is enabled.
        /// </summary>
        private readonly Extensions.MutationLogger mutationLogger;
        #endregion
    }
}
