/*
 * Wraps one page of table rows as string dictionaries, with total and filtered record counts and a
 * draw counter that starts at 1.
 */
using System.Collections.Generic;
using Welrero.CommunicationCentre.Core.EntityCore.Extensions;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
	[IgnoreInCodeCoverage]
    public class DataTableResultsDTO
    {
        public int draw { get; set; } = 1;
        
        public int recordsFiltered { get; set; }
        public int recordsTotal { get; set; }
        public List<Dictionary<string,string>> data { get; set; }
    }
}
