using System;

namespace Welrero.CommunicationCentre.Foundation.Query
{

	/// <summary>
	/// Enumerates the locations in which data can be found to satisfy a query.
	/// </summary>
	[Flags]
	public enum QueryLocations
	{
		/// <summary>
		/// Identifies that no query location has been identified as yet.
		/// </summary>
		None = 0x0000,
	
		/// <summary>
		/// Identifies that only the in-memory cache is considered (a query read with QueryLocalOnly="true"); the same as <see cref="Cache"/>,
		/// declared first so that the value keeps the name Cache when written.
		/// </summary>
		Local = Cache,

		/// <summary>
		/// Identifies that the in-memory cache should be one of the locations considered when executing a query.
		/// </summary>
		Cache = 0x0001,
		
		/// <summary>
		/// Identifies that the persistent data store should be one of the locations considered when executing a query.
		/// </summary>
		DataStore = 0x0002,
		
		/// <summary>
		/// Identifies both the in-memory cache and persitent data store should be considered when executing a query.
		/// </summary>
		Both = 0x0003,
	}
}
