/*
 * Carrier for one page of results plus paging metadata. Nothing here derives one value from
 * another, so whoever fills it must keep PageNumber, PageSize, the totals and NextPageUrl
 * consistent.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models
{
    [ExcludeFromCodeCoverage]
    public class PagedResults<T>
    {
        public int PageNumber
        {
            get;
            set;
        }
        public int PageSize
        {
            get;
            set;
        }
        public int TotalNumberOfPages
        {
            get;
            set;
        }
        public int TotalNumberOfRecords
        {
            get;
            set;
        }
        public string NextPageUrl
        {
            get;
            set;
        }
        /// <summary>
        /// Null until set.
        /// </summary>
        public IEnumerable<T> Results
        {
            get;
            set;
        }
    }
}
