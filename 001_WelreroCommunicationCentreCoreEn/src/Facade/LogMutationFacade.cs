/*
 * Answers paged, read-only queries over LogMutation records and maps the results to whatever TDTO
 * the caller picks, using the static Mapper. The customer query and the type query follow one
 * pattern. Each builds an optional TimeStamp filter from whichever date bounds are given, applies
 * it on top of the customer or type match, then sorts and pages. Single-record lookups go by key,
 * by Id without change tracking, or by an exact DisplayName match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Welrero.CommunicationCentre.Core.EntityCore.Models;
using Welrero.CommunicationCentre.Core.EntityCore.Repository;

namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
    [ExcludeFromCodeCoverage]
    public class LogMutationFacade<TDTO, TEntity> : IFacade<TDTO> where TDTO : class where TEntity : class
    {
        private readonly Repository<LogMutation> logMutationRepository;
        public LogMutationFacade()
        {
            logMutationRepository = new Repository<LogMutation>();
        }
        /// <summary>
        /// Loads every LogMutation row and maps the whole set in one call.
        /// </summary>
        public async Task<List<TDTO>> GetAll()
        {
            return Mapper.Map<List<TDTO>>(await logMutationRepository.GetAll());
        }

        public List<TDTO> GetByCustomerNamePagedWithDateRange(string customerName, int page, int pageSize, DateTime? startDate, DateTime? endDate)
        {
            // Page numbers start at 1, so page 2 with pageSize 25 skips the first 25 rows.
            var skip = (page - 1) * pageSize;

            // Stays null when neither bound is given, and that choice sends the query down the
            // unfiltered branch below.
            System.Linq.Expressions.Expression<Func<LogMutation, bool>> dateRangeExpression = null;

            if (startDate.HasValue && endDate.HasValue)
            {
                // Both bounds are inclusive, so a record stamped exactly at startDate or at
                // endDate is kept.
                dateRangeExpression = lm => lm.TimeStamp >= startDate && lm.TimeStamp <= endDate;
            }
            else if (startDate.HasValue)
            {
                dateRangeExpression = lm => lm.TimeStamp >= startDate;
            }
            else if (endDate.HasValue)
            {
                dateRangeExpression = lm => lm.TimeStamp <= endDate;
            }

            // The sort direction depends on the branch. With any date bound, the page runs oldest
            // first; with no bound, it runs newest first. The same page number can therefore
            // return quite different rows depending on whether a date was supplied.
            if (dateRangeExpression != null)
            {
                return Mapper.Map<List<TDTO>>(logMutationRepository.Search(lm => lm.Customer == customerName).AsQueryable()
                        .Where(dateRangeExpression)
                    .OrderBy(lm => lm.TimeStamp)
                    .Skip(skip)
                    .Take(pageSize));
            }
            else
            {
                return Mapper.Map<List<TDTO>>(logMutationRepository.Search(lm => lm.Customer == customerName)
                    .OrderByDescending(lm => lm.TimeStamp)
                    .Skip(skip)
                    .Take(pageSize)
                    );
            }
        }

        /// <summary>
        /// Works like GetByCustomerNamePagedWithDateRange but matches on Type instead of Customer.
        /// The inclusive bounds and the direction rule are the same.
        /// </summary>
        public List<TDTO> GetByTypePagedWithDateRange(string typeName, int page, int pageSize, DateTime? startDate, DateTime? endDate)
        {
            var skip = (page - 1) * pageSize;

            System.Linq.Expressions.Expression<Func<LogMutation, bool>> dateRangeExpression = null;

            if (startDate.HasValue && endDate.HasValue)
            {
                dateRangeExpression = lm => lm.TimeStamp >= startDate && lm.TimeStamp <= endDate;
            }
            else if (startDate.HasValue)
            {
                dateRangeExpression = lm => lm.TimeStamp >= startDate;
            }
            else if (endDate.HasValue)
            {
                dateRangeExpression = lm => lm.TimeStamp <= endDate;
            }

            if (dateRangeExpression != null)
            {
                return Mapper.Map<List<TDTO>>(logMutationRepository.Search(lm => lm.Type == typeName).AsQueryable()
                    .Where(dateRangeExpression)
                    .OrderBy(lm => lm.TimeStamp)
                    .Skip(skip)
                    .Take(pageSize));
            }
            else
            {
                return Mapper.Map<List<TDTO>>(logMutationRepository.Search(lm => lm.Type == typeName)
                    .OrderByDescending(lm => lm.TimeStamp)
                    .Skip(skip)
                    .Take(pageSize)
                    );
            }
        }

        public TDTO GetByExternalId(string externalId)
        {
            throw new NotImplementedException();
        }

        public async Task<TDTO> GetById(object Id)
        {
            return Mapper.Map<TDTO>(await logMutationRepository.GetById(Id));
        }

        public async Task<TDTO> GetByIdWithNoTracking(Guid Id)
        {
            // Finds the record with a predicate on Id through the repository's no-tracking read,
            // rather than through the key-based GetById.
            return Mapper.Map<TDTO>(await logMutationRepository.GetByIdNoTracking(lm => lm.Id == Id));
        }

        public List<TDTO> GetByName(object searchTerm)
        {
            // Compares DisplayName with the string form of searchTerm for an exact match, so the
            // caller may pass any object whose ToString gives the name.
            return Mapper.Map<List<TDTO>>(logMutationRepository.Search(lm => lm.DisplayName == searchTerm.ToString()));
        }


        public Task<TDTO> Add(TDTO dto)
        {
            throw new NotImplementedException();
        }

        public Task Update(TDTO dto)
        {
            throw new NotImplementedException();
        }

       public Task Delete(TDTO dto)
        {
            throw new NotImplementedException();
        }

        public Task DeleteById(object Id)
        {
            throw new NotImplementedException();
        }

        public Task SaveAsync()
        {
            throw new NotImplementedException();
        }

        public void Dispose(bool disposing)
        {
            throw new NotImplementedException();
        }
    }
}
