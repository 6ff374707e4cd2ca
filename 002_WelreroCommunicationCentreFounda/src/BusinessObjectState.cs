namespace Welrero.CommunicationCentre.Foundation
{
	/// <summary>
	/// Identifies the relationship of the corresponding instance of <see cref="BusinessObject"/> to the data contained
	/// within the data store.
	/// </summary>
	public enum BusinessObjectState
	{
		/// <summary>
		/// The corresponding <see cref="BusinessObject"/> has not been initialized.
		/// </summary>
		None = 0,

		/// <summary>
		/// The state of the corresponding <see cref="BusinessObject"/> is unknown and must be queried.
		/// </summary>
		Unknown = 1,

		/// <summary>
		/// The data managed by this instance of <see cref="BusinessObject"/> has not been updated; i.e. it is the same as the
		/// data present within the database.
		/// </summary>
		Unchanged = 2,

		/// <summary>
		/// The data managed by this instance of <see cref="BusinessObject"/> was inserted when the transaction was committed.
		/// </summary>
		Inserted = 4,

		/// <summary>
		/// The data managed by this instance of <see cref="BusinessObject"/> was deleted when the transaction was committed.
		/// </summary>
		Deleted = 8,

		/// <summary>
		/// The data managed by this instance of <see cref="BusinessObject"/> was updated when the transaction was committed.
		/// </summary>
		Updated = 16,
	}
}
