/*
 * Paged query request for a definition. It defaults to ascending sort, no sort column, page index
 * 0 and page size 10. FieldValues is a public field that stays null until set.
 */
using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
	public class WelreroPartGetResultsDTO
	{
		public Guid WelreroPartDefinitionId { get; set; }
		public string SortDirection { get; set; } = "ASC";
		public string SortColumnName { get; set; } = null;
		public int PageIndex { get; set; } = 0;
		public int PageSize { get; set; } = 10;
		public System.Collections.Generic.List<WelreroPartFieldValueDTO> FieldValues;
	}
}
