using System;

namespace Welrero.CommunicationCentre.Foundation
{
	/// <summary>
	/// Extends the contract for instances of <see cref="BusinessObject"/> that are concerned with life-cycle auditing.
	/// </summary>
	public interface ITransientBusinessObject : IEquatable<ITransientBusinessObject>
	{
		/// <summary>
		/// Gets or sets the start date of the transience period identified by this instance of <see cref="ITransientBusinessObject"/>.
		/// </summary>
		/// <value>The start date.</value>
		DateTime StartDate { get; set; }

		/// <summary>
		/// Gets or sets the end date of the transience period identified by this instance of <see cref="ITransientBusinessObject"/>.
		/// </summary>
		/// <value>The end date.</value>
		DateTime EndDate { get; set; }
		
		/// <summary>
		/// Marks this instance of <see cref="BusinessObject"/> as having been deleted when underlying session transaction
		/// is committed.
		/// </summary>
		/// <remarks>
		/// An instance of <see cref="ITransientBusinessObject"/> cannot be marked as deleted as such deletions
		/// are managed through the <see cref="EndDate"/> property.
		/// </remarks>
		void MarkForDeletion();

		/// <summary>
		/// Forces the deletion of the instance of <see cref="BusinessObject"/> regardless; i.e. when the session transaction
		/// is committed then this instance of <see cref="ITransientBusinessObject"/> will really be deleted.
		/// </summary>
		void ForceDeletion();

		/// <summary>
		/// Indicates whether this instance of <see cref="ITransientBusinessObject"/> is current or, instead, historic or future.
		/// </summary>
		/// <returns><code>true</code> if this instance of <see cref="ITransientBusinessObject"/> is current; otherwise <code>false</code></returns>
		bool IsCurrent();
	}
}
