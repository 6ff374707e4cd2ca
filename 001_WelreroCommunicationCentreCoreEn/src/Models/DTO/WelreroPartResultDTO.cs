/*
 * Holds a record count, a sort column index and a sort direction as public fields.
 */
namespace Welrero.CommunicationCentre.Core.EntityCore.Models.DTO
{
	public class WelreroPartResultDTO
	{
		public int RecordCount;
		public int SortColumn;
		public string SortDirection;
	}
}
