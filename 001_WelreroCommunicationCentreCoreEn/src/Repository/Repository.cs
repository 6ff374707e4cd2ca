/*
 * Wraps an Entity Framework 6 context in a generic repository: reads come back as tracked
 * entities, untracked entities, or deferred queries. Writes save straight away and return only
 * after the context has been saved. Add, Update and UpdateSynchronously first stamp audit fields
 * on IBusinessObject and IMainObject entities, using the current web user's name or "Unknown". All
 * methods share one context and DbSet, so entities tracked by one call are seen by later calls
 * until Dispose(true) releases the context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Web;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Validation;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;

namespace Welrero.CommunicationCentre.Core.EntityCore.Repository
{
    [ExcludeFromCodeCoverage]
    public class Repository<T> where T : class
    {
        /// <summary>
        /// Shared by every method; also handed out by GetCurrentContext so callers can work in the
        /// same unit of work.
        /// </summary>
        private TalvoLixEntities context;
        private DbSet<T> dbSet;

        /// <summary>
        /// Each constructor binds dbSet to T's set and turns automatic change detection on, even
        /// for a caller-supplied context.
        /// </summary>
        public Repository()
        {
            context = new TalvoLixEntities();
            dbSet = context.Set<T>();
            context.Configuration.AutoDetectChangesEnabled = true;
        }

        public Repository(string overrideConnectionString)
        {
            context = new TalvoLixEntities(overrideConnectionString);
            dbSet = context.Set<T>();
            context.Configuration.AutoDetectChangesEnabled = true;
        }

        /// <summary>
        /// Lets several repositories share one context so their pending changes commit in a single
        /// save.
        /// </summary>
        public Repository(TalvoLixEntities context)
        {
            this.context = context;
            dbSet = context.Set<T>();
            context.Configuration.AutoDetectChangesEnabled = true;
        }

        /// <summary>
        /// Untracked, so the check never adds entities to the context.
        /// </summary>
        public virtual async Task<bool> Exists(Expression<Func<T, bool>> predicate)
        {
            return await dbSet.AsNoTracking().AnyAsync(predicate);
        }

        /// <summary>
        /// Deferred and unordered: the rows returned depend on the store, and the query runs only
        /// when the caller enumerates.
        /// </summary>
        public IEnumerable<T> GetTop(int amountToGet)
        {
            return dbSet.Take(amountToGet);
        }

        public virtual async Task<List<T>> GetAll()
        {
            return await dbSet.ToListAsync();
        }

        public virtual async Task<List<T>> GetAllNoTracking()
        {
            return await dbSet.AsNoTracking().ToListAsync();
        }

        /// <summary>
        /// Find checks entities already tracked by the context before querying the database, and
        /// yields null when no row has the key.
        /// </summary>
        public virtual async Task<T> GetById(object Id)
        {
            return await dbSet.FindAsync(Id);
        }

        public virtual async Task<T> GetByIdNoTracking(Expression<Func<T, bool>> predicate)
        {
            return await dbSet.AsNoTracking().FirstOrDefaultAsync(predicate);
        }

        /// <summary>
        /// SingleAsync throws if zero or more than one row matches, unlike the FirstOrDefault
        /// variants, which yield null.
        /// </summary>
        public virtual async Task<T> GetWithIncludedCollection(Expression<Func<T, bool>> predicate, string includeCollectionString)
        {
            dbSet = context.Set<T>();
            return await dbSet.Include(includeCollectionString).SingleAsync(predicate);
        }

        /// <summary>
        /// Runs one tracked query per include path and returns the last result. Tracked results
        /// resolve to the same instance, so navigations loaded by earlier passes stay attached. An
        /// empty array runs no query and returns null.
        /// </summary>
        public virtual async Task<T> GetWithIncludedCollections(Expression<Func<T, bool>> predicate, string[] includeCollectionsString)
        {
            dbSet = context.Set<T>();
            T dbqueryResults = null;
            for (int i = 0; i < includeCollectionsString.Length; i++)
                dbqueryResults = await dbSet.Include(includeCollectionsString[i]).SingleAsync(predicate);

            return dbqueryResults;
        }

        public TalvoLixEntities GetCurrentContext()
        {
            return context;
        }

        public virtual T FirstNoTracking(Expression<Func<T, bool>> predicate)
        {
            return dbSet.AsNoTracking().FirstOrDefault(predicate);
        }

        public virtual async Task<T> FirstOrDefault(Expression<Func<T, bool>> predicate)
        {
            return await dbSet.FirstOrDefaultAsync(predicate);
        }

        /// <summary>
        /// Where only builds the query, so database errors surface later, when the caller
        /// enumerates it, not inside this try.
        /// </summary>
        public IQueryable<T> Search(Expression<Func<T, bool>> predicate)
        {
            try
            {
                return dbSet.Where(predicate);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public IQueryable<T> SearchNoTracking(Expression<Func<T, bool>> predicate)
        {
            return dbSet.AsNoTracking().Where(predicate).AsQueryable();
        }

        /// <summary>
        /// Audit fields are filled only where the entry doesn't already report them as modified, so
        /// values the caller set explicitly are kept. Example: CreatedOn flagged modified keeps its
        /// value, while LastModifiedOn still gets DateTime.Now.
        /// </summary>
        public async Task<T> Add(T entity)
        {
            var bo = entity as IBusinessObject;
            var entry = context.Entry(entity);
            if (bo != null)
            {
                if (!entry.Property("CreatedOn").IsModified)
                {
                    bo.CreatedOn = DateTime.Now;
                }
                if (!entry.Property("CreatedById").IsModified)
                {
                    // ModifiedById is set here too, and may be set again by the ModifiedById check
                    // below to the same name.
                    bo.CreatedById = HttpContext.Current?.User?.Identity?.Name ?? "Unknown";
                    bo.ModifiedById = HttpContext.Current?.User?.Identity?.Name ?? "Unknown";
                }
                if (!entry.Property("LastModifiedOn").IsModified)
                {
                    bo.LastModifiedOn = DateTime.Now;
                }
                if (!entry.Property("ModifiedById").IsModified)
                {
                    bo.ModifiedById = HttpContext.Current?.User?.Identity?.Name ?? "Unknown";
                }
            }

            // Main objects always get UpdatedOn and UpdatedById overwritten, with no modified
            // check.
            if (bo is IMainObject m)
            {
                m.UpdatedOn = DateTime.Now;
                m.UpdatedById = HttpContext.Current?.User?.Identity?.Name ?? "Unknown";
            }
            dbSet.Add(entity);

            try
            {
                await SaveAsync();
            }
            catch (DbUpdateException ex)
            {
                string errorMessage = ex.InnerException?.InnerException?.Message;
                throw new Exception($"{ex.Message} | {errorMessage}", ex);
            }
            catch (DbEntityValidationException ex)
            {
                // Builds one line per failing property across all invalid entities, e.g.
                // "Property: Name | Error message: ..." followed by CRLF.
                string errorMessage = null;
                foreach (var validationResult in ex.EntityValidationErrors)
                {

                    if (!validationResult.IsValid)
                    {
                        foreach (var item in validationResult.ValidationErrors)
                        {
                            errorMessage += $"Property: {item.PropertyName} | Error message: {item.ErrorMessage}" + "\r\n";
                        }
                    }
                }
                throw new Exception(errorMessage, ex);
            }

            return entity;
        }

        /// <summary>
        /// Loads the entity first so Delete can mark a tracked instance as Deleted.
        /// </summary>
        public async Task DeleteById(object Id)
        {
            T entity = await dbSet.FindAsync(Id);
            await Delete(entity);
        }

        /// <summary>
        /// Uses the Migrations AddOrUpdate extension, which matches on the key to insert or update.
        /// It skips the audit stamping done by Add and Update.
        /// </summary>
        public async Task AddOrUpdate(T entity)
        {
            try
            {
                dbSet.AddOrUpdate(entity);
                await SaveAsync();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same stamping as Add but only for modification fields; creation fields are left alone.
        /// </summary>
        public async Task Update(T entity)
        {
            try
            {
                var bo = entity as IBusinessObject;
                var entry = context.Entry(entity);
                if (bo != null)
                {
                    if (!entry.Property("LastModifiedOn").IsModified)
                    {
                        bo.LastModifiedOn = DateTime.Now;
                    }
                    if (!entry.Property("ModifiedById").IsModified)
                    {
                        bo.ModifiedById = HttpContext.Current?.User?.Identity?.Name ?? "Unknown";
                    }
                }

                if (bo is IMainObject m)
                {
                    m.UpdatedOn = DateTime.Now;
                    m.UpdatedById = HttpContext.Current?.User?.Identity?.Name ?? "Unknown";
                }

                // Modified state makes the save write every mapped column, not only changed ones,
                // and attaches a detached entity.
                entry.State = EntityState.Modified;
                await SaveAsync();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Validation failures are written to the console, one header per entity followed by one
        /// line per property, then rethrown unchanged.
        /// </summary>
        public async Task SaveAsync()
        {
            try
            {
                await context.SaveChangesAsync();
            }
            catch (DbEntityValidationException dbEx)
            {
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    Console.WriteLine($"Entity of type \"{validationErrors.Entry.Entity.GetType().Name}\" in state \"{validationErrors.Entry.State}\" has the following validation errors:");
                    foreach (var validationError in validationErrors.ValidationErrors)
                        Console.WriteLine($"- Property: \"{validationError.PropertyName}\", Error: \"{validationError.ErrorMessage}\"");
                }
                throw;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Disposes the context only when disposing is true, including a context passed in by the
        /// caller, which then can't be used by other repositories sharing it.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposing) context.Dispose();
        }

        /// <summary>
        /// Marking the entry Deleted attaches a detached entity first. The save runs straight on
        /// the context, bypassing SaveAsync's validation logging.
        /// </summary>
        public async Task Delete(T entity)
        {
            context.Entry(entity).State = EntityState.Deleted;
            try
            {
                await context.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Blocking twin of Update: same audit stamping and Modified state, saved through Save.
        /// </summary>
        public void UpdateSynchronously(T entity)
            {
                try
                {
                    var bo = entity as IBusinessObject;
                    var entry = context.Entry(entity);
                    if (bo != null)
                    {
                        if (!entry.Property("LastModifiedOn").IsModified)
                        {
                            bo.LastModifiedOn = DateTime.Now;
                        }
                        if (!entry.Property("ModifiedById").IsModified)
                        {
                            bo.ModifiedById = HttpContext.Current?.User?.Identity?.Name ?? "Unknown";
                        }
                    }

                    if (bo is IMainObject m)
                    {
                        m.UpdatedOn = DateTime.Now;
                        m.UpdatedById = HttpContext.Current?.User?.Identity?.Name ?? "Unknown";
                    }

                    entry.State = EntityState.Modified;
                    Save();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        /// <summary>
        /// Blocking twin of SaveAsync with the same console logging of validation errors.
        /// </summary>
        public void Save()
        {
            try
            {
                context.SaveChanges();
            }
            catch (DbEntityValidationException dbEx)
            {
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    Console.WriteLine($"Entity of type \"{validationErrors.Entry.Entity.GetType().Name}\" in state \"{validationErrors.Entry.State}\" has the following validation errors:");
                    foreach (var validationError in validationErrors.ValidationErrors)
                        Console.WriteLine($"- Property: \"{validationError.PropertyName}\", Error: \"{validationError.ErrorMessage}\"");
                }
                throw;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
