namespace Welrero.CommunicationCentre.Foundation.Query
{
	/// <summary>
	/// Enumeration of ordering directions.
	/// </summary>
	public enum OrderDirection
	{
		/// <summary>
		/// Ascending order.
		/// </summary>
		Ascending,
		
		/// <summary>
		/// Descending order.
		/// </summary>
		Descending
	}
}
